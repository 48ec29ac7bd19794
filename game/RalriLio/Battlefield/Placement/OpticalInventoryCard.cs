/*
 * Makes an inventory card that the player drags to place an optical element. When a drag begins,
 * the card asks the placement controller to register an inventory drag. It then moves its visual
 * root onto the controller's drag layer and springs it toward the pointer, while the controller
 * previews the placement. When the drag ends, the card either commits the placement, then shrinks
 * and fades before going back home or deactivating if the card is consumed, or cancels and springs
 * back to its slot. A small state enum chooses the spring targets that Update uses for position,
 * scale, rotation and alpha, and reduced-motion mode snaps to those values instead.
 * _inventoryDragRegistered makes sure each accepted TryBeginInventoryDrag is ended once by
 * FinishInventoryDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalriLio.Battlefield.Placement
{
    [DisallowMultipleComponent]
    public sealed class OpticalInventoryCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("Data")]
        [SerializeField]
        private OpticalPlacementDefinition _definition;

        [SerializeField]
        private PreparationPlacementController _placementController;

        [Header("Visual References")]
        [SerializeField]
        private RectTransform _visualRoot;

        [SerializeField]
        private CanvasGroup _visualCanvasGroup;

        [SerializeField]
        private Image _accentImage;

        [SerializeField]
        private Text _nameLabel;

        [SerializeField]
        private Text _categoryLabel;

        [SerializeField]
        private OpticalCardIconGraphic _iconGraphic;

        [Header("Motion")]
        [SerializeField]
        [Min(0.01f)]
        private float _followFrequency = 12f;

        [SerializeField]
        [Range(0f, 2f)]
        private float _followDamping = 0.8f;

        /// <summary>
        /// This offset is added to the pointer's position in drag-layer space. The default places
        /// the visual 104 units below the pointer.
        /// </summary>
        [SerializeField]
        private Vector2 _dragVisualOffset = new Vector2(0f, -104f);

        [SerializeField]
        [Range(0.4f, 1f)]
        private float _dragScale = 0.72f;

        /// <summary>
        /// _slotRect is the card's own rect and acts as the return target. _homeParent and
        /// _homeSiblingIndex are captured in Awake so RestoreVisualHome can put the visual back.
        /// </summary>
        private RectTransform _slotRect;
        private RectTransform _dragLayer;
        private Transform _homeParent;
        private int _homeSiblingIndex;
        /// <summary>
        /// Each animated value has a velocity that carries over between frames for the spring
        /// steps.
        /// </summary>
        private Vector2 _dragTarget;
        private Vector2 _dragVelocity;
        private float _scale = 1f;
        private float _scaleVelocity;
        private float _rotation;
        private float _rotationVelocity;
        private float _alpha = 1f;
        private float _alphaVelocity;
        private float _placedTimer;
        private bool _previewIsValid;
        /// <summary>
        /// True from an accepted TryBeginInventoryDrag until FinishInventoryDrag calls
        /// EndInventoryDrag.
        /// </summary>
        private bool _inventoryDragRegistered;
        private CardState _state;

        public OpticalPlacementDefinition Definition => _definition;
        private bool ReducedMotion => _placementController != null && _placementController.ReducedMotion;

        public void Bind(OpticalPlacementDefinition definition, PreparationPlacementController placementController)
        {
            // Unsubscribe from the old controller before swapping it. Subscribing only while
            // active matches OnEnable and OnDisable, so the handler is never attached twice or
            // left on a controller that has been replaced.
            if (isActiveAndEnabled && _placementController != null)
            {
                _placementController.InteractionStateChanged -= HandleInteractionStateChanged;
            }

            _definition = definition;
            _placementController = placementController;

            if (isActiveAndEnabled && _placementController != null)
            {
                _placementController.InteractionStateChanged += HandleInteractionStateChanged;
            }

            ApplyDefinition();
        }

        private void Awake()
        {
            _slotRect = (RectTransform)transform;
            // The visual's original parent and sibling index are read once here. Later reparenting
            // uses them to restore the visual.
            _homeParent = _visualRoot != null ? _visualRoot.parent : null;
            _homeSiblingIndex = _visualRoot != null ? _visualRoot.GetSiblingIndex() : 0;
            ApplyDefinition();
        }

        private void OnEnable()
        {
            if (_placementController != null)
            {
                _placementController.InteractionStateChanged += HandleInteractionStateChanged;
            }

            _state = CardState.Idle;
            // In play mode the card starts at scale 0.9 and alpha 0, and Update springs it to the
            // idle targets, which gives a fade-in. In edit mode or with reduced motion it appears
            // at full size at once.
            _scale = Application.isPlaying && !ReducedMotion ? 0.9f : 1f;
            _alpha = Application.isPlaying && !ReducedMotion ? 0f : 1f;
            _rotation = 0f;
            ApplyVisualState();
        }

        private void OnDisable()
        {
            if (_placementController != null)
            {
                _placementController.InteractionStateChanged -= HandleInteractionStateChanged;
                // A card disabled in the middle of a drag withdraws its preview.
                if (_state == CardState.Dragging)
                {
                    _placementController.CancelPlacementPreview();
                }
            }

            // The drag registration is released before the visual is pulled back from the drag
            // layer.
            FinishInventoryDrag();
            RestoreVisualHome();
        }

        private void Update()
        {
            if (_visualRoot == null)
            {
                return;
            }

            // Unscaled time keeps the card animating while the time scale is zero.
            var deltaTime = Time.unscaledDeltaTime;
            if (ReducedMotion)
            {
                UpdateReducedMotion();
                return;
            }

            switch (_state)
            {
                case CardState.Dragging:
                    _visualRoot.anchoredPosition = DampedSpring.Step(
                        _visualRoot.anchoredPosition,
                        ref _dragVelocity,
                        _dragTarget,
                        _followFrequency,
                        _followDamping,
                        deltaTime);
                    break;
                case CardState.Returning:
                    // The slot position is converted again each frame, so the return target
                    // follows the slot if it moves.
                    UpdateReturnTarget();
                    _visualRoot.anchoredPosition = DampedSpring.Step(
                        _visualRoot.anchoredPosition,
                        ref _dragVelocity,
                        _dragTarget,
                        13f,
                        0.82f,
                        deltaTime);
                    // The visual settles when it is within 0.75 units of the target and its speed
                    // is below √8 ≈ 2.83. It then snaps home into the stretched slot layout.
                    if (Vector2.Distance(_visualRoot.anchoredPosition, _dragTarget) < 0.75f
                        && _dragVelocity.sqrMagnitude < 8f)
                    {
                        RestoreVisualHome();
                        _state = CardState.Idle;
                    }
                    break;
                case CardState.Placed:
                    _placedTimer += deltaTime;
                    // A placed card shrinks and fades for 0.18 seconds before its visual is
                    // restored.
                    if (_placedTimer >= 0.18f)
                    {
                        var consumeCard = _placementController != null
                            && _placementController.ConsumeCardOnSuccessfulPlacement;
                        RestoreVisualHome();
                        if (consumeCard)
                        {
                            // The early return skips the scale, rotation and alpha springs on an
                            // object that has just been deactivated.
                            gameObject.SetActive(false);
                            return;
                        }
                        else
                        {
                            _state = CardState.Idle;
                        }
                    }
                    break;
            }

            var targetScale = GetTargetScale();
            // The rotation target is always 0, so the rotation spring only settles any leftover
            // rotation.
            var targetRotation = GetTargetRotation();
            var targetAlpha = GetTargetAlpha();
            _scale = DampedSpring.Step(_scale, ref _scaleVelocity, targetScale, 10f, 0.82f, deltaTime);
            _rotation = DampedSpring.Step(_rotation, ref _rotationVelocity, targetRotation, 9f, 0.78f, deltaTime);
            _alpha = DampedSpring.Step(_alpha, ref _alphaVelocity, targetAlpha, 10f, 0.9f, deltaTime);
            ApplyVisualState();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover starts only from Idle, so it never overrides a drag, return or placement.
            if (CanInteract() && _state == CardState.Idle)
            {
                _state = CardState.Hovered;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_state == CardState.Hovered)
            {
                _state = CardState.Idle;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!CanInteract() || _visualRoot == null)
            {
                return;
            }

            // CanInteract has already made sure _placementController is not null.
            _dragLayer = _placementController.DragLayer;
            if (_dragLayer == null)
            {
                return;
            }

            // If the controller refuses the drag, the card stays idle and there is no registration
            // to undo.
            if (!_placementController.TryBeginInventoryDrag())
            {
                return;
            }

            _inventoryDragRegistered = true;
            MoveVisualToDragLayer(eventData.position, eventData.pressEventCamera);
            _state = CardState.Dragging;
            _dragVelocity = Vector2.zero;
            // The preview counts as invalid until the first OnDrag asks the controller.
            _previewIsValid = false;
            SetDragTarget(eventData.position, eventData.pressEventCamera);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_state != CardState.Dragging)
            {
                return;
            }

            SetDragTarget(eventData.position, eventData.pressEventCamera);
            // A valid preview sets the alpha target to 0, so the card fades out while it sits over
            // a valid spot.
            _previewIsValid = _placementController.UpdatePlacementPreview(_definition, eventData.position);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_state != CardState.Dragging)
            {
                // A drag that never started still goes through FinishInventoryDrag, which does
                // nothing unless a drag was registered.
                FinishInventoryDrag();
                return;
            }

            try
            {
                // The finally block releases the drag registration on both paths, even if the
                // commit throws.
                if (_placementController.TryCommitPlacement(_definition, eventData.position, out _))
                {
                    // The visual stays on the drag layer, springs toward _dragScale·0.76 (0.5472
                    // with the default 0.72) and fades out, and Update restores it after the
                    // placed timer runs out.
                    _state = CardState.Placed;
                    _placedTimer = 0f;
                    _previewIsValid = true;
                    return;
                }

                _placementController.CancelPlacementPreview();
                _state = CardState.Returning;
                _previewIsValid = false;
                UpdateReturnTarget();
            }
            finally
            {
                FinishInventoryDrag();
            }
        }

        /// <summary>
        /// Every input handler checks this first, so a card with no definition, no controller, or
        /// interaction turned off ignores hover and drag.
        /// </summary>
        private bool CanInteract() =>
            isActiveAndEnabled
            && _definition != null
            && _placementController != null
            && _placementController.InteractionEnabled;

        private void ApplyDefinition()
        {
            if (_definition == null)
            {
                return;
            }

            if (_nameLabel != null)
            {
                _nameLabel.text = _definition.DisplayName.ToUpperInvariant();
            }

            if (_categoryLabel != null)
            {
                _categoryLabel.text = _definition.Category.ToUpperInvariant();
            }

            if (_accentImage != null)
            {
                _accentImage.color = _definition.AccentColor;
            }

            if (_iconGraphic != null)
            {
                _iconGraphic.Configure(_definition.Kind, _definition.AccentColor);
            }
        }

        private void MoveVisualToDragLayer(Vector2 screenPosition, Camera eventCamera)
        {
            // The size and screen centre are measured before reparenting, because the anchors
            // change afterwards. Converting through screen space starts the visual exactly where
            // it was drawn, and then the spring pulls it toward the pointer.
            var size = _visualRoot.rect.size;
            var screenCenter = RectTransformUtility.WorldToScreenPoint(
                eventCamera,
                _visualRoot.TransformPoint(_visualRoot.rect.center));

            _visualRoot.SetParent(_dragLayer, false);
            _visualRoot.anchorMin = new Vector2(0.5f, 0.5f);
            _visualRoot.anchorMax = new Vector2(0.5f, 0.5f);
            _visualRoot.pivot = new Vector2(0.5f, 0.5f);
            // With both anchors at the centre, sizeDelta equals the rect size, so the visual keeps
            // its pixel size under the new parent.
            _visualRoot.sizeDelta = size;
            // Moving the visual to the last sibling draws it above the other children of the drag
            // layer.
            _visualRoot.SetAsLastSibling();

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _dragLayer,
                screenCenter,
                eventCamera,
                out var localCenter);
            _visualRoot.anchoredPosition = localCenter;
            SetDragTarget(screenPosition, eventCamera);
        }

        private void SetDragTarget(Vector2 screenPosition, Camera eventCamera)
        {
            if (_dragLayer == null)
            {
                return;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _dragLayer,
                screenPosition,
                eventCamera,
                out var localPoint);
            _dragTarget = localPoint + _dragVisualOffset;
        }

        private void UpdateReturnTarget()
        {
            if (_dragLayer == null || _slotRect == null)
            {
                return;
            }

            // Screen-space-overlay canvases need a null camera for RectTransformUtility, and other
            // render modes use the canvas's world camera.
            var layerCanvas = _dragLayer.GetComponentInParent<Canvas>();
            var cardCamera = layerCanvas != null && layerCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? layerCanvas.worldCamera
                : null;
            var slotScreenPoint = RectTransformUtility.WorldToScreenPoint(
                cardCamera,
                _slotRect.TransformPoint(_slotRect.rect.center));
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _dragLayer,
                slotScreenPoint,
                cardCamera,
                out _dragTarget);
        }

        private void RestoreVisualHome()
        {
            if (_visualRoot == null || _homeParent == null)
            {
                return;
            }

            if (_visualRoot.parent != _homeParent)
            {
                _visualRoot.SetParent(_homeParent, false);
                // The index is clamped to the current child count. For example, an index of 3 with
                // only 2 children becomes 1.
                if (_homeParent.gameObject.activeInHierarchy)
                {
                    _visualRoot.SetSiblingIndex(Mathf.Min(_homeSiblingIndex, _homeParent.childCount - 1));
                }
            }

            // Stretch anchors with zero size and offset make the visual fill its home parent
            // exactly. The animated values are also reset, so nothing carries over into the next
            // drag.
            _visualRoot.anchorMin = Vector2.zero;
            _visualRoot.anchorMax = Vector2.one;
            _visualRoot.pivot = new Vector2(0.5f, 0.5f);
            _visualRoot.anchoredPosition = Vector2.zero;
            _visualRoot.sizeDelta = Vector2.zero;
            _dragVelocity = Vector2.zero;
            _scale = 1f;
            _rotation = 0f;
            _alpha = 1f;
            _previewIsValid = false;
            ApplyVisualState();
        }

        private void HandleInteractionStateChanged(bool enabled)
        {
            // When interaction is turned off during a drag or a return, the registration is
            // released and the card is sent back to its slot.
            if (!enabled && (_state == CardState.Dragging || _state == CardState.Returning))
            {
                FinishInventoryDrag();
                _state = CardState.Returning;
                _previewIsValid = false;
                UpdateReturnTarget();
            }
        }

        private void FinishInventoryDrag()
        {
            if (!_inventoryDragRegistered)
            {
                return;
            }

            _placementController?.EndInventoryDrag();
            _inventoryDragRegistered = false;
        }

        private void UpdateReducedMotion()
        {
            if (_state == CardState.Dragging)
            {
                _visualRoot.anchoredPosition = _dragTarget;
            }
            else if (_state == CardState.Returning || _state == CardState.Placed)
            {
                var consumeCard = _state == CardState.Placed && _placementController.ConsumeCardOnSuccessfulPlacement;
                RestoreVisualHome();
                _state = CardState.Idle;
                if (consumeCard)
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            // The hover scale here is 1.03, compared with 1.04 in the spring-driven path.
            var targetScale = _state switch
            {
                CardState.Hovered => 1.03f,
                CardState.Dragging => _dragScale,
                _ => 1f
            };
            _scale = targetScale;
            _rotation = 0f;
            _alpha = _state == CardState.Dragging && _previewIsValid ? 0f : 1f;
            ApplyVisualState();
        }

        /// <summary>
        /// Placed scales to 0.76 of the drag scale. Hovered scales up slightly, and every other
        /// state goes back to 1.
        /// </summary>
        private float GetTargetScale() =>
            _state switch
            {
                CardState.Hovered => 1.04f,
                CardState.Dragging => _dragScale,
                CardState.Placed => _dragScale * 0.76f,
                _ => 1f
            };

        private float GetTargetRotation() => 0f;

        /// <summary>
        /// Alpha goes to 0 while the card is placed or hovering over a valid preview, and to 1
        /// otherwise.
        /// </summary>
        private float GetTargetAlpha() =>
            _state == CardState.Placed
            || (_state == CardState.Dragging && _previewIsValid)
                ? 0f
                : 1f;

        private void ApplyVisualState()
        {
            if (_visualRoot != null)
            {
                _visualRoot.localScale = Vector3.one * _scale;
                _visualRoot.localRotation = Quaternion.Euler(0f, 0f, _rotation);
            }

            if (_visualCanvasGroup != null)
            {
                // Alpha comes from a spring step, so it is clamped into the 0–1 range that
                // CanvasGroup alpha uses. Raycasts are turned off so the moving visual never
                // catches pointer events itself.
                _visualCanvasGroup.alpha = Mathf.Clamp01(_alpha);
                _visualCanvasGroup.blocksRaycasts = false;
                _visualCanvasGroup.interactable = false;
            }
        }

        /// <summary>
        /// Idle goes to Hovered on pointer enter and to Dragging on an accepted drag. A drag ends
        /// in Placed or Returning, and both of those settle back to Idle.
        /// </summary>
        private enum CardState
        {
            Idle,
            Hovered,
            Dragging,
            Returning,
            Placed
        }
    }
}
