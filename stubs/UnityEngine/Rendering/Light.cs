// Stand-in for UnityEngine.Light and Gizmos (Unity engine): plain; the light keeps its settings, gizmos draw nothing outside the editor.
namespace UnityEngine
{
    public enum LightType
    {
        Point = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing; Unity draws gizmos in editor views.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
