/*
 * Lets a laser be grabbed for rotation near its first beam segment. Each enabled handle registers
 * in a shared static list that DragRotationController.FindTarget walks. TryGetTarget reports the
 * handle's DragRotatable and the squared distance from a world point to that segment, succeeding
 * only within grabRadius. The Laser and DragRotatable references are filled in lazily from this
 * object and its parents when unassigned.
 */
namespace Client.Gameplay.Input
{
    using Client.Gameplay.LaserSystem;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Expands a laser's pointer target to its initial visible shot segment plus a configurable radius.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Laser))]
    public sealed class LaserAimHandle : MonoBehaviour
    {
        /// <summary>
        /// Static, so it holds handles from every loaded scene; entries are added in OnEnable and
        /// removed in OnDisable, and Contains prevents duplicates.
        /// </summary>
        private static readonly List<LaserAimHandle> ActiveHandleList = new List<LaserAimHandle>();

        [SerializeField] private Laser laser;
        [SerializeField] private DragRotatable rotationTarget;
        [SerializeField, Min(0f)] private float grabRadius = 0.25f;

        internal static IReadOnlyList<LaserAimHandle> ActiveHandles => ActiveHandleList;

        private void Awake()
        {
            ResolveReferences();
        }

        private void OnEnable()
        {
            ResolveReferences();
            if (!ActiveHandleList.Contains(this))
            {
                ActiveHandleList.Add(this);
            }
        }

        private void OnDisable()
        {
            ActiveHandleList.Remove(this);
        }

        internal bool TryGetTarget(Vector2 worldPosition, out DragRotatable target, out float squaredDistance)
        {
            // Resolved again on every query, so a reference that has become null is looked up
            // anew.
            ResolveReferences();
            target = rotationTarget;
            squaredDistance = float.PositiveInfinity;
            if (laser == null
                || target == null
                || !target.isActiveAndEnabled
                || !laser.TryGetInitialAimSegment(out var start, out var end))
            {
                return false;
            }

            squaredDistance = DistanceToSegmentSquared(worldPosition, start, end);
            // Example: grabRadius 0.25 gives a limit of 0.0625; a point 0.2 from the segment
            // (0.04) qualifies, one 0.3 away (0.09) does not.
            return squaredDistance <= grabRadius * grabRadius;
        }

        private void ResolveReferences()
        {
            if (laser == null)
            {
                laser = GetComponent<Laser>();
            }

            if (rotationTarget == null)
            {
                rotationTarget = GetComponentInParent<DragRotatable>();
            }
        }

        private static float DistanceToSegmentSquared(Vector2 point, Vector2 start, Vector2 end)
        {
            var segment = end - start;
            if (segment.sqrMagnitude < Mathf.Epsilon)
            {
                return (point - start).sqrMagnitude;
            }

            // The projection factor is clamped to 0..1, so points beyond either end measure to the
            // nearer endpoint.
            var amount = Mathf.Clamp01(Vector2.Dot(point - start, segment) / segment.sqrMagnitude);
            var closest = start + segment * amount;
            return (point - closest).sqrMagnitude;
        }
    }
}
