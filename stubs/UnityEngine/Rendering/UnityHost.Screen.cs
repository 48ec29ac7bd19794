// Host-side calls for the screen and cameras (the part Unity's player plays): screen size, how often a camera rendered.
namespace UnityEngine
{
    public static partial class UnityHost
    {
        public static void SetScreenSize(int width, int height)
        {
            Screen._width = Mathf.Max(1, width);
            Screen._height = Mathf.Max(1, height);
        }

        public static int GetRenderCount(Camera camera) => camera._renderCount;
    }
}
