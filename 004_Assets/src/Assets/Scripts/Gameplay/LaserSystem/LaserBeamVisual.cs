using System.Collections.Generic;
using UnityEngine;

namespace Client.Gameplay.LaserSystem
{
    /// <summary>Draws the laser's paths as lines and its interaction markers as small dots.</summary>
    public sealed class LaserBeamVisual : MonoBehaviour
    {
        private readonly List<LineRenderer> lines = new();
        private readonly List<SpriteRenderer> markers = new();

        public bool IsPreview { get; private set; }

        public float DisplayDuration { get; private set; }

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
            Clear();
            IsPreview = isPreview;
            DisplayDuration = displayDuration;

            for (int i = 0; i < paths.Count; i++)
            {
                if (i == lines.Count)
                {
                    var lineObject = new GameObject("Beam " + i);
                    lineObject.transform.SetParent(transform, false);
                    var newLine = lineObject.AddComponent<LineRenderer>();
                    newLine.useWorldSpace = true;
                    lines.Add(newLine);
                }

                var line = lines[i];
                line.gameObject.SetActive(true);
                line.positionCount = paths[i].Count;
                line.SetPositions(paths[i].ToArray());
                line.startColor = color;
                line.endColor = color;
                line.startWidth = width;
                line.endWidth = width;
            }

            int markerCount = showMarkers ? Mathf.Min(maximumMarkers, traceMarkers.Count) : 0;
            for (int i = 0; i < markerCount; i++)
            {
                if (i == markers.Count)
                {
                    var markerObject = new GameObject("Marker " + i);
                    markerObject.transform.SetParent(transform, false);
                    markers.Add(markerObject.AddComponent<SpriteRenderer>());
                }

                var marker = markers[i];
                marker.gameObject.SetActive(true);
                marker.color = color;
                marker.transform.position = traceMarkers[i].Position;
                marker.transform.localScale = Vector3.one * (markerRadius * 2f);
            }
        }
    }
}
