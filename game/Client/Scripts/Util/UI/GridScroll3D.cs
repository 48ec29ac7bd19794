/*
 * Scrolls this object vertically by easing its localPosition.y toward targetYPosition, a target
 * that mouse wheel, touch and EventSystem drag input move. Each frame, Update checks pointer-over,
 * reads the wheel, reads touch, eases toward the target, adds inertia to the target, and finally
 * clamps the target to minY..maxY. The limits come either from the inspector or from the
 * children's combined renderer bounds, measured one frame after Start. The drag handlers and touch
 * handling share isDragging, lastDragPosition and inertiaVelocity, so the velocity of the last
 * drag step carries on as inertia after release.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.Scripts.Util.UI
{
    /// <summary>
    /// 3D Grid Scroll component for Unity 3D space with smooth scrolling
    /// Place this component on your content grid (with GridLayout3D component)
    /// </summary>
    [RequireComponent(typeof(GridLayout3D))]
    public class GridScroll3D : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("Scroll Settings")]
        [SerializeField] private float scrollSpeed = 1f;
        /// <summary>
        /// Smooth time for SmoothDamp, roughly how long the position takes to catch up with the
        /// target; smaller values follow input more tightly.
        /// </summary>
        [SerializeField] private float scrollSmoothness = 0.1f;
        [SerializeField] private bool enableInertia = true;
        /// <summary>
        /// Multiplied into the inertia velocity once per frame; 0.95 keeps about 95% of the
        /// velocity each frame.
        /// </summary>
        [SerializeField] private float inertiaDecelerationRate = 0.95f;
        
        [Header("Bounds")]
        [SerializeField] private float topBound = 5f;
        [SerializeField] private float bottomBound = -5f;
        [SerializeField] private bool autoCalculateBounds = true;
        /// <summary>
        /// Extra range beyond the content edges, added only when the content is taller than the
        /// viewport.
        /// </summary>
        [SerializeField] private float boundsPadding = 1f;
        
        [Header("Viewport")]
        [SerializeField] private Transform viewportMask;
        /// <summary>
        /// The height is compared with the content height to derive the limits. Width and height
        /// also size the colliders this script creates.
        /// </summary>
        [SerializeField] private Vector2 viewportSize = new Vector2(10f, 10f);
        [SerializeField] private bool showViewportGizmo = true;
        
        [Header("Input")]
        [SerializeField] private bool enableMouseWheel = true;
        [SerializeField] private float mouseWheelSpeed = 2f;
        [SerializeField] private bool enableTouchInput = true;
        
        [Header("Interaction Area")]
        [SerializeField] private bool requireMouseOver = true;
        /// <summary>
        /// -1 sets every bit, so by default the pointer raycast tests all layers.
        /// </summary>
        [SerializeField] private LayerMask scrollAreaLayers = -1;
        
        private GridLayout3D gridLayout;
        private Camera mainCamera;
        /// <summary>
        /// Every input changes this target value, never the position directly.
        /// </summary>
        private float targetYPosition;
        /// <summary>
        /// SmoothDamp state that must persist between frames.
        /// </summary>
        private float currentVelocity;
        private bool isDragging = false;
        private Vector3 lastDragPosition;
        private float inertiaVelocity = 0f;
        private bool isMouseOver = false;
        private Collider scrollCollider;
        
        private float contentHeight;
        /// <summary>
        /// Both limits stay 0 until bounds are set, so until then ClampPosition holds the target at
        /// 0.
        /// </summary>
        private float minY;
        private float maxY;
        
        private void Start()
        {
            gridLayout = GetComponent<GridLayout3D>();
            mainCamera = Camera.main;
            // Starting from the current y keeps the content still until input arrives.
            targetYPosition = transform.localPosition.y;
            
            SetupScrollAreaCollider();
            
            if (autoCalculateBounds)
            {
                StartCoroutine(CalculateBoundsDelayed());
            }
            else
            {
                SetManualBounds();
            }
        }
        
        /// <summary>
        /// Finds the collider the pointer raycast should hit: this object's own, then the parent's.
        /// If neither exists and mouse-over is required, it adds a trigger box of viewportSize, 0.5
        /// deep, so the ray has something to hit.
        /// </summary>
        private void SetupScrollAreaCollider()
        {
            scrollCollider = GetComponent<Collider>();
            if (scrollCollider == null && transform.parent != null)
            {
                scrollCollider = transform.parent.GetComponent<Collider>();
            }
            
            if (scrollCollider == null && requireMouseOver)
            {
                BoxCollider boxCol = gameObject.AddComponent<BoxCollider>();
                boxCol.size = new Vector3(viewportSize.x, viewportSize.y, 0.5f);
                boxCol.isTrigger = true;
                scrollCollider = boxCol;
            }
        }
        
        /// <summary>
        /// Order matters: inputs change the target before SmoothDamp reads it, and clamping runs
        /// last, so the next frame eases toward a value inside the limits.
        /// </summary>
        private void Update()
        {
            UpdateMouseOver();
            HandleMouseWheel();
            HandleTouchInput();
            UpdateScrollPosition();
            ApplyInertia();
            ClampPosition();
        }
        
        private void UpdateMouseOver()
        {
            // When the check is off, or no input that uses it is enabled, pointer-over counts as
            // true.
            if (!requireMouseOver || (!enableMouseWheel && !enableTouchInput))
            {
                isMouseOver = true;
                return;
            }
            
            Vector3 mousePos = Input.mousePosition;
            Ray ray = mainCamera.ScreenPointToRay(mousePos);
            RaycastHit hit;
            
            // Only the nearest hit is tested, so a collider in front of the scroll area blocks it.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, scrollAreaLayers))
            {
                Transform hitTransform = hit.transform;
                // IsChildOf is also true for the transform itself. The parent is accepted so that
                // a collider found on the parent by SetupScrollAreaCollider still counts.
                isMouseOver = hitTransform == transform || 
                             hitTransform.IsChildOf(transform) || 
                             (transform.parent != null && hitTransform == transform.parent);
            }
            else
            {
                isMouseOver = false;
            }
        }
        
        private void HandleMouseWheel()
        {
            // Wheel input is ignored mid-drag so the wheel and the drag do not both move the
            // target.
            if (!enableMouseWheel || isDragging) return;
            if (requireMouseOver && !isMouseOver) return;
            
            float scroll = Input.mouseScrollDelta.y;
            // Example with defaults: one wheel step of 1 raises the target by 2 and leaves an
            // inertia velocity of 1.
            if (Mathf.Abs(scroll) > 0.01f)
            {
                targetYPosition += scroll * mouseWheelSpeed * scrollSpeed;
                inertiaVelocity = scroll * mouseWheelSpeed * scrollSpeed * 0.5f;
            }
        }
        
        private void HandleTouchInput()
        {
            // Only the first touch is tracked; other fingers are ignored.
            if (!enableTouchInput || Input.touchCount == 0) return;
            
            Touch touch = Input.GetTouch(0);
            
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    // Only the start of a touch checks pointer-over. Moves and ends are handled
                    // without that check.
                    if (requireMouseOver && !isMouseOver) break;
                    OnBeginDrag(null);
                    break;
                    
                case TouchPhase.Moved:
                    // The screen point is converted 10 units from the camera, so with a
                    // perspective camera the world distance per pixel depends on that depth.
                    Vector3 currentPos = mainCamera.ScreenToWorldPoint(
                        new Vector3(touch.position.x, touch.position.y, 10f));
                    
                    if (isDragging)
                    {
                        float deltaY = currentPos.y - lastDragPosition.y;
                        targetYPosition += deltaY * scrollSpeed;
                        // The last frame's delta becomes the release velocity that ApplyInertia
                        // uses.
                        inertiaVelocity = deltaY * scrollSpeed;
                        lastDragPosition = currentPos;
                    }
                    break;
                    
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    OnEndDrag(null);
                    break;
            }
        }
        
        /// <summary>
        /// The EventSystem calls this with real event data for pointer drags, and HandleTouchInput
        /// calls it with null, in which case the first touch supplies the start point.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            isDragging = true;
            // Clearing inertia stops any coasting, so the content follows the pointer from rest.
            inertiaVelocity = 0f;
            
            if (eventData != null)
            {
                lastDragPosition = mainCamera.ScreenToWorldPoint(
                    new Vector3(eventData.position.x, eventData.position.y, 10f));
            }
            else if (Input.touchCount > 0)
            {
                lastDragPosition = mainCamera.ScreenToWorldPoint(
                    new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 10f));
            }
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            if (!isDragging) return;
            
            Vector3 currentPos = mainCamera.ScreenToWorldPoint(
                new Vector3(eventData.position.x, eventData.position.y, 10f));
            
            // The target moves by the world-space y change since the previous drag step, scaled by
            // scrollSpeed.
            float deltaY = currentPos.y - lastDragPosition.y;
            targetYPosition += deltaY * scrollSpeed;
            inertiaVelocity = deltaY * scrollSpeed;
            
            lastDragPosition = currentPos;
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;
        }
        
        /// <summary>
        /// Only y changes; x and z are written back as read.
        /// </summary>
        private void UpdateScrollPosition()
        {
            Vector3 currentPos = transform.localPosition;
            float newY = Mathf.SmoothDamp(currentPos.y, targetYPosition, ref currentVelocity, scrollSmoothness);
            transform.localPosition = new Vector3(currentPos.x, newY, currentPos.z);
        }
        
        /// <summary>
        /// Inertia advances the target, not the position, so the motion is still eased by
        /// SmoothDamp. The Time.deltaTime * 60 factor makes each step about one velocity unit per
        /// frame at 60 fps. Example: a velocity of 1 decaying by 0.95 per frame adds about 1 / (1 -
        /// 0.95) = 20 units before it falls under 0.01.
        /// </summary>
        private void ApplyInertia()
        {
            if (!enableInertia || isDragging) return;
            
            if (Mathf.Abs(inertiaVelocity) > 0.01f)
            {
                targetYPosition += inertiaVelocity * Time.deltaTime * 60f;
                inertiaVelocity *= inertiaDecelerationRate;
            }
            else
            {
                inertiaVelocity = 0f;
            }
        }
        
        private void ClampPosition()
        {
            // Only the target is clamped, so the eased position approaches a limit instead of
            // jumping to it.
            targetYPosition = Mathf.Clamp(targetYPosition, minY, maxY);
        }
        
        private System.Collections.IEnumerator CalculateBoundsDelayed()
        {
            // Waits one frame so children placed during the first frame's updates are included in
            // the measurement.
            yield return null;
            CalculateBounds();
        }
        
        [ContextMenu("Calculate Bounds")]
        public void CalculateBounds()
        {
            if (!autoCalculateBounds)
            {
                SetManualBounds();
                return;
            }
            
            // This seed box is a placeholder; the first active child replaces it, so the content
            // is measured from the children alone.
            Bounds contentBounds = new Bounds(transform.position, Vector3.zero);
            bool hasBounds = false;
            
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Renderer childRenderer = child.GetComponent<Renderer>();
                    if (childRenderer != null)
                    {
                        if (!hasBounds)
                        {
                            contentBounds = childRenderer.bounds;
                            hasBounds = true;
                        }
                        else
                        {
                            contentBounds.Encapsulate(childRenderer.bounds);
                        }
                    }
                    else
                    {
                        if (!hasBounds)
                        {
                            // A child without a renderer counts as a 1-unit box around its pivot
                            // if it comes first, and otherwise only as its pivot point.
                            contentBounds = new Bounds(child.position, Vector3.one);
                            hasBounds = true;
                        }
                        else
                        {
                            contentBounds.Encapsulate(child.position);
                        }
                    }
                }
            }
            
            // This is a world-space height, so parent scale affects it, while the limits are
            // applied to localPosition.
            contentHeight = contentBounds.size.y;
            
            float viewportHalfHeight = viewportSize.y / 2f;
            float contentHalfHeight = contentHeight / 2f;
            
            // Example: content 20 high, viewport 10 and padding 1 give minY -6 and maxY 6. Content
            // no taller than the viewport pins both limits to 0. The range is always symmetric
            // about local y 0.
            if (contentHeight > viewportSize.y)
            {
                minY = -(contentHalfHeight - viewportHalfHeight) - boundsPadding;
                maxY = contentHalfHeight - viewportHalfHeight + boundsPadding;
            }
            else
            {
                minY = 0f;
                maxY = 0f;
            }
        }
        
        private void SetManualBounds()
        {
            minY = bottomBound;
            maxY = topBound;
        }
        
        /// <summary>
        /// Moves the target to the highest allowed y offset and stops inertia so the target stays
        /// there.
        /// </summary>
        public void ScrollToTop()
        {
            targetYPosition = maxY;
            inertiaVelocity = 0f;
        }
        
        /// <summary>
        /// Moves the target to the lowest allowed y offset and stops inertia.
        /// </summary>
        public void ScrollToBottom()
        {
            targetYPosition = minY;
            inertiaVelocity = 0f;
        }
        
        /// <summary>
        /// 0 maps to minY and 1 to maxY, and values outside 0..1 are clamped first. Example: limits
        /// -6..6 and 0.25 give -3.
        /// </summary>
        public void ScrollToPosition(float normalizedPosition)
        {
            normalizedPosition = Mathf.Clamp01(normalizedPosition);
            targetYPosition = Mathf.Lerp(minY, maxY, normalizedPosition);
            inertiaVelocity = 0f;
        }
        
        /// <summary>
        /// Reports the current eased position, not the target, as 0..1 between minY and maxY, and
        /// returns 0 when the range is empty.
        /// </summary>
        public float GetScrollProgress()
        {
            if (Mathf.Approximately(maxY, minY)) return 0f;
            return Mathf.InverseLerp(minY, maxY, transform.localPosition.y);
        }
        
        [ContextMenu("Create Viewport Mask")]
        public void CreateViewportMask()
        {
            GameObject mask = new GameObject("Viewport Mask");
            mask.transform.SetParent(transform.parent);
            mask.transform.localPosition = Vector3.zero;
            
            BoxCollider maskCollider = mask.AddComponent<BoxCollider>();
            maskCollider.size = new Vector3(viewportSize.x, viewportSize.y, 0.1f);
            maskCollider.isTrigger = true;
            
            viewportMask = mask.transform;
        }
    }
}
