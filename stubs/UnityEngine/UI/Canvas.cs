// Stand-ins for UnityEngine.Canvas, RenderMode, CanvasGroup and CanvasRenderer (Unity UI): plain settings that the UI code and the raycaster read.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    // A root Screen Space - Overlay canvas drives its RectTransform to the screen (see RectTransform).
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Unity's walk up the hierarchy: every enabled group counts until one that ignores its parents.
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

                if (group.ignoreParentGroups)
                {
                    return true;
                }
            }

            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
