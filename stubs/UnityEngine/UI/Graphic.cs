// Stand-ins for UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper (Unity UI): a dirty graphic fills a VertexHelper through OnPopulateMesh when the frame ends, as Unity rebuilds before it draws the canvases.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        private static readonly List<Graphic> s_enabled = new List<Graphic>();

        private Color _color = Color.white;
        private bool _dirty = true;
        private Rect _builtRect;

        static Graphic()
        {
            UnityHost.FrameEnded += RebuildDirty;
        }

        public Color color
        {
            get => _color;
            set
            {
                if (_color == value)
                {
                    return;
                }

                _color = value;
                SetVerticesDirty();
            }
        }

        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        // Host-readable: the mesh of the last rebuild (null before the first).
        public VertexHelper LastMesh { get; private set; }

        public virtual void SetVerticesDirty()
        {
            _dirty = true;
        }

        /// <summary>
        /// Returns the rect unsnapped; Unity snaps it to whole pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        // The default mesh: one quad over the rect in the graphic's colour, corners clockwise from the bottom left,
        // each corner's uv its place in the rect.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect area = GetPixelAdjustedRect();
            vh.Clear();
            foreach (var uv in new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right })
            {
                vh.AddVert(new Vector3(area.x + area.width * uv.x, area.y + area.height * uv.y, 0f), _color, uv);
            }

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
        }

        protected virtual void OnEnable()
        {
            s_enabled.Add(this);
            _dirty = true;
        }

        protected virtual void OnDisable()
        {
            // LastMesh is still kept while the graphic is disabled; Unity clears the graphic's
            // canvas renderer so nothing is drawn.
            s_enabled.Remove(this);
        }

        // Dirty, or resized since the last build (Unity: OnRectTransformDimensionsChange).
        private static void RebuildDirty()
        {
            foreach (var graphic in s_enabled.ToArray())
            {
                if (graphic == null)
                {
                    continue;
                }

                var rect = graphic.rectTransform.rect;
                if (graphic._dirty || graphic.LastMesh == null || !rect.Equals(graphic._builtRect))
                {
                    graphic._dirty = false;
                    graphic._builtRect = rect;
                    graphic.LastMesh = new VertexHelper();
                    graphic.OnPopulateMesh(graphic.LastMesh);
                }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class VertexHelper
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Color32> _colors = new List<Color32>();
        private readonly List<Vector2> _uvs = new List<Vector2>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _positions.Count;
        public int currentIndexCount => _indices.Count;

        public void Clear()
        {
            _positions.Clear();
            _colors.Clear();
            _uvs.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            _positions.Add(position);
            _colors.Add(color);
            _uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }
}
