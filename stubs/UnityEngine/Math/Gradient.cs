// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity engine): colour and alpha keys over [0, 1].
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        // Unity's new gradient: opaque white.
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys => (GradientColorKey[])_colorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])_alphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colorKeys = (GradientColorKey[])colorKeys.Clone();
            _alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        // Linear between keys, colour and alpha separately.
        public Color Evaluate(float time)
        {
            Color color = Color.white;
            if (_colorKeys.Length > 0)
            {
                int i = Segment(_colorKeys.Length, k => _colorKeys[k].time, time, out float t);
                color = Color.Lerp(_colorKeys[i].color, _colorKeys[Math.Min(i + 1, _colorKeys.Length - 1)].color, t);
            }

            color.a = 1f;
            if (_alphaKeys.Length > 0)
            {
                int i = Segment(_alphaKeys.Length, k => _alphaKeys[k].time, time, out float t);
                color.a = Mathf.Lerp(_alphaKeys[i].alpha, _alphaKeys[Math.Min(i + 1, _alphaKeys.Length - 1)].alpha, t);
            }

            return color;
        }

        private static int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0))
            {
                return 0;
            }

            for (int i = 0; i < count - 1; i++)
            {
                if (time <= timeOf(i + 1))
                {
                    t = Mathf.InverseLerp(timeOf(i), timeOf(i + 1), time);
                    return i;
                }
            }

            return count - 1;
        }
    }
}
