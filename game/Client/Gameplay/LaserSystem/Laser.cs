/*
 * Traces a 2D laser with repeated raycasts. The beam reflects off mirrors, splits at prisms into
 * two queued child beams, and passes through a limited number of enemies; the resulting polylines
 * and markers go to a LaserBeamVisual. BuildPaths refills the shared beamPaths, traceHits and
 * traceMarkers lists, and DrawPreview, CaptureTrace and Fire all read those lists, so each new
 * build replaces the previous trace. Fire raises Hit and deals damage for each recorded hit, draws
 * the shot and may hide it after a real-time delay. DrawPreview instead tracks which living
 * enemies the aim line touches and notifies only those whose contact changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Game.Configuration;
using UnityEngine;
using UnityEngine.Serialization;

namespace Client.Gameplay.LaserSystem
{
    [RequireComponent(typeof(LaserBeamVisual))]
    public sealed class Laser : MonoBehaviour
    {
        internal enum TraceMarkerKind
        {
            End,
            Surface,
            Mirror,
            Prism,
            Split,
            Enemy,
            Origin
        }

        /// <summary>
        /// Each beam built from the origin may pass through this many enemies before an enemy stops
        /// it. Mirrors raise the limit per beam, and prism children inherit their parent's current
        /// limit.
        /// </summary>
        private const int BaseMaximumPiercedEnemiesPerBeam = 1;

        [Header("Raycast")]
        [SerializeField]
        private LayerMask collisionMask = Physics2D.DefaultRaycastLayers;
        [SerializeField]
        [Min(0.01f)]
        private float maximumDistance = 50f;
        /// <summary>
        /// Counts mirror reflections and prism splits along one beam. Once the count is reached,
        /// the beam ends at the next mirror or prism it hits. Prism children start at the parent's
        /// count plus one.
        /// </summary>
        [FormerlySerializedAs("maximumReflections")]
        [Min(0)]
        [SerializeField]
        private int maximumInteractionsPerBeam = 16;
        /// <summary>
        /// Caps both the number of stored paths and the tracing loop in BuildPaths. Completed paths
        /// beyond the cap are dropped.
        /// </summary>
        [Min(1)]
        [SerializeField]
        private int maximumBeamPaths = 32;
        /// <summary>
        /// A continuing beam restarts this far past its hit point so the next raycast does not
        /// immediately report the same surface again. The offset is also subtracted from the
        /// remaining distance each time.
        /// </summary>
        [SerializeField]
        [Min(0.0001f)]
        private float surfaceOffset = 0.01f;

        [Header("Damage")]
        [Min(0f)]
        [SerializeField]
        private float damage = 1f;

        [Header("Visual")]
        [Tooltip("Seconds before the beam is hidden. Set to 0 to keep it visible.")]
        [Min(0f)]
        [SerializeField]
        private float visibleDuration = 0.6f;
        [Min(0.001f)]
        [SerializeField]
        private float baseBeamWidth = 0.12f;

        [Header("Preview / Shot Readability")]
        [SerializeField]
        private Color previewColor = new Color(1f, 0.32f, 0.2f, 0.42f);
        [SerializeField]
        private Color shotColor = new Color(1f, 0.08f, 0.02f, 1f);
        [Min(0.05f)]
        [SerializeField]
        private float previewWidthMultiplier = 0.65f;
        [Min(0.05f)]
        [SerializeField]
        private float shotWidthMultiplier = 1.3f;
        [SerializeField]
        private bool showInteractionMarkers = true;
        [Min(0.01f)]
        [SerializeField]
        private float interactionMarkerRadius = 0.08f;
        [Min(0)]
        [SerializeField]
        private int maximumVisibleMarkers = 64;

        /// <summary>
        /// Scratch state shared by every build. Each of BuildPaths, LoadTrace and Clear empties it
        /// before use.
        /// </summary>
        private readonly List<List<Vector3>> beamPaths = new();
        private readonly List<RaycastHit2D> traceHits = new();
        private readonly List<TraceMarker> traceMarkers = new();
        private readonly Queue<BeamState> pendingBeams = new();
        /// <summary>
        /// Enemies that have been sent EnterPreparationLaser and not yet ExitPreparationLaser.
        /// </summary>
        private readonly HashSet<Enemy> preparationLaserEnemies = new HashSet<Enemy>();
        /// <summary>
        /// Living enemies found in the latest preview; rebuilt on every preview.
        /// </summary>
        private readonly HashSet<Enemy> previewLaserEnemies = new HashSet<Enemy>();
        private readonly List<Enemy> preparationLaserEnterBuffer = new List<Enemy>();
        private readonly List<Enemy> preparationLaserExitBuffer = new List<Enemy>();
        private LaserBeamVisual beamVisual;
        /// <summary>
        /// Null whenever no hide is pending.
        /// </summary>
        private Coroutine hideRoutine;
        /// <summary>
        /// Raised from Fire once per recorded hit whose collider still exists, before damage is
        /// applied. This includes walls, mirrors and prisms, not only enemies.
        /// </summary>
        public event Action<RaycastHit2D> Hit;

        internal readonly struct TraceMarker
        {
            public TraceMarker(Vector3 position, TraceMarkerKind kind)
            {
                Position = position;
                Kind = kind;
            }

            public Vector3 Position { get; }
            public TraceMarkerKind Kind { get; }
        }

        /// <summary>
        /// Snapshot of a trace. The path lists are deep-copied so later BuildPaths calls, which
        /// clear and refill the shared lists, cannot change it. Damage is captured at snapshot
        /// time, so a later ApplyRules does not affect a stored trace.
        /// </summary>
        public sealed class TraceResult
        {
            internal readonly List<List<Vector3>> paths;
            internal readonly List<RaycastHit2D> hits;
            internal readonly List<TraceMarker> markers;
            internal readonly float damage;

            internal TraceResult(List<List<Vector3>> sourcePaths, List<RaycastHit2D> sourceHits, List<TraceMarker> sourceMarkers, float sourceDamage)
            {
                paths = new List<List<Vector3>>(sourcePaths.Count);
                foreach (var path in sourcePaths)
                {
                    paths.Add(new List<Vector3>(path));
                }

                hits = new List<RaycastHit2D>(sourceHits);
                markers = new List<TraceMarker>(sourceMarkers);
                damage = sourceDamage;
            }
        }

        /// <summary>
        /// First completed path, or an empty array when nothing was traced.
        /// </summary>
        public IReadOnlyList<Vector3> Path => beamPaths.Count > 0 ? beamPaths[0] : Array.Empty<Vector3>();
        /// <summary>
        /// Exposes the live list, whose contents change on the next build.
        /// </summary>
        public IReadOnlyList<List<Vector3>> Paths => beamPaths;
        public float VisibleDuration => visibleDuration;

        /// <summary>
        /// Returns the first straight leg of the shot. The first beam is traced before any child,
        /// so its markers come first in traceMarkers, and the first Mirror or Prism marker is where
        /// that beam first turns. Enemy markers are passed over because the beam continues straight
        /// through them. With no turn, the leg runs to the end of the first path. The method
        /// returns false for a zero-length leg or when no path exists.
        /// </summary>
        public bool TryGetInitialAimSegment(out Vector2 start, out Vector2 end)
        {
            start = default;
            end = default;

            if (beamPaths.Count == 0 || beamPaths[0].Count < 2)
            {
                return false;
            }

            var firstPath = beamPaths[0];
            start = firstPath[0];

            foreach (var marker in traceMarkers)
            {
                if (marker.Kind is TraceMarkerKind.Mirror or TraceMarkerKind.Prism)
                {
                    end = marker.Position;
                    return (end - start).sqrMagnitude > Mathf.Epsilon;
                }
            }

            end = firstPath[^1];
            return (end - start).sqrMagnitude > Mathf.Epsilon;
        }

        /// <summary>
        /// Overwrites the limits and damage without applying the Inspector Min bounds. The new
        /// values take effect on the next build.
        /// </summary>
        public void ApplyRules(LaserRules rules)
        {
            if (rules == null)
            {
                throw new ArgumentNullException(nameof(rules));
            }

            maximumDistance = rules.MaximumDistance;
            maximumInteractionsPerBeam = rules.MaximumInteractionsPerBeam;
            maximumBeamPaths = rules.MaximumBeamPaths;
            surfaceOffset = rules.SurfaceOffset;
            damage = rules.Damage;
        }

        /// <summary>
        /// Creates the visual if it is missing, and starts with nothing drawn.
        /// </summary>
        private void Awake()
        {
            ResolveBeamVisual().Clear();
        }

        /// <summary>
        /// Sends exits to every enemy still marked by the preview, so none stays marked while this
        /// component is off.
        /// </summary>
        private void OnDisable()
        {
            CancelHideRoutine();
            ClearPreparationLaserContacts();
            if (beamVisual != null)
            {
                beamVisual.Clear();
            }
        }

        public void Fire(Vector2 origin, Vector2 direction, Transform ignoredRoot = null)
        {
            Fire(origin, direction, ignoredRoot, visibleDuration);
        }

        /// <summary>
        /// A zero direction does nothing and leaves any earlier drawing in place. SyncTransforms
        /// makes the raycasts see objects moved earlier this frame. The fresh trace is wrapped in a
        /// TraceResult and reloaded, so both Fire overloads share one code path.
        /// </summary>
        public void Fire(Vector2 origin, Vector2 direction, Transform ignoredRoot, float displayDuration)
        {
            if (direction.sqrMagnitude < Mathf.Epsilon)
            {
                return;
            }

            Physics2D.SyncTransforms();
            BuildPaths(origin, direction.normalized, ignoredRoot);
            Fire(new TraceResult(beamPaths, traceHits, traceMarkers, damage), displayDuration);
        }

        /// <summary>
        /// Preview contacts are exited before damage is dealt. Steps run in order: load, damage,
        /// draw, then optionally schedule the hide.
        /// </summary>
        public void Fire(TraceResult trace, float displayDuration)
        {
            if (trace == null)
            {
                return;
            }

            CancelHideRoutine();
            ClearPreparationLaserContacts();
            LoadTrace(trace);
            ApplyTraceHits(trace.damage);
            DrawTrace(false, displayDuration);

            if (displayDuration > 0f)
            {
                hideRoutine = StartCoroutine(HideAfterDelay(displayDuration));
            }
        }

        /// <summary>
        /// Returns null for a zero direction. Nothing is drawn, but the shared lists are
        /// overwritten, so Path and TryGetInitialAimSegment then describe this capture.
        /// </summary>
        public TraceResult CaptureTrace(Vector2 origin, Vector2 direction, Transform ignoredRoot = null)
        {
            if (direction.sqrMagnitude < Mathf.Epsilon)
            {
                return null;
            }

            Physics2D.SyncTransforms();
            BuildPaths(origin, direction.normalized, ignoredRoot);
            return new TraceResult(beamPaths, traceHits, traceMarkers, damage);
        }

        /// <summary>
        /// The previous shot's hide is cancelled so it cannot clear this preview. A duration of 0
        /// keeps the preview drawn until it is replaced. A zero direction exits all current
        /// contacts but leaves the drawing as it is.
        /// </summary>
        public void DrawPreview(Vector2 origin, Vector2 direction, Transform ignoredRoot = null)
        {
            if (direction.sqrMagnitude < Mathf.Epsilon)
            {
                ClearPreparationLaserContacts();
                return;
            }

            CancelHideRoutine();
            BuildPaths(origin, direction.normalized, ignoredRoot);
            UpdatePreparationLaserContacts();
            DrawTrace(true, 0f);
        }

        public void Clear()
        {
            CancelHideRoutine();
            ClearPreparationLaserContacts();
            beamPaths.Clear();
            traceHits.Clear();
            traceMarkers.Clear();
            pendingBeams.Clear();
            ResolveBeamVisual().Clear();
        }

        /// <summary>
        /// Beams are traced in breadth-first order: prism children wait in the queue behind beams
        /// added before them. Tracing stops once the path cap is reached, even if beams remain
        /// queued.
        /// </summary>
        private void BuildPaths(Vector2 origin, Vector2 direction, Transform ignoredRoot)
        {
            beamPaths.Clear();
            traceHits.Clear();
            traceMarkers.Clear();
            traceMarkers.Add(new TraceMarker(origin, TraceMarkerKind.Origin));
            pendingBeams.Clear();
            pendingBeams.Enqueue(new BeamState(origin, direction, maximumDistance, maximumPiercedEnemies: BaseMaximumPiercedEnemiesPerBeam));

            while (pendingBeams.Count > 0 && beamPaths.Count < maximumBeamPaths)
            {
                var beam = pendingBeams.Dequeue();
                TraceBeam(beam, ignoredRoot);
            }
        }

        /// <summary>
        /// Each loop iteration casts one segment from the beam's current origin. Every hit is
        /// appended to the points, hits and markers before its kind is handled. hit.distance is
        /// measured from the current origin, so subtracting it keeps the budget exact. For example,
        /// a beam with 50 remaining that hits a mirror at 10 continues with 50 − 10 − 0.01 = 39.99.
        /// </summary>
        private void TraceBeam(BeamState beam, Transform ignoredRoot)
        {
            while (beam.RemainingDistance > 0f)
            {
                if (!TryGetFirstHit(beam.Origin, beam.Direction, beam.RemainingDistance, ignoredRoot, beam.PiercedEnemies, out var hit))
                {
                    var endPoint = beam.Origin + beam.Direction * beam.RemainingDistance;
                    beam.Points.Add(endPoint);
                    traceMarkers.Add(new TraceMarker(endPoint, TraceMarkerKind.End));
                    AddCompletedPath(beam.Points);
                    return;
                }

                beam.Points.Add(hit.point);
                traceHits.Add(hit);

                var mirror = FindInteraction<Mirror>(hit.collider);
                var prism = FindInteraction<Prism>(hit.collider);
                var enemy = FindInteraction<Enemy>(hit.collider);
                // When one collider resolves to several kinds, mirror takes precedence over prism,
                // and prism over enemy.
                var markerKind = mirror != null ? TraceMarkerKind.Mirror
                    : prism != null ? TraceMarkerKind.Prism
                    : enemy != null ? TraceMarkerKind.Enemy
                    : TraceMarkerKind.Surface;
                traceMarkers.Add(new TraceMarker(hit.point, markerKind));
                beam.RemainingDistance -= hit.distance;

                if (mirror != null)
                {
                    if (beam.InteractionCount >= maximumInteractionsPerBeam)
                    {
                        AddCompletedPath(beam.Points);
                        return;
                    }

                    beam.Direction = mirror.Reflect(beam.Direction);
                    beam.MaximumPiercedEnemies += mirror.AdditionalEnemyPierces;
                    beam.Origin = hit.point + beam.Direction * surfaceOffset;
                    beam.RemainingDistance -= surfaceOffset;
                    beam.InteractionCount++;
                    // A reflected beam may hit the same enemy again, so the skip set is reset.
                    beam.PiercedEnemies.Clear();
                    continue;
                }

                if (prism != null)
                {
                    // The +3 reserves room for this path and its two children. With a cap of 32,
                    // 20 stored paths and 10 queued beams give 33, so the beam ends at the prism
                    // instead.
                    if (beam.InteractionCount >= maximumInteractionsPerBeam || beamPaths.Count + pendingBeams.Count + 3 > maximumBeamPaths)
                    {
                        AddCompletedPath(beam.Points);
                        return;
                    }

                    // If the prism yields no exits, the beam simply ends at its entry point.
                    if (!prism.TryGetExitBeams(hit.point, beam.Direction, out var splitPoint, out var firstExit, out var secondExit))
                    {
                        AddCompletedPath(beam.Points);
                        return;
                    }

                    // The parent path is drawn from entry to split. Each child's path starts at
                    // the split point and runs to its exit point.
                    beam.Points.Add(splitPoint);
                    traceMarkers.Add(new TraceMarker(splitPoint, TraceMarkerKind.Split));
                    AddCompletedPath(beam.Points);
                    EnqueuePrismExit(beam, hit.point, splitPoint, firstExit);
                    EnqueuePrismExit(beam, hit.point, splitPoint, secondExit);
                    return;
                }

                if (enemy != null)
                {
                    // The hit is already recorded, so an enemy that stops the beam is still
                    // damaged. With the base limit of 1, the first enemy is passed through and the
                    // second stops the beam.
                    if (beam.PiercedEnemyCount >= beam.MaximumPiercedEnemies)
                    {
                        AddCompletedPath(beam.Points);
                        return;
                    }

                    beam.PiercedEnemyCount++;
                    // The next raycast starts just past this enemy, and any of its colliders
                    // reached again are skipped through this set.
                    beam.PiercedEnemies.Add(enemy);
                    beam.Origin = hit.point + beam.Direction * surfaceOffset;
                    beam.RemainingDistance -= surfaceOffset;
                    continue;
                }

                // Any other collider ends the beam.
                AddCompletedPath(beam.Points);
                return;
            }

            // Reached when the budget runs out after a mirror or enemy step. The path is kept up
            // to its last hit.
            AddCompletedPath(beam.Points);
        }

        /// <summary>
        /// The child's budget is the parent's remainder minus the path length inside the prism and
        /// the offset. For example, 30 remaining, 0.5 from entry to split and 0.5 from split to
        /// exit leaves 28.99. A child with no budget left is not queued. A child keeps the parent's
        /// pierce limit but starts with an empty skip set and a pierce count of 0.
        /// </summary>
        private void EnqueuePrismExit(BeamState parentBeam, Vector2 entryPoint, Vector2 splitPoint, Prism.PrismExit exit)
        {
            var consumedDistance = Vector2.Distance(entryPoint, splitPoint) + Vector2.Distance(splitPoint, exit.Point);
            var remainingDistance = parentBeam.RemainingDistance - consumedDistance - surfaceOffset;
            if (remainingDistance <= 0f)
            {
                return;
            }

            pendingBeams.Enqueue(new BeamState(
                exit.Point + exit.Direction * surfaceOffset,
                exit.Direction,
                remainingDistance,
                parentBeam.MaximumPiercedEnemies,
                parentBeam.InteractionCount + 1,
                splitPoint,
                exit.Point));
        }

        /// <summary>
        /// Takes the first entry of the RaycastAll result, nearest first, that is neither the
        /// ignored root (or one of its descendants) nor an enemy this beam has already pierced. An
        /// enemy is also looked up through the hit collider's parents, so all of a pierced enemy's
        /// child colliders are skipped.
        /// </summary>
        private bool TryGetFirstHit(Vector2 origin, Vector2 direction, float distance, Transform ignoredRoot, ISet<Enemy> piercedEnemies, out RaycastHit2D firstHit)
        {
            var hits = Physics2D.RaycastAll(origin, direction, distance, collisionMask);
            foreach (var hit in hits)
            {
                var hitTransform = hit.collider.transform;
                if (ignoredRoot != null && (hitTransform == ignoredRoot || hitTransform.IsChildOf(ignoredRoot)))
                {
                    continue;
                }

                var enemy = FindInteraction<Enemy>(hit.collider);
                if (enemy != null && piercedEnemies.Contains(enemy))
                {
                    continue;
                }

                firstHit = hit;
                return true;
            }

            firstHit = default;
            return false;
        }

        /// <summary>
        /// The beam's own list is stored without copying. Paths with fewer than two points, or
        /// beyond the cap, are dropped.
        /// </summary>
        private void AddCompletedPath(List<Vector3> points)
        {
            if (points.Count >= 2 && beamPaths.Count < maximumBeamPaths)
            {
                beamPaths.Add(points);
            }
        }

        private void DrawTrace(bool isPreview, float displayDuration)
        {
            var color = isPreview ? previewColor : shotColor;
            var width = baseBeamWidth * (isPreview ? previewWidthMultiplier : shotWidthMultiplier);
            ResolveBeamVisual().Draw(beamPaths, traceMarkers, color, width, interactionMarkerRadius, showInteractionMarkers, maximumVisibleMarkers, isPreview, displayDuration);
        }

        /// <summary>
        /// Adds the visual when none is found, which also covers calls made before Awake.
        /// </summary>
        private LaserBeamVisual ResolveBeamVisual()
        {
            if (beamVisual != null)
            {
                return beamVisual;
            }

            if (!TryGetComponent(out beamVisual))
            {
                beamVisual = gameObject.AddComponent<LaserBeamVisual>();
            }

            return beamVisual;
        }

        /// <summary>
        /// Copies the trace again, so the same TraceResult can be fired more than once.
        /// </summary>
        private void LoadTrace(TraceResult trace)
        {
            beamPaths.Clear();
            foreach (var path in trace.paths)
            {
                beamPaths.Add(new List<Vector3>(path));
            }

            traceHits.Clear();
            traceHits.AddRange(trace.hits);
            traceMarkers.Clear();
            traceMarkers.AddRange(trace.markers);
            pendingBeams.Clear();
        }

        /// <summary>
        /// A collider destroyed since the trace was captured compares equal to null and is skipped.
        /// An enemy hit several times, for example via a mirror, takes damage once per hit.
        /// </summary>
        private void ApplyTraceHits(float traceDamage)
        {
            foreach (var hit in traceHits)
            {
                var hitCollider = hit.collider;
                if (hitCollider == null)
                {
                    continue;
                }

                Hit?.Invoke(hit);

                var enemy = FindInteraction<Enemy>(hitCollider);
                enemy?.TakeLaserDamage(traceDamage);
            }
        }

        /// <summary>
        /// Computes the difference between the current contacts and this preview. Contacts missing
        /// from the preview, or destroyed, are removed as exits; newly seen enemies are added as
        /// entries. The buffers are copied to arrays and emptied before any callbacks run, so a
        /// callback that reenters this class works on settled state. The Contains check skips
        /// entries that such a reentry has already removed.
        /// </summary>
        private void UpdatePreparationLaserContacts()
        {
            previewLaserEnemies.Clear();
            foreach (var hit in traceHits)
            {
                var enemy = FindInteraction<Enemy>(hit.collider);
                if (enemy != null && enemy.IsAlive)
                {
                    previewLaserEnemies.Add(enemy);
                }
            }

            preparationLaserExitBuffer.Clear();
            foreach (var contactedEnemy in preparationLaserEnemies)
            {
                if (contactedEnemy == null || !previewLaserEnemies.Contains(contactedEnemy))
                {
                    preparationLaserExitBuffer.Add(contactedEnemy);
                }
            }

            foreach (var exitedEnemy in preparationLaserExitBuffer)
            {
                preparationLaserEnemies.Remove(exitedEnemy);
            }

            preparationLaserEnterBuffer.Clear();
            foreach (var enemy in previewLaserEnemies)
            {
                if (preparationLaserEnemies.Add(enemy))
                {
                    preparationLaserEnterBuffer.Add(enemy);
                }
            }

            var exitingEnemies = preparationLaserExitBuffer.ToArray();
            var enteringEnemies = preparationLaserEnterBuffer.ToArray();
            preparationLaserExitBuffer.Clear();
            preparationLaserEnterBuffer.Clear();

            foreach (var enemy in exitingEnemies)
            {
                if (enemy != null)
                {
                    enemy.ExitPreparationLaser();
                }
            }

            foreach (var enemy in enteringEnemies)
            {
                if (enemy != null && preparationLaserEnemies.Contains(enemy))
                {
                    enemy.EnterPreparationLaser();
                }
            }
        }

        /// <summary>
        /// The set is copied before it is cleared, so exit callbacks see empty state if they
        /// reenter.
        /// </summary>
        private void ClearPreparationLaserContacts()
        {
            var enemies = new Enemy[preparationLaserEnemies.Count];
            preparationLaserEnemies.CopyTo(enemies);
            preparationLaserEnemies.Clear();
            previewLaserEnemies.Clear();
            preparationLaserEnterBuffer.Clear();
            preparationLaserExitBuffer.Clear();

            foreach (var enemy in enemies)
            {
                if (enemy != null)
                {
                    enemy.ExitPreparationLaser();
                }
            }
        }

        /// <summary>
        /// Checks the hit collider itself first, then its parents, so child colliders of a mirror,
        /// prism or enemy resolve to that object.
        /// </summary>
        private static T FindInteraction<T>(Collider2D hitCollider) where T : Component
        {
            if (hitCollider == null)
            {
                return null;
            }

            return hitCollider.TryGetComponent<T>(out var component)
                ? component
                : hitCollider.GetComponentInParent<T>();
        }

        private void CancelHideRoutine()
        {
            if (hideRoutine == null)
            {
                return;
            }

            StopCoroutine(hideRoutine);
            hideRoutine = null;
        }

        private IEnumerator HideAfterDelay(float delay)
        {
            // Real time keeps the delay running while the time scale is zero.
            yield return new WaitForSecondsRealtime(delay);
            ResolveBeamVisual().Clear();
            hideRoutine = null;
        }

        /// <summary>
        /// A reference type, so changes made inside TraceBeam persist for the beam, and its Points
        /// list can be stored directly as a completed path.
        /// </summary>
        private sealed class BeamState
        {
            public Vector2 Origin;
            public Vector2 Direction;
            public float RemainingDistance;
            public int InteractionCount;
            public int PiercedEnemyCount;
            public int MaximumPiercedEnemies;
            public readonly List<Vector3> Points;
            public readonly HashSet<Enemy> PiercedEnemies = new();

            public BeamState(Vector2 origin, Vector2 direction, float remainingDistance, int maximumPiercedEnemies, int interactionCount = 0, Vector2? firstPoint = null, Vector2? secondPoint = null)
            {
                Origin = origin;
                Direction = direction;
                RemainingDistance = remainingDistance;
                MaximumPiercedEnemies = maximumPiercedEnemies;
                InteractionCount = interactionCount;
                // For prism children, the first point is the split point rather than the offset
                // origin, so the drawn line joins the parent path.
                Points = new List<Vector3> { firstPoint ?? origin };
                if (secondPoint.HasValue)
                {
                    Points.Add(secondPoint.Value);
                }
            }
        }
    }
}
