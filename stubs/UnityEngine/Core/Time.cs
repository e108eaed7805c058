// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>The frame loop's clock; PlayerLoop advances it each frame.</summary>
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        /// <summary>Scaled seconds since the start, at the beginning of this frame.</summary>
        public static float time { get; internal set; }
        /// <summary>Double-precision time.</summary>
        public static double timeAsDouble => time;
        /// <summary>Unscaled seconds since the start, at the beginning of this frame.</summary>
        public static float unscaledTime { get; internal set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        /// <summary>Scaled seconds of the last frame.</summary>
        public static float deltaTime { get; internal set; }
        /// <summary>Unscaled seconds of the last frame.</summary>
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        /// <summary>Frames run so far.</summary>
        public static int frameCount { get; internal set; }
        /// <summary>Real seconds since the start.</summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
        /// <summary>Scale of game time against real time.</summary>
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaledTime;
        public static float maximumDeltaTime { get; set; } = 0.33333334f;
        public static float timeSinceLevelLoad => time;
        public static bool inFixedTimeStep => false;
    }
}
