// Stand-in for the Unity engine: only the members the plug-in and the stand-in game call.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public static float Pow(float f, float p)
        {
            return (float)System.Math.Pow(f, p);
        }

        public static float Floor(float f)
        {
            return (float)System.Math.Floor(f);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>Uniform in 0..1.</summary>
        public static float value
        {
            // NextDouble excludes 1, so this stub never returns 1, unlike Unity, whose value
            // includes both ends.
            get { return (float)random.NextDouble(); }
        }
    }
}
