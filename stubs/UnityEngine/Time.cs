// Stand-in for Unity's engine: Time, in fixed frame steps (not the engine; only what src/ calls).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t;
        static readonly Stopwatch real = Stopwatch.StartNew();
        public static float time => (float)t;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Host.FrameStep * timeScale;
        public static float unscaledDeltaTime => Host.FrameStep;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)real.Elapsed.TotalSeconds;
    }
}
