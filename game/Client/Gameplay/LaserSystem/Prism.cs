/*
 * Computes how a beam passing through a triangular prism bends and splits, using the world-space
 * triangle of its PolygonCollider2D. TryGetExitBeams takes the edge nearest the hit point as the
 * entry and refracts the beam inward with a sine ratio. It then travels splitDepth of the way to
 * the next edge to get a split point. From there it aims at the midpoint of each of the other two
 * edges and refracts outward, giving two exits that start at those midpoints. Edge normals follow
 * the triangle's winding, so either vertex order works. As a DragRotatable it can also be rotated
 * by pointer drags.
 */
namespace Client.Gameplay.LaserSystem
{
    using Client.Gameplay.Input;
    using UnityEngine;
    using UnityEngine.Serialization;

    /// <summary>
    /// Optical component that refracts, splits, and recombines a beam.
    /// The triangular polygon collider is used as its optical footprint.
    /// </summary>
    [RequireComponent(typeof(PolygonCollider2D))]
    public sealed class Prism : DragRotatable
    {
        /// <summary>
        /// Stores one refracted exit beam.
        /// </summary>
        public readonly struct PrismExit
        {
            /// <summary>
            /// Gets the beam origin.
            /// </summary>
            public Vector2 Point { get; }

            /// <summary>
            /// Gets the normalized exit direction.
            /// </summary>
            public Vector2 Direction { get; }

            /// <summary>
            /// Initializes a prism exit beam.
            /// </summary>
            /// <param name="point">Beam origin.</param>
            /// <param name="direction">Exit direction.</param>
            public PrismExit(Vector2 point, Vector2 direction)
            {
                Point = point;
                // Direction is normalized on construction; BuildSurface reuses this struct to
                // carry an edge midpoint and its outward normal.
                Direction = direction.normalized;
            }
        }

        [Header("Refraction")]
        [Tooltip("Higher values bend the entering beam closer to the surface normal.")]
        [SerializeField, Min(1f)] private float refractiveIndex = 1.5f;
        /// <summary>
        /// Values serialized under the name incidenceInfluence are loaded into this field.
        /// </summary>
        [FormerlySerializedAs("incidenceInfluence")]
        [Tooltip("Art-direction multiplier for the calculated refraction angles.")]
        [SerializeField, Range(0f, 2f)] private float refractionStrength = 1f;
        /// <summary>
        /// Caps each exit's angle from its face normal in degrees; it also bounds the sine passed
        /// to Asin in RefractOutOfPrism.
        /// </summary>
        [SerializeField, Range(0f, 85f)] private float maximumExitDeflection = 70f;
        [Header("Split")]
        [Tooltip("How far the beam travels inside the prism before splitting.")]
        [SerializeField, Range(0.05f, 0.95f)] private float splitDepth = 0.5f;

        private PolygonCollider2D polygonCollider;
        /// <summary>
        /// Makes the invalid-shape warning log once per instance.
        /// </summary>
        private bool warnedAboutInvalidShape;

        private void Awake()
        {
            polygonCollider = GetComponent<PolygonCollider2D>();
        }

        /// <summary>
        /// Solves the optical entry and exit directions for one incoming beam.
        /// </summary>
        /// <param name="entryPoint">World-space point where the beam enters.</param>
        /// <param name="incomingDirection">World-space direction of the incoming beam.</param>
        /// <param name="splitPoint">World-space point where the beam begins recombining.</param>
        /// <param name="firstExit">First refracted exit.</param>
        /// <param name="secondExit">Second refracted exit.</param>
        /// <returns>True when a valid triangular prism could be solved.</returns>
        public bool TryGetExitBeams(
            Vector2 entryPoint,
            Vector2 incomingDirection,
            out Vector2 splitPoint,
            out PrismExit firstExit,
            out PrismExit secondExit)
        {
            // Outputs get defaults first, so on failure callers see the entry point as the split
            // point and empty exits.
            splitPoint = entryPoint;
            firstExit = default;
            secondExit = default;

            if (!TryGetWorldTriangle(out var vertices))
            {
                WarnAboutInvalidShape();
                return false;
            }

            var entryEdgeIndex = FindNearestEdge(entryPoint, vertices);
            // Winding decides which perpendicular points outward: a positive signed area means
            // counter-clockwise vertices.
            var counterClockwise = SignedArea(vertices) > 0f;
            var entrySurface = BuildSurface(entryEdgeIndex, vertices, counterClockwise);
            var internalDirection = RefractIntoPrism(incomingDirection, entrySurface.Direction);
            // Distance along the refracted ray to the first other edge; the split happens partway
            // along it.
            var splitDistance = FindDistanceToNextEdge(entryPoint, internalDirection, entryEdgeIndex, vertices);
            if (splitDistance <= Mathf.Epsilon)
            {
                return false;
            }

            // Example: a split distance of 2 with splitDepth 0.5 puts the split point 1 unit
            // inside along the refracted direction.
            splitPoint = entryPoint + internalDirection * splitDistance * splitDepth;
            var exitNumber = 0;
            // The two non-entry edges are visited in index order, so firstExit comes from the
            // lower index; entry edge 1 gives exits from edges 0 and 2.
            for (var edgeIndex = 0; edgeIndex < 3; edgeIndex++)
            {
                if (edgeIndex == entryEdgeIndex)
                {
                    continue;
                }

                var surface = BuildSurface(edgeIndex, vertices, counterClockwise);
                // Each exit aims from the split point at its edge's midpoint rather than
                // continuing the internal ray, so the exit origin is always that midpoint.
                var internalToEdge = (surface.Point - splitPoint).normalized;
                var exitDirection = RefractOutOfPrism(internalToEdge, surface.Direction);
                var exit = new PrismExit(surface.Point, exitDirection);
                if (exitNumber == 0)
                {
                    firstExit = exit;
                }
                else
                {
                    secondExit = exit;
                }

                exitNumber++;
            }

            // With three edges and one skipped, the count reaches two whenever the triangle was
            // valid and the split distance positive.
            return exitNumber == 2;
        }

        private Vector2 RefractIntoPrism(Vector2 incomingDirection, Vector2 entryOutwardNormal)
        {
            // The inward normal is the reference, so a head-on beam has angle 0 and continues
            // straight in.
            var entryNormal = -entryOutwardNormal;
            var angle = Vector2.SignedAngle(entryNormal, incomingDirection.normalized);
            // Clamped to ±89 degrees so grazing beams stay off the edge tangent.
            angle = Mathf.Clamp(angle, -89f, 89f) * Mathf.Deg2Rad;
            // Example: 30 degree incidence with index 1.5 gives asin(0.5 / 1.5) ≈ 19.5 degrees,
            // then scaled by refractionStrength; an index below 1 is treated as 1.
            var refractedAngle =
                Mathf.Asin(Mathf.Clamp(Mathf.Sin(angle) / Mathf.Max(1f, refractiveIndex), -1f, 1f))
                * Mathf.Rad2Deg
                * refractionStrength;
            return Rotate(entryNormal, refractedAngle);
        }

        private Vector2 RefractOutOfPrism(Vector2 internalDirection, Vector2 outwardNormal)
        {
            var angle = Vector2.SignedAngle(outwardNormal, internalDirection.normalized);
            angle = Mathf.Clamp(angle, -89f, 89f) * Mathf.Deg2Rad;
            // The exit sine is multiplied by the index and clamped to sin(maximumExitDeflection),
            // keeping Asin in range; at 40 degrees inside with index 1.5 the sine is 0.964, above
            // sin 70 ≈ 0.940, so the exit is held at 70 degrees.
            var maximumSine = Mathf.Sin(maximumExitDeflection * Mathf.Deg2Rad);
            var exitSine = Mathf.Clamp(
                Mathf.Sin(angle) * Mathf.Max(1f, refractiveIndex),
                -maximumSine,
                maximumSine);
            var deviation = Mathf.Asin(exitSine) * Mathf.Rad2Deg * refractionStrength;
            // A second clamp is needed because refractionStrength up to 2 can push the scaled
            // angle past the cap.
            deviation = Mathf.Clamp(deviation, -maximumExitDeflection, maximumExitDeflection);
            return Rotate(outwardNormal, deviation);
        }

        private float FindDistanceToNextEdge(
            Vector2 entryPoint,
            Vector2 direction,
            int entryEdge,
            Vector2[] vertices)
        {
            var origin = entryPoint + direction * 0.0001f;
            var nearestDistance = float.PositiveInfinity;
            for (var edgeIndex = 0; edgeIndex < 3; edgeIndex++)
            {
                if (edgeIndex == entryEdge)
                {
                    continue;
                }

                var edgeStart = vertices[edgeIndex];
                var edgeEnd = vertices[(edgeIndex + 1) % 3];
                if (TryIntersectRaySegment(
                        origin,
                        direction,
                        edgeStart,
                        edgeEnd,
                        out var distance))
                {
                    nearestDistance = Mathf.Min(nearestDistance, distance);
                }
            }

            if (!float.IsPositiveInfinity(nearestDistance))
            {
                return nearestDistance;
            }

            // If no other edge is hit, twice the distance from the entry point to the centroid is
            // used so a split point can still be computed.
            var centroid = (vertices[0] + vertices[1] + vertices[2]) / 3f;
            return Vector2.Distance(entryPoint, centroid) * 2f;
        }

        private bool TryGetWorldTriangle(out Vector2[] vertices)
        {
            if (polygonCollider == null)
            {
                polygonCollider = GetComponent<PolygonCollider2D>();
            }

            // Only a single path of exactly three points is accepted; anything else fails both
            // TryGetExitBeams and the gizmo drawing.
            if (polygonCollider == null || polygonCollider.pathCount != 1)
            {
                vertices = null;
                return false;
            }

            var localVertices = polygonCollider.GetPath(0);
            if (localVertices.Length != 3)
            {
                vertices = null;
                return false;
            }

            vertices = new Vector2[3];
            for (var index = 0; index < 3; index++)
            {
                // The collider offset is added in local space before transforming, so vertices
                // match the collider's world shape including rotation and scale.
                vertices[index] = transform.TransformPoint(localVertices[index] + polygonCollider.offset);
            }

            return true;
        }

        private void WarnAboutInvalidShape()
        {
            if (warnedAboutInvalidShape)
            {
                return;
            }

            Debug.LogWarning("Prism requires one triangular PolygonCollider2D path with exactly three points.", this);
            warnedAboutInvalidShape = true;
        }

        private static int FindNearestEdge(Vector2 point, Vector2[] vertices)
        {
            var nearestIndex = 0;
            var nearestDistance = float.PositiveInfinity;
            for (var edgeIndex = 0; edgeIndex < 3; edgeIndex++)
            {
                var start = vertices[edgeIndex];
                var end = vertices[(edgeIndex + 1) % 3];
                var distance = DistanceToSegmentSquared(point, start, end);
                // Strict comparison keeps the lower index when two edges are equally near, as for
                // an entry point exactly on a shared vertex.
                if (distance >= nearestDistance)
                {
                    continue;
                }

                nearestDistance = distance;
                nearestIndex = edgeIndex;
            }

            return nearestIndex;
        }

        private static PrismExit BuildSurface(int edgeIndex, Vector2[] vertices, bool counterClockwise)
        {
            var start = vertices[edgeIndex];
            var end = vertices[(edgeIndex + 1) % 3];
            var edge = (end - start).normalized;
            // For a counter-clockwise triangle the interior lies left of each edge, so the
            // right-hand perpendicular (y, -x) points outward; edge (1,0) gets normal (0,-1).
            var outwardNormal = counterClockwise
                ? new Vector2(edge.y, -edge.x)
                : new Vector2(-edge.y, edge.x);
            return new PrismExit((start + end) * 0.5f, outwardNormal);
        }

        private static float SignedArea(Vector2[] vertices)
        {
            var area = 0f;
            for (var index = 0; index < 3; index++)
            {
                var start = vertices[index];
                var end = vertices[(index + 1) % 3];
                // Shoelace formula: (0,0), (1,0), (0,1) sum to 0 + 1 + 0 = 1, halved to 0.5,
                // positive for counter-clockwise order.
                area += start.x * end.y - end.x * start.y;
            }

            return area * 0.5f;
        }

        private static float DistanceToSegmentSquared(Vector2 point, Vector2 start, Vector2 end)
        {
            var segment = end - start;
            if (segment.sqrMagnitude < Mathf.Epsilon)
            {
                return (point - start).sqrMagnitude;
            }

            var amount = Mathf.Clamp01(Vector2.Dot(point - start, segment) / segment.sqrMagnitude);
            var closest = start + segment * amount;
            return (point - closest).sqrMagnitude;
        }

        private static bool TryIntersectRaySegment(
            Vector2 rayOrigin,
            Vector2 rayDirection,
            Vector2 segmentStart,
            Vector2 segmentEnd,
            out float distance)
        {
            var segment = segmentEnd - segmentStart;
            // A near-zero cross product means the ray and the edge are parallel, which counts as
            // no hit.
            var denominator = Cross(rayDirection, segment);
            if (Mathf.Abs(denominator) < 0.00001f)
            {
                distance = 0f;
                return false;
            }

            var offset = segmentStart - rayOrigin;
            // Solves origin + t·direction = start + u·segment with 2D cross products; t is the ray
            // distance in units of the direction's length, and u must lie in 0..1 for the hit to
            // fall on the edge.
            var rayDistance = Cross(offset, segment) / denominator;
            var segmentAmount = Cross(offset, rayDirection) / denominator;
            if (rayDistance <= 0f || segmentAmount < 0f || segmentAmount > 1f)
            {
                distance = 0f;
                return false;
            }

            distance = rayDistance;
            return true;
        }

        private static float Cross(Vector2 first, Vector2 second)
        {
            return first.x * second.y - first.y * second.x;
        }

        private static Vector2 Rotate(Vector2 direction, float degrees)
        {
            var radians = degrees * Mathf.Deg2Rad;
            var sine = Mathf.Sin(radians);
            var cosine = Mathf.Cos(radians);
            // Standard 2D rotation matrix; positive degrees turn counter-clockwise, matching the
            // sign of Vector2.SignedAngle.
            return new Vector2(
                direction.x * cosine - direction.y * sine,
                direction.x * sine + direction.y * cosine).normalized;
        }

        private void OnValidate()
        {
            // Keeps the index at least 1 in the editor; the refraction math also guards with
            // Mathf.Max.
            refractiveIndex = Mathf.Max(1f, refractiveIndex);
        }

        private void OnDrawGizmosSelected()
        {
            if (!TryGetWorldTriangle(out var vertices))
            {
                return;
            }

            var counterClockwise = SignedArea(vertices) > 0f;
            for (var edgeIndex = 0; edgeIndex < 3; edgeIndex++)
            {
                var surface = BuildSurface(edgeIndex, vertices, counterClockwise);
                Gizmos.color = Color.magenta;
                Gizmos.DrawSphere(surface.Point, 0.04f);
                // Draws each edge midpoint and its outward normal, the same surfaces
                // TryGetExitBeams works with.
                Gizmos.DrawLine(surface.Point, surface.Point + surface.Direction * 0.75f);
            }
        }
    }
}
