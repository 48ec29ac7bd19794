// Stand-ins for UnityEngine.Canvas, RenderMode, CanvasGroup and CanvasRenderer (Unity UI): plain settings that the UI code and the raycaster read.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    // A root Screen Space - Overlay canvas drives its RectTransform to the screen (see RectTransform).
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // Unity's walk up the hierarchy: every enabled group counts (none ignores its parents here).
        internal static bool Allow(Transform from, bool raycast)
        {
            for (var t = from; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled)
                {
                    continue;
                }

                if (!(raycast ? group.blocksRaycasts : group.interactable))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
