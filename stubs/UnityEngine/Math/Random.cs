// Stand-in for UnityEngine.Random (Unity engine): the static random source, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unlike Unity's Random, there is no InitState or state, so the sequence cannot be seeded
        /// or saved.
        /// </summary>
        private static readonly System.Random Source = new System.Random();

        // In [0, 1], both ends included as in Unity.
        public static float value => (float)(Source.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
