namespace Client.Gameplay.LaserSystem
{
    using Client.Gameplay.Input;
    using UnityEngine;

    /// <summary>
    /// Reflective optical surface. Its collider defines the reflective segment;
    /// a local normal vector defines which side can bounce the incoming beam.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class Mirror : DragRotatable
    {
        [Tooltip("Reflective surface normal in this object's local XY space.")]
        [SerializeField] private Vector2 localNormal = Vector2.up;
        [Tooltip("Additional enemies the reflected beam can pierce before stopping.")]
        [SerializeField, Min(0)] private int additionalEnemyPierces = 1;

        /// <summary>
        /// Gets remaining pierce allowance for the reflected beam.
        /// </summary>
        public int AdditionalEnemyPierces => Mathf.Max(0, additionalEnemyPierces);

        /// <summary>
        /// Gets the reflective normal in world space.
        /// </summary>
        public Vector2 WorldNormal
        {
            get
            {
                // TransformDirection applies only rotation, not scale, so the normal follows the
                // mirror's rotation.
                var direction = (Vector2)transform.TransformDirection(new Vector3(localNormal.x, localNormal.y, 0f));
                // A degenerate normal falls back to transform.up, which matches the default local
                // normal of Vector2.up.
                return direction.sqrMagnitude < Mathf.Epsilon ? (Vector2)transform.up : direction.normalized;
            }
        }

        /// <summary>
        /// Calculates a mirror reflection from an incoming world-space direction.
        /// </summary>
        /// <param name="incomingDirection">Incoming beam direction.</param>
        /// <returns>Normalized reflected direction.</returns>
        public Vector2 Reflect(Vector2 incomingDirection)
        {
            // Normalizing the input makes the result independent of its magnitude. For example,
            // (1,-1) against normal (0,1) reflects to (1,1)/√2.
            return Vector2.Reflect(incomingDirection.normalized, WorldNormal).normalized;
        }

        private void OnValidate()
        {
            // This keeps the stored value non-negative. The property clamps it again on read.
            additionalEnemyPierces = Mathf.Max(0, additionalEnemyPierces);
            // A zero normal resets to up. Any other value is stored at unit length.
            if (localNormal.sqrMagnitude < Mathf.Epsilon)
            {
                localNormal = Vector2.up;
            }
            else
            {
                localNormal.Normalize();
            }
        }

        private void OnDrawGizmosSelected()
        {
            var normal = WorldNormal;
            // The normal is rotated 90° to give the surface line. The gizmo draws a 2-unit cyan
            // line for the surface and a 1-unit yellow line for the normal.
            var tangent = new Vector2(-normal.y, normal.x);
            var center = transform.position;
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(center - (Vector3)tangent, center + (Vector3)tangent);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(center, center + (Vector3)normal);
        }
    }
}
