// Stand-in for UnityEngine.Physics2D and RaycastHit2D (Unity 2D physics): queries over the live enabled colliders, shapes read from their transforms.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        /// <summary>
        /// Unlike Unity's RaycastHit2D, there is no normal, fraction, rigidbody or transform here,
        /// only the collider, point and distance.
        /// </summary>
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // Shapes are read from the transforms at query time: nothing to sync.
        public static void SyncTransforms()
        {
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude < 1e-12f)
            {
                return hits.ToArray();
            }

            Vector2 unit = direction.normalized;
            foreach (Collider2D collider in Colliders(layerMask))
            {
                if (collider.Raycast(origin, unit, distance, out float t))
                {
                    hits.Add(new RaycastHit2D { collider = collider, point = origin + unit * t, distance = t });
                }
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Each collider is cut by the ray at its own transform's z plane; the 2D point there is tested against the shape.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            Vector3 direction = ray.direction;
            foreach (Collider2D collider in Colliders(layerMask))
            {
                if (Mathf.Abs(direction.z) < 1e-9f)
                {
                    continue;
                }

                float t = (collider.transform.position.z - ray.origin.z) / direction.z;
                if (t < 0f || t > distance)
                {
                    continue;
                }

                Vector2 point = ray.GetPoint(t);
                if (collider.OverlapPoint(point))
                {
                    hits.Add(new RaycastHit2D { collider = collider, point = point, distance = t });
                }
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D collider in Colliders(layerMask))
            {
                if ((collider.ClosestPoint(point) - point).sqrMagnitude <= radius * radius)
                {
                    found.Add(collider);
                }
            }

            return found.ToArray();
        }

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (Collider2D collider in Object.FindObjectsByType<Collider2D>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (collider.isActiveAndEnabled && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }
    }
}
