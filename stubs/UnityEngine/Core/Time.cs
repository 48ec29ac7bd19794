// Stand-in for UnityEngine.Time and UnityEngine.Application (Unity engine): frame time driven by UnityHost.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_unscaledTime;

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float unscaledTime => (float)s_unscaledTime;

        public static int frameCount { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            s_unscaledTime += unscaledDelta;
        }

        internal static void Reset()
        {
            frameCount = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            s_unscaledTime = 0d;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside Play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
    }
}
