// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): the raycast-target graphics of its canvas under a screen point, front-most first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Results carry only gameObject and module here; Unity's GraphicRaycaster also fills in depth,
    /// distance, sorting values and screen position for each one.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
            {
                return;
            }

            var camera = eventCamera;
            var graphics = canvas.GetComponentsInChildren<Graphic>();

            // Hierarchy order is draw order: later graphics are in front.
            for (var depth = graphics.Length - 1; depth >= 0; depth--)
            {
                var graphic = graphics[depth];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.canvas != canvas
                    || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, camera)
                    || !CanvasGroup.Allow(graphic.transform, true))
                {
                    continue;
                }

                resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this });
            }
        }
    }
}
