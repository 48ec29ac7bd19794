// Stand-in for UnityEngine.Bounds (Unity engine): axis-aligned box by centre and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        /// <summary>
        /// size and extents have no setters here, while Unity's Bounds lets both be set.
        /// </summary>
        public Vector3 size => _extents * 2f;
        public Vector3 extents => _extents;

        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;

        public void Encapsulate(Vector3 point) => Encapsulate(new Bounds(point, Vector3.zero));

        // Grows to the smallest box that holds both.
        public void Encapsulate(Bounds bounds)
        {
            Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
            var low = new Vector3(Math.Min(a.x, c.x), Math.Min(a.y, c.y), Math.Min(a.z, c.z));
            var high = new Vector3(Math.Max(b.x, d.x), Math.Max(b.y, d.y), Math.Max(b.z, d.z));
            _center = (low + high) * 0.5f;
            _extents = (high - low) * 0.5f;
        }
    }
}
