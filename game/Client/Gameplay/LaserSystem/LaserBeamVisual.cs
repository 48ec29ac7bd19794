/*
 * Shows a laser trace with pooled child objects. Each Draw first hides the previous trace, then
 * reuses or creates one LineRenderer per path and one SpriteRenderer per shown marker, all tinted
 * with the given colour. One material and one generated disc sprite are made lazily, shared by
 * every child and freed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Client.Gameplay.LaserSystem
{
    /// <summary>Draws the laser's paths as lines and its interaction markers as small dots.</summary>
    public sealed class LaserBeamVisual : MonoBehaviour
    {
        // Above the board and the placed elements (their rotation highlight sits at the body's order + 4).
        private const int SortingOrder = 100;
        private const int MarkerPixels = 16;

        /// <summary>
        /// Entry i serves the ith path or marker of every draw; the pools grow on demand and are
        /// never trimmed.
        /// </summary>
        private readonly List<LineRenderer> lines = new();
        private readonly List<SpriteRenderer> markers = new();
        private Material lineMaterial;
        private Texture2D markerTexture;
        private Sprite markerSprite;

        public bool IsPreview { get; private set; }

        private void OnDestroy()
        {
            // Unity does not free a material, texture or sprite created at runtime along with the
            // object, so they are destroyed here; the pooled children go with this GameObject.
            Destroy(lineMaterial);
            Destroy(markerSprite);
            Destroy(markerTexture);
        }

        public void Clear()
        {
            foreach (var line in lines)
            {
                line.gameObject.SetActive(false);
            }

            foreach (var marker in markers)
            {
                marker.gameObject.SetActive(false);
            }
        }

        internal void Draw(
            IReadOnlyList<List<Vector3>> paths,
            IReadOnlyList<Laser.TraceMarker> traceMarkers,
            Color color,
            float width,
            float markerRadius,
            bool showMarkers,
            int maximumMarkers,
            bool isPreview,
            float displayDuration)
        {
            // Clearing first hides leftovers when this call has fewer paths or markers than the
            // previous one.
            Clear();
            IsPreview = isPreview;

            for (int i = 0; i < paths.Count; i++)
            {
                // i counts up from 0, so reaching the pool's end means exactly one new line is
                // needed.
                if (i == lines.Count)
                {
                    var lineObject = new GameObject("Beam " + i);
                    lineObject.transform.SetParent(transform, false);
                    var newLine = lineObject.AddComponent<LineRenderer>();
                    newLine.useWorldSpace = true;
                    if (lineMaterial == null)
                    {
                        // Sprites/Default tints by the line's start and end colours.
                        lineMaterial = new Material(Shader.Find("Sprites/Default"));
                    }

                    newLine.material = lineMaterial;
                    newLine.sortingOrder = SortingOrder;
                    lines.Add(newLine);
                }

                var line = lines[i];
                line.gameObject.SetActive(true);
                // SetPositions writes only positionCount points, so the count is set to the path
                // length first.
                line.positionCount = paths[i].Count;
                line.SetPositions(paths[i].ToArray());
                line.startColor = color;
                line.endColor = color;
                line.startWidth = width;
                line.endWidth = width;
            }

            // For example, 10 trace markers with a maximum of 4 show the first 4; with showMarkers
            // off none show, since Clear has already hidden them.
            int markerCount = showMarkers ? Mathf.Min(maximumMarkers, traceMarkers.Count) : 0;
            for (int i = 0; i < markerCount; i++)
            {
                if (i == markers.Count)
                {
                    var markerObject = new GameObject("Marker " + i);
                    markerObject.transform.SetParent(transform, false);
                    var newMarker = markerObject.AddComponent<SpriteRenderer>();
                    newMarker.sprite = ResolveMarkerSprite();
                    newMarker.sortingOrder = SortingOrder + 1;
                    markers.Add(newMarker);
                }

                var marker = markers[i];
                marker.gameObject.SetActive(true);
                marker.color = color;
                marker.transform.position = traceMarkers[i].Position;
                // The sprite is one unit across, so a scale of twice the radius gives a disc of
                // that radius: radius 0.1 gives scale 0.2.
                marker.transform.localScale = Vector3.one * (markerRadius * 2f);
            }
        }

        // A white disc one unit across, tinted by the marker's colour.
        private Sprite ResolveMarkerSprite()
        {
            if (markerSprite != null)
            {
                return markerSprite;
            }

            var pixels = new Color32[MarkerPixels * MarkerPixels];
            float radius = MarkerPixels * 0.5f;
            for (int i = 0; i < pixels.Length; i++)
            {
                // These are pixel centres measured from the texture centre. With 16 pixels, index
                // 17 is column 1, row 1, so x = y = -6.5. That pixel lies outside the circle (84.5
                // > 64) and is left transparent.
                float x = i % MarkerPixels + 0.5f - radius;
                float y = i / MarkerPixels + 0.5f - radius;
                pixels[i] = new Color32(255, 255, 255, x * x + y * y <= radius * radius ? (byte)255 : (byte)0);
            }

            markerTexture = new Texture2D(MarkerPixels, MarkerPixels);
            markerTexture.SetPixels32(pixels);
            markerTexture.Apply();
            // Pixels per unit equals the texture side, so the sprite is one world unit wide, with
            // its pivot at the centre.
            markerSprite = Sprite.Create(markerTexture, new Rect(0f, 0f, MarkerPixels, MarkerPixels), new Vector2(0.5f, 0.5f), MarkerPixels);
            return markerSprite;
        }
    }
}
