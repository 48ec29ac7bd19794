// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI) with the pointer input module Unity pairs it with: raycasts the UI and, each Update, sends the pointer handlers from Pointer.current.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private const float DragThreshold = 10f;
        private static readonly List<EventSystem> s_enabled = new List<EventSystem>();

        private readonly List<RaycastResult> _hits = new List<RaycastResult>();
        private readonly List<GameObject> _hovered = new List<GameObject>();
        private PointerEventData _pointer;
        private bool _clickable;

        public static EventSystem current => s_enabled.Count > 0 ? s_enabled[0] : null;

        // Every enabled raycaster's hits, each raycaster's front-most first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unlike Unity, which sorts the combined list front to back across all raycasters,
            // this list is left unsorted. So hits[0] in Update is the first enabled raycaster's
            // front-most hit, not the front-most hit overall.
            raycastResults.Clear();
            foreach (var module in BaseRaycaster.s_enabled.ToArray())
            {
                if (module != null && module.isActiveAndEnabled)
                {
                    module.Raycast(eventData, raycastResults);
                }
            }
        }

        protected virtual void OnEnable()
        {
            s_enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_enabled.Remove(this);
            _pointer = null;
            _hovered.Clear();
        }

        // Unity's order: press and release (click, end drag), then hover, then drag.
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }

            var device = Pointer.current;
            var data = _pointer ??= new PointerEventData(this) { position = device.position.ReadValue() };
            var position = device.position.ReadValue();
            data.delta = position - data.position;
            data.position = position;
            RaycastAll(data, _hits);
            data.pointerCurrentRaycast = _hits.Count > 0 ? _hits[0] : default;
            var target = data.pointerCurrentRaycast.gameObject;

            if (device.press.wasPressedThisFrame)
            {
                data.pressPosition = position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                // Only click and drag handlers are looked up and sent here. Unity's pointer input
                // module also sends pointer-down, pointer-up, initialize-potential-drag, drop and
                // selection events, which this stub never sends. Unity also takes pointerPress
                // from the nearest pointer-down handler and falls back to the click handler; this
                // stub uses the nearest click handler.
                data.pointerPress = FindHandler<IPointerClickHandler>(target);
                data.pointerDrag = FindHandler<IDragHandler>(target);
                data.dragging = false;
                _clickable = true;
            }

            if (device.press.wasReleasedThisFrame)
            {
                if (_clickable && data.pointerPress != null && data.pointerPress == FindHandler<IPointerClickHandler>(target))
                {
                    Send<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data));
                }

                if (data.dragging)
                {
                    Send<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
                }

                data.pointerPress = null;
                data.pointerDrag = null;
                data.dragging = false;
                _clickable = false;
            }

            Hover(data, target);
            if (data.pointerDrag == null || !device.press.isPressed || data.delta == Vector2.zero)
            {
                return;
            }

            if (!data.dragging && (position - data.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                Send<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }

            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    data.pointerPress = null;
                    _clickable = false;
                }

                Send<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
            }
        }

        // Exit the objects no longer under the pointer (target and its parents), enter the new ones.
        private void Hover(PointerEventData data, GameObject target)
        {
            var chain = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }

            foreach (var left in _hovered)
            {
                if (!chain.Contains(left))
                {
                    Send<IPointerExitHandler>(left, h => h.OnPointerExit(data));
                }
            }

            foreach (var entered in chain)
            {
                if (!_hovered.Contains(entered))
                {
                    Send<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
                }
            }

            _hovered.Clear();
            _hovered.AddRange(chain);
            data.pointerEnter = target;
        }

        // Unity's ExecuteEvents.GetEventHandler: the first object up from target with an enabled handler.
        private static GameObject FindHandler<T>(GameObject target)
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (var component in t.gameObject._components)
                {
                    if (component is T && Receives(component))
                    {
                        return t.gameObject;
                    }
                }
            }

            return null;
        }

        private static void Send<T>(GameObject target, Action<T> call)
        {
            if (target == null)
            {
                return;
            }

            foreach (var component in target._components.ToArray())
            {
                if (component is T handler && Receives(component))
                {
                    call(handler);
                }
            }
        }

        private static bool Receives(Component component) =>
            component != null && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled);
    }
}
