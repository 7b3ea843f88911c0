// Stand-in for Unity's engine: Time, in fixed frame steps (not the engine; only what src/ and the stand-ins call).
namespace UnityEngine
{
    public static class Time
    {
        internal static double t;
        public static float time => (float)t;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Host.FrameStep * timeScale;
        public static int frameCount { get; internal set; }
    }
}
