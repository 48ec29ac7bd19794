/*
 * Asset that describes one placeable optical element: its id, display name, category label, kind,
 * accent colour and world prefab. Inventory cards read the name, category, kind and colour to
 * build their labels and icon. Initialize fills the fields from code, and OnValidate trims the
 * strings after editing in the inspector.
 */
using UnityEngine;

namespace RalriLio.Battlefield.Placement
{
    [CreateAssetMenu(fileName = "Optical Placement", menuName = "Glass Defender/Placement/Optical Element")]
    public sealed class OpticalPlacementDefinition : ScriptableObject
    {
        [SerializeField]
        private string _id = "optical.element";

        [SerializeField]
        private string _displayName = "Mirror";

        [SerializeField]
        private string _category = "REFLECTOR";

        [SerializeField]
        private OpticalElementKind _kind;

        [SerializeField]
        private Color _accentColor = new Color(0.4f, 0.92f, 0.9f, 1f);

        [SerializeField]
        private PlacedOpticalVisual _worldPrefab;

        /// <summary>
        /// The getter trims the id and turns null into an empty string, so ids set through
        /// Initialize, which skips OnValidate, come out trimmed too.
        /// </summary>
        public string Id => _id?.Trim() ?? string.Empty;
        public string DisplayName => _displayName;
        public string Category => _category;
        public OpticalElementKind Kind => _kind;
        public Color AccentColor => _accentColor;
        public PlacedOpticalVisual WorldPrefab => _worldPrefab;

        internal void Initialize(
            string id,
            string displayName,
            string category,
            OpticalElementKind kind,
            Color accentColor,
            PlacedOpticalVisual worldPrefab)
        {
            _id = id;
            _displayName = displayName;
            _category = category;
            _kind = kind;
            _accentColor = accentColor;
            _worldPrefab = worldPrefab;
        }

        private void OnValidate()
        {
            // Null fields become empty strings here, so editor-authored assets always hold
            // non-null labels.
            _id = _id?.Trim() ?? string.Empty;
            _displayName = _displayName?.Trim() ?? string.Empty;
            _category = _category?.Trim() ?? string.Empty;
        }
    }
}
