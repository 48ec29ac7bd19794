/*
 * Turns pointer drags into z-axis rotations of optical pieces. DragRotationController polls the
 * pointer each frame and picks one DragRotatable under or near the cursor. It ranks candidates
 * from ray hits, then an assist circle, then registered laser aim handles, by priority and then
 * distance. It calls BeginDrag on press, feeds screen-space deltas to RotateFromScreenDrag from
 * either an input action or the pointer's own delta, and calls EndDrag on release. While nothing
 * is held it keeps a single hovered target. Each DragRotatable derives its highlight object,
 * sprite tint and PlacedOpticalVisual feedback from its own hover and drag flags.
 */
namespace Client.Gameplay.Input
{
    using System.Collections.Generic;
    using RalriLio.Battlefield.Placement;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.InputSystem;
    using UnityEngine.UI;

    /// <summary>
    /// Component for an object that can be rotated with a single mouse drag.
    /// It can be placed on a collider child while the pivot remains on the visual root.
    /// </summary>
    public class DragRotatable : MonoBehaviour
    {
        /// <summary>
        /// rotationSensitivity multiplies the angle swept around the pivot: 1 follows the cursor
        /// exactly, 2 turns twice as fast, and 0 applies no rotation.
        /// </summary>
        [Header("Drag Rotation")]
        [SerializeField, Min(0f)] private float rotationSensitivity = 1f;
        /// <summary>
        /// Optional transform that is actually rotated; when unassigned RotationPivot falls back to
        /// this component's own transform, so a collider child can turn a separate visual root.
        /// </summary>
        [SerializeField] private Transform rotationPivot;
        [SerializeField] private bool invertDirection;
        /// <summary>
        /// Higher values win over lower ones in DragRotationController.ConsiderTarget regardless of
        /// distance; distance only breaks ties between equal priorities.
        /// </summary>
        [SerializeField] private int selectionPriority;
        [Header("Optional Release Snap")]
        [SerializeField, Min(0f)] private float rotationSnapDegrees = 0f;
        /// <summary>
        /// Snapping in EndDrag needs this flag, a step above Mathf.Epsilon, and at least one
        /// applied rotation during the drag.
        /// </summary>
        [SerializeField] private bool snapOnRelease = false;
        [Header("Optional Highlight")]
        [SerializeField] private GameObject interactionHighlight;
        [SerializeField] private SpriteRenderer highlightRenderer;
        /// <summary>
        /// When false, UpdateSpriteHighlight does nothing, so the sprite color is never tinted or
        /// restored; the interactionHighlight object is still toggled.
        /// </summary>
        [SerializeField] private bool highlightWhileDragging = true;
        [SerializeField] private Color dragHighlightColor = new Color(1f, 0.85f, 0.2f, 1f);
        /// <summary>
        /// Sprite color captured when the highlight first turns on; hasOriginalColor marks it valid
        /// so later updates do not record the tint as the original, and it is cleared once the
        /// color is restored.
        /// </summary>
        private Color originalColor;
        private bool hasOriginalColor;
        private bool isHovered;
        /// <summary>
        /// Set only when RotateFromScreenDrag actually applies a rotation, so a click without
        /// movement does not snap the angle on release.
        /// </summary>
        private bool rotatedDuringDrag;
        /// <summary>
        /// Cached lazily by ResolvePreparationVisual; while no parent has one it stays null and is
        /// looked up again on each call.
        /// </summary>
        private PlacedOpticalVisual preparationVisual;

        /// <summary>
        /// Gets the priority used when overlapping interactions are resolved.
        /// </summary>
        public int SelectionPriority => selectionPriority;

        /// <summary>
        /// Gets the transform whose pivot defines this object's rotation center.
        /// </summary>
        public Transform RotationPivot => rotationPivot != null ? rotationPivot : transform;

        /// <summary>
        /// Gets a value indicating whether this object is currently being dragged.
        /// </summary>
        public bool IsDragging { get; private set; }

        /// <summary>
        /// Prepares this object for dragging.
        /// </summary>
        public void BeginDrag()
        {
            // Reset for each drag so the snap in EndDrag reflects only this drag's movement.
            IsDragging = true;
            rotatedDuringDrag = false;
            UpdateInteractionHighlight();
            UpdateSpriteHighlight();
            // Feedback is skipped when no PlacedOpticalVisual exists on this object or its
            // parents.
            ResolvePreparationVisual()?.BeginRotationFeedback();
        }

        /// <summary>
        /// Rotates the object around its pivot from a pointer drag between two screen positions.
        /// </summary>
        /// <param name="previousPointerPosition">Previous pointer position in screen space.</param>
        /// <param name="currentPointerPosition">Current pointer position in screen space.</param>
        /// <param name="inputCamera">Camera used to convert the pivot to screen space.</param>
        public void RotateFromScreenDrag(Vector2 previousPointerPosition, Vector2 currentPointerPosition, Camera inputCamera)
        {
            if (!IsDragging || inputCamera == null)
            {
                return;
            }

            // Angles are measured around the pivot's screen position, so the object turns by the
            // angle the cursor sweeps around the pivot rather than by its raw movement.
            var pivotScreenPosition = (Vector2)inputCamera.WorldToScreenPoint(RotationPivot.position);
            var previousDirection = previousPointerPosition - pivotScreenPosition;
            var currentDirection = currentPointerPosition - pivotScreenPosition;
            // A pointer exactly on the pivot has no direction, and SignedAngle of a zero vector is
            // meaningless, so the frame is skipped.
            if (previousDirection.sqrMagnitude < Mathf.Epsilon || currentDirection.sqrMagnitude < Mathf.Epsilon)
            {
                return;
            }

            var directionMultiplier = invertDirection ? -1f : 1f;
            // Example: pivot at (100,100), previous pointer (200,100), current (100,200) give
            // directions (100,0) and (0,100), a +90 degree turn; with sensitivity 0.5 and
            // invertDirection set the applied delta is -45.
            var angleDelta =
                Vector2.SignedAngle(previousDirection, currentDirection)
                * rotationSensitivity
                * directionMultiplier;
            // Tiny deltas are discarded so they neither mark the drag as rotated nor trigger
            // feedback.
            if (Mathf.Abs(angleDelta) < 0.001f)
            {
                return;
            }

            // Applied incrementally about the local z axis, so the per-call deltas accumulate over
            // the drag.
            RotationPivot.Rotate(0f, 0f, angleDelta, Space.Self);
            rotatedDuringDrag = true;
            ResolvePreparationVisual()?.PlayRotationFeedback(angleDelta);
        }

        /// <summary>
        /// Finishes the current drag operation.
        /// </summary>
        public void EndDrag()
        {
            // Captured before the flag is cleared so end feedback fires only when a drag was in
            // progress; OnDisable calls this even when nothing is being dragged.
            var wasDragging = IsDragging;
            if (IsDragging && rotatedDuringDrag && snapOnRelease && rotationSnapDegrees > Mathf.Epsilon)
            {
                var eulerAngles = RotationPivot.localEulerAngles;
                // Example: z = 37 with a 15 degree step gives round(2.47) = 2, so the angle
                // settles at 30.
                eulerAngles.z = Mathf.Round(eulerAngles.z / rotationSnapDegrees) * rotationSnapDegrees;
                RotationPivot.localEulerAngles = eulerAngles;
            }

            // Flags are cleared before the highlight updates so those read the non-dragging state.
            IsDragging = false;
            rotatedDuringDrag = false;
            UpdateInteractionHighlight();
            UpdateSpriteHighlight();
            if (wasDragging)
            {
                ResolvePreparationVisual()?.EndRotationFeedback();
            }
        }

        /// <summary>
        /// Updates whether the pointer is hovering this interaction target.
        /// </summary>
        /// <param name="hovered">True while the pointer is over this object's interaction bounds.</param>
        public void SetHovered(bool hovered)
        {
            // Repeated calls with the same value are ignored, so hover feedback fires only on
            // changes.
            if (isHovered == hovered)
            {
                return;
            }

            isHovered = hovered;
            UpdateInteractionHighlight();
            UpdateSpriteHighlight();
            ResolvePreparationVisual()?.SetHoveredFeedback(hovered);
        }

        /// <summary>
        /// Restores the default non-dragging state if the object is disabled during a drag.
        /// </summary>
        protected virtual void OnDisable()
        {
            // Hover is cleared first so the highlight updates inside EndDrag switch the highlight
            // fully off and restore the sprite color.
            isHovered = false;
            EndDrag();
        }

        private void UpdateInteractionHighlight()
        {
            if (interactionHighlight != null)
            {
                // Visible while hovered or dragged, inactive otherwise.
                interactionHighlight.SetActive(isHovered || IsDragging);
            }
        }

        private void UpdateSpriteHighlight()
        {
            if (!highlightWhileDragging)
            {
                return;
            }

            var isHighlighted = isHovered || IsDragging;

            if (isHighlighted)
            {
                // Falls back to the first SpriteRenderer on this object or its children and keeps
                // it for later calls.
                if (highlightRenderer == null)
                {
                    highlightRenderer = GetComponentInChildren<SpriteRenderer>();
                }

                if (highlightRenderer == null)
                {
                    return;
                }

                // Captured only once per highlight period, so starting a drag while already
                // hovered does not store the tint as the original.
                if (!hasOriginalColor)
                {
                    originalColor = highlightRenderer.color;
                    hasOriginalColor = true;
                }

                highlightRenderer.color = dragHighlightColor;
            }
            else if (hasOriginalColor && highlightRenderer != null)
            {
                // Restores the stored color and clears the flag so the next highlight captures the
                // current color again.
                highlightRenderer.color = originalColor;
                hasOriginalColor = false;
            }
        }

        private PlacedOpticalVisual ResolvePreparationVisual()
        {
            if (preparationVisual == null)
            {
                // GetComponentInParent also checks this GameObject itself before walking up the
                // hierarchy.
                preparationVisual = GetComponentInParent<PlacedOpticalVisual>();
            }

            return preparationVisual;
        }
    }

    /// <summary>
    /// Default pointer rotation behavior for moving optical components.
    /// Holding drag changes the target's rotation proportionally to cursor movement.
    /// </summary>
    public sealed class DragRotationController : MonoBehaviour
    {
        [Header("Input")]
        [SerializeField] private InputActionReference dragAction;
        /// <summary>
        /// Falls back to Camera.main in OnEnable when unassigned; FindTarget and ApplyDrag do
        /// nothing without a camera.
        /// </summary>
        [SerializeField] private Camera inputCamera;
        [Header("Selection")]
        [SerializeField] private LayerMask interactionMask = Physics2D.DefaultRaycastLayers;
        /// <summary>
        /// World-space radius of the fallback circle search, used only when the pointer ray hits no
        /// eligible target; zero turns it off.
        /// </summary>
        [SerializeField, Min(0f)] private float selectionAssistRadius = 0.2f;
        /// <summary>
        /// Reused buffer for UI raycasts, cleared before each query so no list is allocated per
        /// call.
        /// </summary>
        private readonly List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
        /// <summary>
        /// Target currently being dragged; while it is set, hover tracking in Update is paused.
        /// </summary>
        private DragRotatable activeTarget;
        private DragRotatable hoveredTarget;
        /// <summary>
        /// Records whether this component enabled the action itself, so OnDisable only disables an
        /// action it turned on.
        /// </summary>
        private bool enabledDragAction;

        /// <summary>
        /// Gets a value indicating whether pointer interaction is allowed.
        /// </summary>
        public bool InteractionEnabled { get; private set; } = true;

        /// <summary>
        /// Gets a value indicating whether an interactable object is currently selected.
        /// </summary>
        public bool IsDragging => activeTarget != null;

        /// <summary>
        /// Enables or disables pointer interaction without losing component references.
        /// </summary>
        /// <param name="isEnabled">True when objects can be selected and rotated.</param>
        public void SetInteractionEnabled(bool isEnabled)
        {
            // Repeated calls with the same value do nothing.
            if (InteractionEnabled == isEnabled)
            {
                return;
            }

            InteractionEnabled = isEnabled;
            if (!InteractionEnabled)
            {
                // Turning interaction off ends any drag and clears hover so no target is left
                // highlighted.
                ReleaseTarget();
                SetHoveredTarget(null);
            }
        }

        private void OnEnable()
        {
            if (inputCamera == null)
            {
                inputCamera = Camera.main;
            }

            if (dragAction != null)
            {
                // Subscribed here and removed in OnDisable; the action's performed values are
                // treated as screen-space pointer deltas.
                dragAction.action.performed += OnDrag;
                if (!dragAction.action.enabled)
                {
                    dragAction.action.Enable();
                    enabledDragAction = true;
                }
            }
        }

        private void Update()
        {
            if (!InteractionEnabled || Pointer.current == null)
            {
                return;
            }

            var pointerPosition = Pointer.current.position.ReadValue();
            // Hover only follows the pointer while nothing is held, so the dragged object keeps
            // its state even when the cursor leaves it.
            if (activeTarget == null)
            {
                SetHoveredTarget(FindTarget(pointerPosition));
            }

            // Press is handled before release, so a press and release in the same frame select a
            // target and then end its drag at once.
            if (Pointer.current.press.wasPressedThisFrame)
            {
                SelectTarget(pointerPosition);
            }

            if (Pointer.current.press.wasReleasedThisFrame)
            {
                ReleaseTarget();
            }

            // Without an input action the pointer's own per-frame delta drives rotation; with one,
            // OnDrag supplies the deltas instead.
            if (dragAction == null && Pointer.current.press.isPressed)
            {
                ApplyDrag(Pointer.current.delta.ReadValue());
            }
        }

        private void OnDisable()
        {
            // Ends any drag and clears hover before unsubscribing, so targets are not left
            // dragging or hovered.
            ReleaseTarget();
            SetHoveredTarget(null);
            if (dragAction == null)
            {
                return;
            }

            dragAction.action.performed -= OnDrag;
            if (enabledDragAction)
            {
                dragAction.action.Disable();
                enabledDragAction = false;
            }
        }

        private void OnDrag(InputAction.CallbackContext context)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            ApplyDrag(context.ReadValue<Vector2>());
        }

        private void ApplyDrag(Vector2 dragDelta)
        {
            // The press must still be held; deltas arriving after release are ignored.
            if (!InteractionEnabled || Pointer.current == null || !Pointer.current.press.isPressed || inputCamera == null)
            {
                return;
            }

            var pointerPosition = Pointer.current.position.ReadValue();
            // Covers a delta that arrives on the press frame before Update has selected a target.
            if (activeTarget == null && Pointer.current.press.wasPressedThisFrame)
            {
                SelectTarget(pointerPosition);
            }

            // A target disabled during the drag is not rotated.
            if (activeTarget == null || !activeTarget.isActiveAndEnabled)
            {
                return;
            }

            // The previous position is rebuilt from the delta; pointer (300,200) with delta (5,-2)
            // gives (295,202).
            var previousPointerPosition = pointerPosition - dragDelta;
            activeTarget.RotateFromScreenDrag(previousPointerPosition, pointerPosition, inputCamera);
        }

        private void SelectTarget(Vector2 screenPosition)
        {
            // Ends any earlier drag first, so only one target is dragged at a time.
            ReleaseTarget();
            activeTarget = FindTarget(screenPosition);
            // Hover is cleared because the selected target now shows its dragging state instead.
            SetHoveredTarget(null);
            // A press on empty space leaves activeTarget null, so nothing rotates until the next
            // press.
            activeTarget?.BeginDrag();
        }

        private DragRotatable FindTarget(Vector2 screenPosition)
        {
            // A pointer over a GraphicRaycaster UI element selects nothing, so clicks on UI do not
            // rotate pieces behind it.
            if (!InteractionEnabled || inputCamera == null || IsPointerOverUserInterface(screenPosition))
            {
                return null;
            }

            var pointerRay = inputCamera.ScreenPointToRay(screenPosition);
            // Direct ray hits all score distance zero, so among them priority alone decides and,
            // at equal priority, the first one listed stays.
            var rayHits = Physics2D.GetRayIntersectionAll(pointerRay, float.PositiveInfinity, interactionMask);
            DragRotatable selectedTarget = null;
            var selectedSquaredDistance = float.PositiveInfinity;
            foreach (var rayHit in rayHits)
            {
                ConsiderTarget(ref selectedTarget, ref selectedSquaredDistance, rayHit.collider, 0f);
            }

            // When the ray runs parallel to the z = 0 plane there is no world point for the
            // distance-based searches, so only ray hits count.
            if (!TryGetPointerWorldPosition(pointerRay, out var pointerWorldPosition))
            {
                return selectedTarget;
            }

            // The assist circle is searched only when the ray found nothing; each collider is
            // ranked by the distance from the pointer to its closest point.
            if (selectedTarget == null && selectionAssistRadius > 0f)
            {
                var nearbyColliders = Physics2D.OverlapCircleAll(
                    pointerWorldPosition,
                    selectionAssistRadius,
                    interactionMask);
                foreach (var nearbyCollider in nearbyColliders)
                {
                    var squaredDistance = (nearbyCollider.ClosestPoint(pointerWorldPosition) - pointerWorldPosition).sqrMagnitude;
                    ConsiderTarget(ref selectedTarget, ref selectedSquaredDistance, nearbyCollider, squaredDistance);
                }
            }

            // Laser handles are registered while enabled and represent only the initial optical section.
            // This makes them easier to grab without increasing their visible visual footprint.
            var aimHandles = LaserAimHandle.ActiveHandles;
            // Aim handles are checked even after a direct hit; since direct hits score zero, a
            // handle's target replaces one only with higher priority, while over an assist-circle
            // result it can also win at equal priority by being nearer.
            for (var index = aimHandles.Count - 1; index >= 0; index--)
            {
                var aimHandle = aimHandles[index];
                if (aimHandle == null
                    || !aimHandle.isActiveAndEnabled
                    || !aimHandle.TryGetTarget(
                        pointerWorldPosition,
                        out var aimTarget,
                        out var squaredDistance))
                {
                    continue;
                }

                ConsiderTarget(ref selectedTarget, ref selectedSquaredDistance, aimTarget, squaredDistance);
            }

            return selectedTarget;
        }

        /// <summary>
        /// Maps a collider to the DragRotatable on it or its parents, so colliders on child objects
        /// select their owner.
        /// </summary>
        private static void ConsiderTarget(
            ref DragRotatable currentTarget,
            ref float currentSquaredDistance,
            Collider2D hitCollider,
            float squaredDistance)
        {
            if (hitCollider == null)
            {
                return;
            }

            var candidate = hitCollider.GetComponentInParent<DragRotatable>();
            ConsiderTarget(ref currentTarget, ref currentSquaredDistance, candidate, squaredDistance);
        }

        private static void ConsiderTarget(
            ref DragRotatable currentTarget,
            ref float currentSquaredDistance,
            DragRotatable candidate,
            float squaredDistance)
        {
            if (candidate == null || !candidate.isActiveAndEnabled)
            {
                return;
            }

            // The same target reached through several colliders or a handle keeps its smallest
            // distance instead of being ranked again.
            if (candidate == currentTarget)
            {
                currentSquaredDistance = Mathf.Min(currentSquaredDistance, squaredDistance);
                return;
            }

            // Any higher-priority candidate wins regardless of distance; distance only breaks
            // ties, and an exact tie keeps the earlier candidate.
            var betterPriority = currentTarget == null || candidate.SelectionPriority > currentTarget.SelectionPriority;
            var samePriorityCloser =
                currentTarget != null
                && candidate.SelectionPriority == currentTarget.SelectionPriority
                && squaredDistance < currentSquaredDistance;
            if (!betterPriority && !samePriorityCloser)
            {
                return;
            }

            currentTarget = candidate;
            currentSquaredDistance = squaredDistance;
        }

        private static bool TryGetPointerWorldPosition(Ray pointerRay, out Vector2 position)
        {
            // The XY plane through the origin; where the pointer ray crosses it gives the world
            // point used for assist and handle distances.
            var worldPlane = new Plane(Vector3.forward, Vector3.zero);
            if (worldPlane.Raycast(pointerRay, out var distance))
            {
                position = pointerRay.GetPoint(distance);
                return true;
            }

            position = default;
            return false;
        }

        private bool IsPointerOverUserInterface(Vector2 screenPosition)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }

            var eventData = new PointerEventData(eventSystem)
            {
                position = screenPosition
            };

            uiRaycastResults.Clear();
            eventSystem.RaycastAll(eventData, uiRaycastResults);
            foreach (var result in uiRaycastResults)
            {
                // Only hits reported by a GraphicRaycaster count as UI; results from other
                // raycaster modules are ignored.
                if (result.module is GraphicRaycaster)
                {
                    return true;
                }
            }

            return false;
        }

        private void ReleaseTarget()
        {
            if (activeTarget != null)
            {
                activeTarget.EndDrag();
            }

            activeTarget = null;
        }

        private void SetHoveredTarget(DragRotatable target)
        {
            // A change switches the old target's hover off before the new one's on; calls with the
            // current target do nothing.
            if (hoveredTarget == target)
            {
                return;
            }

            hoveredTarget?.SetHovered(false);
            hoveredTarget = target;
            hoveredTarget?.SetHovered(true);
        }
    }
}
