// Stand-in for UnityEngine.Physics, RaycastHit, Collider and BoxCollider (Unity 3D physics): raycasts against oriented boxes through their transforms.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // Entry distance along a unit world direction; like Unity, a ray that starts inside misses.
        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            // A collider type that does not override this is never hit in this stub, unlike Unity,
            // where every collider shape takes part in raycasts.
            distance = 0f;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            distance = 0f;

            // Local space is affine in the world ray, so the local parameter is the world distance.
            Vector3 o3 = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d3 = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o3;
            float[] origin = { o3.x, o3.y, o3.z };
            float[] direction = { d3.x, d3.y, d3.z };
            float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                float h = half[axis];
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < -h || o > h)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (-h - o) / d;
                float t2 = (h - o) / d;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }

                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                }

                exit = Mathf.Min(exit, t2);
            }

            if (enterAxis < 0 || enter > exit || enter < 0f || enter > maxDistance)
            {
                return false;
            }

            distance = enter;
            return true;
        }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Only the collider and its transform are given here; Unity's RaycastHit also carries the
        /// hit point, normal and distance.
        /// </summary>
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Ray unit = new Ray(ray.origin, ray.direction.normalized);
            float best = float.PositiveInfinity;
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }

                if (collider.Raycast(unit, maxDistance, out float distance) && distance < best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { collider = collider };
                }
            }

            return hitInfo.collider != null;
        }
    }
}
