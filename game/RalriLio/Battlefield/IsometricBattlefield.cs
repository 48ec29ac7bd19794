/*
 * Owns the board's grid layout and its generated sprite. Configure builds a new layout, frees the
 * previous texture and sprite, gets new ones from the sprite factory and shows the sprite on the
 * required SpriteRenderer. Until Configure runs, Layout is null and the cell conversions cannot
 * work. Cells and world positions convert through the layout in the placement root's local space.
 */
using UnityEngine;

namespace RalriLio.Battlefield
{
    /// <summary>The isometric board: its grid layout, cell/world conversion and the board sprite.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class IsometricBattlefield : MonoBehaviour
    {
        [SerializeField] private Transform _placementRoot;

        [Header("Look")]
        [SerializeField] private bool _showGrid = true;
        [SerializeField] [Min(0f)] private float _gridLineThickness = 0.02f;
        [SerializeField] [Min(0f)] private float _borderThickness = 0.06f;
        [SerializeField] [Min(0f)] private float _centerMarkerThickness = 0.04f;
        [SerializeField] [Min(1)] private int _pixelsPerUnit = 64;
        [SerializeField] [Min(32)] private int _maxTextureSize = 2048;
        [SerializeField] private Vector2 _backdropOffset = new Vector2(0f, -0.12f);
        [SerializeField] private Color _backdropColor = new Color(0.05f, 0.07f, 0.1f, 0.6f);
        [SerializeField] private Color _surfaceColor = new Color(0.16f, 0.22f, 0.3f, 1f);
        [SerializeField] private Color _gridColor = new Color(0.45f, 0.75f, 0.95f, 0.55f);
        [SerializeField] private Color _borderColor = new Color(0.6f, 0.85f, 1f, 1f);
        [SerializeField] private Color _centerMarkerColor = new Color(1f, 0.8f, 0.3f, 1f);

        private Texture2D _texture;
        private Sprite _sprite;

        public IsometricGridLayout Layout { get; private set; }

        /// <summary>
        /// Falls back to this object's transform when no placement root is assigned.
        /// </summary>
        public Transform PlacementRoot => _placementRoot != null ? _placementRoot : transform;

        public Color SurfaceColor => _surfaceColor;

        public Color GridColor => _gridColor;

        public void Configure(int columns, int rows, Vector2 cellSize)
        {
            Layout = new IsometricGridLayout(columns, rows, cellSize);
            // Releasing first keeps a repeated Configure from leaving the old texture and sprite
            // alive.
            ReleaseSprite();
            _sprite = IsometricBattlefieldSpriteFactory.Create(
                Layout,
                _showGrid,
                _gridLineThickness,
                _borderThickness,
                _centerMarkerThickness,
                _pixelsPerUnit,
                _maxTextureSize,
                _backdropOffset,
                _backdropColor,
                _surfaceColor,
                _gridColor,
                _borderColor,
                _centerMarkerColor,
                out _texture);
            // The texture comes back through out and is kept so that ReleaseSprite can free it.
            GetComponent<SpriteRenderer>().sprite = _sprite;
        }

        public Vector3 CellToWorld(Vector2Int cell)
        {
            // The layout gives the cell's position in the placement root's local space, and
            // TransformPoint turns that into a world position, so moving or scaling the root moves
            // the whole grid.
            return PlacementRoot.TransformPoint(Layout.CellToLocal(cell));
        }

        public bool TryWorldToCell(Vector3 worldPosition, out Vector2Int cell)
        {
            // The world point goes into the root's local space first, the inverse of CellToWorld.
            return Layout.TryLocalToCell(PlacementRoot.InverseTransformPoint(worldPosition), out cell);
        }

        private void OnDestroy()
        {
            ReleaseSprite();
        }

        // The factory's texture and sprite are HideAndDontSave: they are destroyed by hand.
        private void ReleaseSprite()
        {
            // Checked through the texture alone, since Configure always sets the texture and
            // sprite together.
            if (_texture != null)
            {
                Destroy(_sprite);
                Destroy(_texture);
            }
        }
    }
}
