// Stand-in for UnityEngine.RectTransform and RectTransformUtility (Unity UI): anchors, pivot, sizeDelta, anchoredPosition and rect as Unity computes them; screen/local point conversion.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _anchoredPosition;

        // What the last Sync saw: a fresh rect sits at localPosition 0 without a parent.
        private Vector2 _syncedLocal;
        private Transform _syncedParent;
        private Vector2 _syncedReference;
        private Rect _syncedRect;

        public Vector2 anchorMin
        {
            set { Sync(); _anchorMin = value; Sync(true, true); }
        }

        public Vector2 anchorMax
        {
            set { Sync(); _anchorMax = value; Sync(true, true); }
        }

        public Vector2 pivot
        {
            set { Sync(); _pivot = value; Sync(true, true); }
        }

        public Vector2 sizeDelta
        {
            set { Sync(); _sizeDelta = value; Sync(true, true); }
        }

        // The pivot's position relative to the anchor reference point (the anchors' rectangle at the pivot's fraction).
        public Vector2 anchoredPosition
        {
            get { Sync(); return _anchoredPosition; }
            set { Sync(); _anchoredPosition = value; Sync(true, true); }
        }

        // Local to the pivot: size = parent size * (anchorMax - anchorMin) + sizeDelta.
        public Rect rect
        {
            get { Sync(); return LocalRect(); }
        }

        // Unity keeps anchoredPosition when anchors, pivot, parent or the parent's rect change, and derives it
        // from localPosition when the object is moved through the Transform API; this detects which happened.
        internal void Sync(bool withParent = true, bool force = false)
        {
            if (withParent && parent is RectTransform up)
            {
                up.Sync();
            }

            force |= DriveAsOverlayCanvas();
            var reference = AnchorReference();
            var local = localPosition;
            if (!force && (local.x != _syncedLocal.x || local.y != _syncedLocal.y))
            {
                _anchoredPosition = new Vector2(local.x - reference.x, local.y - reference.y);
            }
            else if (force || parent != _syncedParent || reference != _syncedReference)
            {
                local = new Vector3(_anchoredPosition.x + reference.x, _anchoredPosition.y + reference.y, local.z);
                localPosition = local;
            }

            _syncedLocal = new Vector2(local.x, local.y);
            _syncedParent = parent;
            _syncedReference = reference;
            var localRect = LocalRect();
            if (force || !localRect.Equals(_syncedRect))
            {
                _syncedRect = localRect;
                for (var i = 0; i < childCount; i++)
                {
                    if (GetChild(i) is RectTransform child)
                    {
                        child.Sync(false);
                    }
                }
            }
        }

        // A root Screen Space - Overlay canvas covers the screen: its world units are screen pixels.
        private bool DriveAsOverlayCanvas()
        {
            if (parent != null)
            {
                return false;
            }

            var canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                return false;
            }

            var size = new Vector2(Screen.width, Screen.height);
            if (_sizeDelta == size && _anchoredPosition == size * 0.5f && _anchorMin == Vector2.zero
                && _anchorMax == Vector2.zero && _pivot == new Vector2(0.5f, 0.5f))
            {
                return false;
            }

            _anchorMin = _anchorMax = Vector2.zero;
            _pivot = new Vector2(0.5f, 0.5f);
            _sizeDelta = size;
            _anchoredPosition = size * 0.5f;
            return true;
        }

        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform up))
            {
                return Vector2.zero;
            }

            var p = up.LocalRect();
            return new Vector2(
                p.x + p.width * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                p.y + p.height * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
        }

        private Rect LocalRect()
        {
            var parentSize = parent is RectTransform up ? up.LocalRect().size : Vector2.zero;
            var width = parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
            var height = parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
            return new Rect(-_pivot.x * width, -_pivot.y * height, width, height);
        }
    }

    public static class RectTransformUtility
    {
        // A null camera means a Screen Space - Overlay canvas: world coordinates are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToLocalPointInRectangle(
            RectTransform rect,
            Vector2 screenPoint,
            Camera cam,
            out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            rect.Sync();
            var ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
                : cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
            if (!plane.Raycast(ray, out var distance))
            {
                return false;
            }

            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }

        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var localPoint)
            && rect.rect.Contains(localPoint);
    }
}
