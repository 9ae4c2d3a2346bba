// Stand-in for Unity's UnityEngine.Time (engine core): a fixed step a frame, driven by UnityStandIn.Runtime.
using UnityStandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => Runtime.s_Time;
        public static double timeAsDouble => Runtime.s_Time;
        public static float unscaledTime => Runtime.s_UnscaledTime;
        public static float realtimeSinceStartup => Runtime.s_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => Runtime.s_UnscaledTime;
        public static float timeSinceLevelLoad => Runtime.s_Time - SceneManagement.SceneManager.s_LoadTime;
        public static float deltaTime => Runtime.FrameStep * timeScale;
        public static float unscaledDeltaTime => Runtime.FrameStep;
        /// <summary>
        /// No smoothing here: this equals deltaTime each frame, while Unity averages the frame time
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => Runtime.FrameCount;
        public static int captureFramerate { get; set; }
    }
}
