// Stand-in for UnityEngine.Mathf (Unity engine): float math helpers with Unity's rounding and clamping rules.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Min(params float[] values) => values.Length == 0 ? 0f : values.Min();
        public static float Max(params float[] values) => values.Length == 0 ? 0f : values.Max();

        // Unity: Sign(0) is 1; Round and RoundToInt round halves to even.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Round(float f) => (float)Math.Round(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        // Hermite ease 3t^2 - 2t^3 between the two values, t clamped to [0, 1].
        public static float SmoothStep(float from, float to, float t)
        {
            float s = Clamp01(t);
            return from + (to - from) * (s * s * (3f - 2f * s));
        }

        // The remainder of t over length, in [0, length]; C#'s % keeps the sign of t, and Abs turns -0 into 0.
        public static float Repeat(float t, float length)
        {
            float rest = t % length;
            return rest < 0f ? rest + length : Math.Abs(rest);
        }

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        // Equal, or apart by no more than a millionth of the larger magnitude.
        public static bool Approximately(float a, float b) =>
            a == b || Math.Abs(a - b) <= 1e-6f * Math.Max(Math.Abs(a), Math.Abs(b));

        // A critically damped spring drawing current to target, stepped exactly over Time.deltaTime (no speed limit).
        // With w = 2 / smoothTime and the offset e = current - target, e(t) = (e + (v + w e) t) exp(-w t)
        // and its velocity is (v - w (v + w e) t) exp(-w t). A step that would pass the target stops on it.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            float step = Time.deltaTime;
            float w = 2f / Max(smoothTime, 1e-4f);
            float offset = current - target;
            float drive = currentVelocity + w * offset;
            float decay = (float)Math.Exp(-w * step);
            float next = target + (offset + drive * step) * decay;
            currentVelocity = (currentVelocity - w * drive * step) * decay;
            if ((target - current) * (target - next) < 0f)
            {
                currentVelocity = 0f;
                return target;
            }

            return next;
        }
    }
}
