/*
 * Places optical elements on the battlefield during preparation. While a card is dragged,
 * UpdatePlacementPreview is called repeatedly, and TryCommitPlacement is called on release; each
 * call projects the screen point onto the board plane, maps the hit to a cell, and asks a
 * PreparationBoardState for that cell's status. One preview visual is created on demand and reused
 * while the same definition stays under the pointer. A successful commit turns that preview into a
 * placed visual, which is recorded against its board placement id and its definition. Level rules
 * can change only before anything is placed, because changing them rebuilds the board state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalriLio.Battlefield.Placement
{
    /// <summary>
    /// Coordinates drag previews, validation, and immutable placements for one preparation attempt.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PreparationPlacementController : MonoBehaviour
    {
        [Header("Scene References")]
        [SerializeField] private IsometricBattlefield _battlefield;
        /// <summary>
        /// If left unassigned, ResolveOptionalReferences fills this from Camera.main.
        /// </summary>
        [SerializeField] private Camera _worldCamera;
        /// <summary>
        /// Parent for preview and placed visuals; when unset, the battlefield's PlacementRoot is
        /// used instead.
        /// </summary>
        [SerializeField] private Transform _placedVisualsRoot;
        [SerializeField] private RectTransform _inventoryPanel;
        [SerializeField] private RectTransform _dragLayer;
        [SerializeField] private Text _placementFeedbackLabel;
        [SerializeField] private bool _reducedMotion;

        [Header("Placement Feedback")]
        [SerializeField] private Color _validFeedbackColor = new Color(0.25f, 1f, 0.55f, 1f);
        [SerializeField] private Color _invalidFeedbackColor = new Color(1f, 0.30f, 0.25f, 1f);
        [SerializeField] private Color _idleFeedbackColor = new Color(0.576f, 0.718f, 0.749f, 1f);

        [Header("Placement Rules")]
        [SerializeField] private bool _interactionEnabled = true;
        [SerializeField] private bool _snapToGrid = true;
        [SerializeField] private bool _consumeCardOnSuccessfulPlacement = true;
        /// <summary>
        /// Handed to PreparationBoardState when it is built; both the Min attribute and Mathf.Max
        /// in ConfigureLevelRules keep it non-negative.
        /// </summary>
        [SerializeField, Min(0f)] private float _reservedCenterRadiusInCells = 1f;

        /// <summary>
        /// Reused buffer for UI hit tests, cleared before every raycast so no new list is allocated
        /// per pointer update.
        /// </summary>
        private readonly List<RaycastResult> _uiRaycastResults = new List<RaycastResult>();
        /// <summary>
        /// Maps each committed visual to the id returned by the board's TryPlace. Its count is
        /// PlacedCount, and it also decides whether ConfigureLevelRules may still run.
        /// </summary>
        private readonly Dictionary<PlacedOpticalVisual, int> _placementIds =
            new Dictionary<PlacedOpticalVisual, int>();
        /// <summary>
        /// Kept in step with _placementIds: entries are added and removed together so that
        /// CapturePlacements can pair each id with its definition.
        /// </summary>
        private readonly Dictionary<PlacedOpticalVisual, OpticalPlacementDefinition> _placementDefinitions =
            new Dictionary<PlacedOpticalVisual, OpticalPlacementDefinition>();
        /// <summary>
        /// The preview being dragged and the definition it was built from; both are null whenever
        /// no preview exists.
        /// </summary>
        private OpticalPlacementDefinition _previewDefinition;
        private PlacedOpticalVisual _previewVisual;
        private PreparationBoardState _boardState;
        /// <summary>
        /// Counts overlapping inventory drags; the idle prompt returns only once this is zero and
        /// no preview remains.
        /// </summary>
        private int _activeInventoryDrags;

        public event Action<bool> InteractionStateChanged;
        public event Action<OpticalPlacementDefinition, PlacedOpticalVisual> PlacementCommitted;

        public IsometricBattlefield Battlefield => _battlefield;
        public RectTransform DragLayer => _dragLayer;
        public bool InteractionEnabled => _interactionEnabled;
        public bool ConsumeCardOnSuccessfulPlacement => _consumeCardOnSuccessfulPlacement;
        public bool ReducedMotion => _reducedMotion;
        public bool HasActiveInteraction => _activeInventoryDrags > 0 || _previewVisual != null;
        public int PlacedCount => _placementIds.Count;

        public void ConfigureLevelRules(
            bool snapToGrid,
            bool consumeCardOnSuccessfulPlacement,
            float reservedCenterRadiusInCells)
        {
            // Rebuilding the board after placements exist would orphan the ids stored in
            // _placementIds.
            if (_placementIds.Count > 0)
            {
                throw new InvalidOperationException(
                    "Placement rules cannot change after optical elements were placed.");
            }

            _snapToGrid = snapToGrid;
            _consumeCardOnSuccessfulPlacement = consumeCardOnSuccessfulPlacement;
            _reservedCenterRadiusInCells = Mathf.Max(0f, reservedCenterRadiusInCells);
            // Clearing the board first forces a rebuild with the new radius. If no battlefield is
            // known yet, the board stays null until EvaluatePlacement resolves one.
            _boardState = null;
            EnsureBoardState();
        }

        public void SetInteractionEnabled(bool enabled)
        {
            // Repeated calls with the same value return early, so InteractionStateChanged fires
            // only on a real change.
            if (_interactionEnabled == enabled)
                return;

            _interactionEnabled = enabled;
            if (!enabled)
            {
                CancelPlacementPreview();
                // Pending drags are dropped because TryBeginInventoryDrag now refuses them;
                // EndInventoryDrag clamps at zero, so late end calls cannot push the count
                // negative.
                _activeInventoryDrags = 0;
            }
            SetPlacementFeedback(PlacementValidationStatus.Unavailable, false);
            InteractionStateChanged?.Invoke(enabled);
        }

        public bool UpdatePlacementPreview(
            OpticalPlacementDefinition definition,
            Vector2 screenPosition)
        {
            var probe = EvaluatePlacement(definition, screenPosition);
            // No world position means the request was unavailable, over UI, or off the board; the
            // preview is removed but the reason is still shown.
            if (!probe.HasWorldPosition)
            {
                CancelPlacementPreview();
                SetPlacementFeedback(probe.Status, true);
                return false;
            }

            // The preview stays visible even over an invalid cell and is tinted through
            // SetPlacementValidation, so the player can see where it would land.
            EnsurePreview(definition, probe.WorldPosition);
            _previewVisual.MovePreview(probe.WorldPosition);
            _previewVisual.SetPlacementValidation(probe.IsValid);
            SetPlacementFeedback(probe.Status, true);
            return probe.IsValid;
        }

        public bool TryCommitPlacement(
            OpticalPlacementDefinition definition,
            Vector2 screenPosition,
            out PlacedOpticalVisual placedVisual)
        {
            placedVisual = null;
            // Evaluated again at release rather than reusing the last preview result, because the
            // pointer or the enabled state may have changed since.
            var probe = EvaluatePlacement(definition, screenPosition);
            SetPlacementFeedback(probe.Status, true);
            if (!probe.IsValid)
                return false;

            EnsurePreview(definition, probe.WorldPosition);
            // The board can still refuse the cell; that is reported as Occupied, and the preview
            // is kept for the next update.
            if (!_boardState.TryPlace(probe.Cell, out var placementId))
            {
                _previewVisual.SetPlacementValidation(false);
                SetPlacementFeedback(PlacementValidationStatus.Occupied, true);
                return false;
            }

            _previewVisual.MovePreview(probe.WorldPosition);
            _previewVisual.ConfirmPlacement();
            placedVisual = _previewVisual;
            placedVisual.name = definition.DisplayName;
            _placementIds.Add(placedVisual, placementId);
            _placementDefinitions.Add(placedVisual, definition);
            // Clearing the preview fields hands the object over to the placement records, so a
            // later CancelPlacementPreview cannot destroy it.
            _previewVisual = null;
            _previewDefinition = null;
            SetPlacementFeedback(PlacementValidationStatus.Unavailable, false);
            // Raised after both dictionaries are updated, so handlers already see the new entry in
            // PlacedCount.
            PlacementCommitted?.Invoke(definition, placedVisual);
            return true;
        }

        public void CancelPlacementPreview()
        {
            if (_previewVisual != null)
                DestroyVisual(_previewVisual.gameObject);

            _previewVisual = null;
            _previewDefinition = null;
            // While a drag is still counted, the drag's status message is left in place.
            if (_activeInventoryDrags == 0)
                SetPlacementFeedback(PlacementValidationStatus.Unavailable, false);
        }

        public bool TryBeginInventoryDrag()
        {
            if (!_interactionEnabled)
                return false;

            _activeInventoryDrags++;
            return true;
        }

        public void EndInventoryDrag()
        {
            if (_activeInventoryDrags > 0)
                _activeInventoryDrags--;
            if (_activeInventoryDrags == 0 && _previewVisual == null)
                SetPlacementFeedback(PlacementValidationStatus.Unavailable, false);
        }

        /// <summary>
        /// Skips visuals that were destroyed, ids the board no longer knows, and missing
        /// definitions. Dictionary order is not guaranteed, so the result is sorted by id; ids
        /// enumerated as 3, 1, 2 come back as 1, 2, 3.
        /// </summary>
        public IReadOnlyList<PreparedOpticalPlacement> CapturePlacements()
        {
            var placements = new List<PreparedOpticalPlacement>(_placementIds.Count);
            foreach (var entry in _placementIds)
            {
                var visual = entry.Key;
                var placementId = entry.Value;
                if (visual == null || !_boardState.TryGetCell(placementId, out var cell) ||
                    !_placementDefinitions.TryGetValue(visual, out var definition))
                    continue;

                placements.Add(new PreparedOpticalPlacement(placementId, cell, definition, visual));
            }

            placements.Sort((left, right) => left.PlacementId.CompareTo(right.PlacementId));
            return placements;
        }

        public void SettlePlacedVisuals()
        {
            foreach (var placement in _placementIds.Keys)
            {
                // Unity's overloaded null check skips visuals that were destroyed but are still
                // keyed in the dictionary.
                if (placement != null)
                    placement.SettleMotion();
            }
        }

        public void ForgetPlacement(PlacedOpticalVisual visual)
        {
            // The reference check "is null" bypasses Unity's overloaded equality, so a destroyed
            // visual still gets its entries removed.
            if (visual is null || !_placementIds.Remove(visual, out var placementId))
                return;

            _placementDefinitions.Remove(visual);
            // The null-conditional covers the case where no board was ever built because no
            // battlefield was found.
            _boardState?.Remove(placementId);
        }

        private void Awake()
        {
            // References are resolved first so the board can be built from the battlefield's
            // layout.
            ResolveOptionalReferences();
            EnsureBoardState();
        }

        private void OnDisable()
        {
            // A disabled controller drops its preview and drag count and shows the idle prompt.
            CancelPlacementPreview();
            _activeInventoryDrags = 0;
            SetPlacementFeedback(PlacementValidationStatus.Unavailable, false);
        }

        private PlacementProbe EvaluatePlacement(OpticalPlacementDefinition definition, Vector2 screenPosition)
        {
            // Checked before any scene lookup; a definition without a world prefab cannot produce
            // a preview.
            if (!_interactionEnabled || definition == null ||
                definition.WorldPrefab == null)
            {
                return new PlacementProbe(PlacementValidationStatus.Unavailable);
            }

            ResolveOptionalReferences();
            if (_battlefield == null || _worldCamera == null)
                return new PlacementProbe(PlacementValidationStatus.Unavailable);
            // Tested before the world raycast, so dropping onto the inventory panel never places
            // an element behind it.
            if (IsPointerOverUserInterface(screenPosition))
                return new PlacementProbe(PlacementValidationStatus.BlockedByUserInterface);

            var ray = _worldCamera.ScreenPointToRay(screenPosition);
            // The plane passes through PlacementRoot and uses the battlefield's forward axis as
            // its normal. Raycast fails when the ray is parallel to the plane or the plane lies
            // behind the camera.
            var boardPlane = new Plane(_battlefield.transform.forward, _battlefield.PlacementRoot.position);
            if (!boardPlane.Raycast(ray, out var rayDistance))
                return new PlacementProbe(PlacementValidationStatus.OutsideBoard);

            var rawWorldPosition = ray.GetPoint(rayDistance);
            if (!_battlefield.TryWorldToCell(rawWorldPosition, out var cell))
                return new PlacementProbe(PlacementValidationStatus.OutsideBoard);

            var snappedWorldPosition = _battlefield.CellToWorld(cell);
            var worldPosition = _snapToGrid ? snappedWorldPosition : rawWorldPosition;
            // Without snapping, x and y follow the raw hit but z comes from the cell; for example,
            // a raw hit of (1.3, 0.7, 0) over a cell centred at (1, 0.5, 2) yields (1.3, 0.7, 2).
            worldPosition.z = snappedWorldPosition.z;

            EnsureBoardState();
            // A missing board is reported as OutsideBoard rather than throwing.
            var status = _boardState == null
                ? PlacementValidationStatus.OutsideBoard
                : _boardState.GetPlacementStatus(cell);
            return new PlacementProbe(status, cell, worldPosition);
        }

        private bool IsPointerOverUserInterface(Vector2 screenPosition)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
                return false;

            var pointerData = new PointerEventData(eventSystem) { position = screenPosition };
            _uiRaycastResults.Clear();
            eventSystem.RaycastAll(pointerData, _uiRaycastResults);

            foreach (var result in _uiRaycastResults)
            {
                // Only uGUI graphic hits block placement; hits reported by other raycaster
                // modules, such as physics raycasters on world objects, do not.
                if (result.module is GraphicRaycaster)
                    return true;
            }
            return false;
        }

        private void EnsurePreview(OpticalPlacementDefinition definition, Vector3 worldPosition)
        {
            // The same preview is reused while the definition stays the same; switching cards
            // destroys the old preview and creates a new one.
            if (_previewVisual != null && _previewDefinition == definition)
                return;

            CancelPlacementPreview();
            var parent = _placedVisualsRoot != null
                ? _placedVisualsRoot
                : _battlefield.PlacementRoot;
            _previewVisual = Instantiate(
                definition.WorldPrefab,
                worldPosition,
                Quaternion.identity,
                parent);
            _previewVisual.name = definition.DisplayName + " Preview";
            _previewDefinition = definition;
            // The controller is bound before BeginPreview starts the preview's motion.
            _previewVisual.BindPlacementController(this);
            _previewVisual.BeginPreview(worldPosition, _reducedMotion);
        }

        private void ResolveOptionalReferences()
        {
            if (_battlefield == null)
                _battlefield = FindFirstObjectByType<IsometricBattlefield>();
            if (_worldCamera == null)
                _worldCamera = Camera.main;
        }

        private void EnsureBoardState()
        {
            // Builds the board only when it is missing, so existing placement ids survive repeated
            // calls.
            if (_boardState == null && _battlefield != null)
                _boardState = new PreparationBoardState(
                    _battlefield.Layout,
                    _reservedCenterRadiusInCells);
        }

        private void SetPlacementFeedback(PlacementValidationStatus status, bool isDragging)
        {
            if (_placementFeedbackLabel == null)
                return;

            // A non-dragging call always shows the idle prompt, whatever status is passed in.
            if (!isDragging)
            {
                _placementFeedbackLabel.text = "DRAG A CARD ONTO THE GRID";
                _placementFeedbackLabel.color = _idleFeedbackColor;
                return;
            }

            _placementFeedbackLabel.text = status switch
            {
                PlacementValidationStatus.Valid => "RELEASE TO PLACE",
                PlacementValidationStatus.ReservedForPlayer => "BASE ZONE IS RESERVED",
                PlacementValidationStatus.Occupied => "CELL IS OCCUPIED",
                PlacementValidationStatus.BlockedByUserInterface => "MOVE ONTO THE GRID",
                PlacementValidationStatus.OutsideBoard => "OUTSIDE THE GRID",
                _ => "PLACEMENT UNAVAILABLE"
            };
            _placementFeedbackLabel.color = status == PlacementValidationStatus.Valid
                ? _validFeedbackColor
                : _invalidFeedbackColor;
        }

        private static void DestroyVisual(GameObject target)
        {
            // Destroy is deferred and meant for play mode; DestroyImmediate covers edit-mode
            // calls.
            if (Application.isPlaying)
                Destroy(target);
            else
                DestroyImmediate(target);
        }

        /// <summary>
        /// Result of one placement evaluation; the one-argument constructor covers failures that
        /// never reached a board cell.
        /// </summary>
        private readonly struct PlacementProbe
        {
            public PlacementProbe(PlacementValidationStatus status)
            {
                Status = status;
                Cell = default;
                WorldPosition = default;
                HasWorldPosition = false;
            }

            public PlacementProbe(
                PlacementValidationStatus status,
                Vector2Int cell,
                Vector3 worldPosition)
            {
                Status = status;
                Cell = cell;
                WorldPosition = worldPosition;
                HasWorldPosition = true;
            }

            public PlacementValidationStatus Status { get; }
            public Vector2Int Cell { get; }
            public Vector3 WorldPosition { get; }
            public bool HasWorldPosition { get; }
            public bool IsValid => Status == PlacementValidationStatus.Valid;
        }
    }
}
