/*
 * Draws a card icon straight into a UI mesh: a dark diamond backing, then a slanted bar with a
 * small glint for the Mirror kind, or two nested triangles for every other kind. Configure stores
 * the kind and colour and marks the vertices dirty, so Unity rebuilds the mesh through
 * OnPopulateMesh. Each shape is added through AddQuad or AddTriangle. Both number their triangles
 * from the helper's current vertex count, so all the shapes share one VertexHelper.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalriLio.Battlefield.Placement
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class OpticalCardIconGraphic : MaskableGraphic
    {
        [SerializeField]
        private OpticalElementKind _kind;

        [SerializeField]
        private Color _accentColor = new Color(0.4f, 0.92f, 0.9f, 1f);

        public void Configure(OpticalElementKind kind, Color accentColor)
        {
            _kind = kind;
            _accentColor = accentColor;
            // Without this the new kind and colour would only show once something else made Unity
            // rebuild the mesh.
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            // The helper must start empty because the shape helpers number their vertices from
            // currentVertCount.
            vertexHelper.Clear();

            var rect = GetPixelAdjustedRect();
            // Shapes scale from the shorter side so they fit inside a rect that is not square. For
            // example, a 100×60 rect gives size 60 and a backing diamond with radius 25.8.
            var size = Mathf.Min(rect.width, rect.height);
            var center = rect.center;
            var backingColor = new Color(0.04f, 0.1f, 0.14f, 0.92f);
            AddDiamond(vertexHelper, center, size * 0.43f, backingColor);

            // Mirror returns early after drawing its bar and glint; every other kind falls through
            // to the triangles.
            if (_kind == OpticalElementKind.Mirror)
            {
                var direction = new Vector2(0.72f, 0.69f);
                // The normal is the direction turned by 90°. The corners are offset along it by
                // the thickness, so the bar is 2·half long and 2·thickness wide. With size 100
                // that is 62 long and 11 wide.
                var normal = new Vector2(-direction.y, direction.x);
                var half = size * 0.31f;
                var thickness = size * 0.055f;

                AddQuad(
                    vertexHelper,
                    center - direction * half - normal * thickness,
                    center + direction * half - normal * thickness,
                    center + direction * half + normal * thickness,
                    center - direction * half + normal * thickness,
                    _accentColor);
                var glint = Color.Lerp(_accentColor, Color.white, 0.7f);
                AddDiamond(vertexHelper, center + new Vector2(size * 0.17f, size * 0.15f), size * 0.035f, glint);
                return;
            }

            // The apex sits one radius above the centre, and the base corners sit at (±0.88,
            // −0.54)·radius.
            var radius = size * 0.27f;
            var apex = center + Vector2.up * radius;
            var left = center + new Vector2(-0.88f, -0.54f) * radius;
            var right = center + new Vector2(0.88f, -0.54f) * radius;
            AddTriangle(vertexHelper, apex, right, left, _accentColor);
            var highlight = Color.Lerp(_accentColor, Color.white, 0.55f);
            // The inner triangle uses roughly 0.58 of the outer triangle's offsets. It is added
            // after the outer one, so it is drawn over it in the lighter highlight colour.
            AddTriangle(
                vertexHelper,
                center + Vector2.up * radius * 0.58f,
                center + new Vector2(0.5f, -0.31f) * radius,
                center + new Vector2(-0.5f, -0.31f) * radius,
                highlight);
        }

        /// <summary>
        /// The four corners sit one radius from the centre along each axis, which gives a square
        /// turned 45°.
        /// </summary>
        private static void AddDiamond(VertexHelper helper, Vector2 center, float radius, Color color)
        {
            AddQuad(
                helper,
                center + Vector2.down * radius,
                center + Vector2.right * radius,
                center + Vector2.up * radius,
                center + Vector2.left * radius,
                color);
        }

        private static void AddQuad(
            VertexHelper helper,
            Vector2 bottomLeft,
            Vector2 bottomRight,
            Vector2 topRight,
            Vector2 topLeft,
            Color color)
        {
            // The start index is taken before the new vertices are added. The two triangles split
            // the quad along its bottomLeft–topRight diagonal.
            var start = helper.currentVertCount;
            helper.AddVert(bottomLeft, color, Vector2.zero);
            helper.AddVert(bottomRight, color, Vector2.right);
            helper.AddVert(topRight, color, Vector2.one);
            helper.AddVert(topLeft, color, Vector2.up);
            helper.AddTriangle(start, start + 1, start + 2);
            helper.AddTriangle(start, start + 2, start + 3);
        }

        private static void AddTriangle(
            VertexHelper helper,
            Vector2 first,
            Vector2 second,
            Vector2 third,
            Color color)
        {
            // As in AddQuad, the indices are offset from the vertex count taken before these three
            // vertices are added.
            var start = helper.currentVertCount;
            helper.AddVert(first, color, new Vector2(0.5f, 1f));
            helper.AddVert(second, color, Vector2.one);
            helper.AddVert(third, color, Vector2.zero);
            helper.AddTriangle(start, start + 1, start + 2);
        }
    }
}
