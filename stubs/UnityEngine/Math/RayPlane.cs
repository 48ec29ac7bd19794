// Stand-in for UnityEngine.Ray and UnityEngine.Plane (Unity engine): a ray and the plane it can be cast on.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin => _origin;
        public Vector3 direction => _direction;

        public Vector3 GetPoint(float distance) => _origin + _direction * distance;
    }

    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        // The origin's signed height over the plane, divided by how fast the ray closes on it. enter is set even
        // when false: negative for a plane behind the ray, 0 for a ray parallel to it.
        public bool Raycast(Ray ray, out float enter)
        {
            float height = Vector3.Dot(_normal, ray.origin) + _distance;
            float closing = -Vector3.Dot(_normal, ray.direction);
            enter = closing == 0f ? 0f : height / closing;
            return enter > 0f;
        }
    }
}
