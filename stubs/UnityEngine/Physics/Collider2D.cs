// Stand-in for UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D (Unity 2D physics): shapes in world space through the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        public Vector2 ClosestPoint(Vector2 position)
        {
            if (OverlapPoint(position))
            {
                return position;
            }

            if (WorldCircle(out Vector2 center, out float radius))
            {
                return center + (position - center).normalized * radius;
            }

            Vector2 best = position;
            float bestSqr = float.PositiveInfinity;
            foreach (Vector2[] polygon in WorldPolygons())
            {
                for (int i = 0; i < polygon.Length; i++)
                {
                    Vector2 p = ClosestOnSegment(position, polygon[i], polygon[(i + 1) % polygon.Length]);
                    float sqr = (p - position).sqrMagnitude;
                    if (sqr < bestSqr)
                    {
                        bestSqr = sqr;
                        best = p;
                    }
                }
            }

            return best;
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (WorldCircle(out Vector2 center, out float radius))
            {
                return (point - center).sqrMagnitude <= radius * radius;
            }

            foreach (Vector2[] polygon in WorldPolygons())
            {
                if (Contains(polygon, point))
                {
                    return true;
                }
            }

            return false;
        }

        // A circle shape answers true; polygon shapes answer false and list their world polygons.
        internal virtual bool WorldCircle(out Vector2 center, out float radius)
        {
            center = default;
            radius = 0f;
            return false;
        }

        internal virtual IEnumerable<Vector2[]> WorldPolygons()
        {
            yield break;
        }

        internal Vector2[] ToWorld(Vector2[] local)
        {
            var world = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                world[i] = transform.TransformPoint(local[i] + offset);
            }

            return world;
        }

        // Entry distance of a ray along a unit direction; 0 when it starts inside.
        internal bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, out float distance)
        {
            distance = float.PositiveInfinity;
            if (OverlapPoint(origin))
            {
                distance = 0f;
                return true;
            }

            if (WorldCircle(out Vector2 center, out float radius))
            {
                Vector2 m = origin - center;
                float b = Vector2.Dot(m, direction);
                float discriminant = b * b - (m.sqrMagnitude - radius * radius);
                if (discriminant < 0f)
                {
                    return false;
                }

                float t = -b - Mathf.Sqrt(discriminant);
                if (t < 0f || t > maxDistance)
                {
                    return false;
                }

                distance = t;
                return true;
            }

            foreach (Vector2[] polygon in WorldPolygons())
            {
                for (int i = 0; i < polygon.Length; i++)
                {
                    Vector2 a = polygon[i];
                    Vector2 edge = polygon[(i + 1) % polygon.Length] - a;
                    float denominator = Cross(direction, edge);
                    if (Mathf.Abs(denominator) < 1e-9f)
                    {
                        continue;
                    }

                    Vector2 toStart = a - origin;
                    float t = Cross(toStart, edge) / denominator;
                    float s = Cross(toStart, direction) / denominator;
                    if (t < 0f || t > maxDistance || s < 0f || s > 1f || t >= distance)
                    {
                        continue;
                    }

                    distance = t;
                }
            }

            return !float.IsPositiveInfinity(distance);
        }

        internal static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float sqr = ab.sqrMagnitude;
            float t = sqr < 1e-12f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / sqr);
            return a + ab * t;
        }

        private static bool Contains(Vector2[] polygon, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override IEnumerable<Vector2[]> WorldPolygons()
        {
            Vector2 h = size * 0.5f;
            yield return ToWorld(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool WorldCircle(out Vector2 center, out float worldRadius)
        {
            Vector3 scale = transform.lossyScale;
            center = transform.TransformPoint(offset);
            worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return true;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // Paths are replaced whole, never edited in place, so a shallow copy on Instantiate stays independent.
        private Vector2[][] _paths =
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }
        };

        /// <summary>
        /// Read-only here; in Unity, setting pathCount adds or drops paths.
        /// </summary>
        public int pathCount => _paths.Length;

        /// <summary>
        /// Write-only here; Unity's points property can also be read back as path 0.
        /// </summary>
        public Vector2[] points
        {
            set => SetPath(0, value);
        }

        public Vector2[] GetPath(int index) => (Vector2[])(_paths[index] ?? new Vector2[0]).Clone();

        public void SetPath(int index, Vector2[] path)
        {
            var paths = (Vector2[][])_paths.Clone();
            paths[index] = (Vector2[])path.Clone();
            _paths = paths;
        }

        internal override IEnumerable<Vector2[]> WorldPolygons()
        {
            foreach (Vector2[] path in _paths)
            {
                if (path != null && path.Length >= 3)
                {
                    yield return ToWorld(path);
                }
            }
        }
    }
}
