// Stand-in for Sentry.Unity (Sentry's Unity SDK), written from this project's calls.
using System;

namespace Sentry.Unity
{
    /// <summary>Options of the Unity SDK: the Sentry options.</summary>
    public class SentryUnityOptions : SentryOptions
    {
    }

    /// <summary>
    /// Starts Sentry for the game. No DSN is ever set, so the SDK stays disabled and nothing
    /// leaves the machine.
    /// </summary>
    public static class SentryUnity
    {
        /// <summary>Lets the caller fill the options, then starts the Sentry SDK with them.</summary>
        public static void Init(Action<SentryUnityOptions> configure)
        {
            var options = new SentryUnityOptions();
            configure?.Invoke(options);
            options.Dsn = SentryConstants.DisableSdkDsnValue;
            SentrySdk.Init(options);
        }
    }
}
