// Stand-in for UnityEngine.LineRenderer (Unity engine): plain, keeps its positions, widths and colours.
namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0
    }

    public enum LineTextureMode
    {
        Stretch = 0
    }

    public class LineRenderer : Renderer
    {
        // Replaced whole when resized, so a shallow copy on Instantiate only shares until the next change.
        private Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace = true;
        public LineAlignment alignment = LineAlignment.View;
        public LineTextureMode textureMode = LineTextureMode.Stretch;
        public int numCapVertices;
        public int numCornerVertices;
        public AnimationCurve widthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        public float widthMultiplier = 1f;

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var positions = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(_positions, positions, Mathf.Min(_positions.Length, positions.Length));
                _positions = positions;
            }
        }

        public float startWidth
        {
            set => widthCurve = new AnimationCurve(new Keyframe(0f, Unscaled(value)), new Keyframe(1f, widthCurve.Evaluate(1f)));
        }

        public float endWidth
        {
            set => widthCurve = new AnimationCurve(new Keyframe(0f, widthCurve.Evaluate(0f)), new Keyframe(1f, Unscaled(value)));
        }

        // Kept as given; nothing reads them back, so the end colours and the gradient are not tied together here.
        public Gradient colorGradient { get; set; } = new Gradient();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            var positions = (Vector3[])_positions.Clone();
            positions[index] = position;
            _positions = positions;
        }

        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions)
        {
            var copy = (Vector3[])_positions.Clone();
            System.Array.Copy(positions, copy, Mathf.Min(positions.Length, copy.Length));
            _positions = copy;
        }

        private float Unscaled(float width) => widthMultiplier == 0f ? width : width / widthMultiplier;

        /// <summary>
        /// The box covers only the points and ignores the line's width, whereas Unity's bounds for
        /// a line renderer also take in the width around the points.
        /// </summary>
        internal override Bounds ComputeBounds()
        {
            if (_positions.Length == 0)
            {
                return base.ComputeBounds();
            }

            var world = new Bounds(WorldPosition(0), Vector3.zero);
            for (int i = 1; i < _positions.Length; i++)
            {
                world.Encapsulate(WorldPosition(i));
            }

            return world;
        }

        private Vector3 WorldPosition(int index) => useWorldSpace ? _positions[index] : transform.TransformPoint(_positions[index]);
    }
}
