/*
 * Polls the player log file's size, empties the file when it grows too large, and quits the
 * application at a higher limit. Start schedules CheckLogSize every five seconds. Crossing the
 * lower limit launches CleanupRoutine, which empties the file with Unity logging muted and retries
 * each frame until it succeeds. hasRotated records that the first cleanup has started, and
 * isAttemptingCleanup keeps a second routine from starting while one is running.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace Dorvorio
{
    public class LogCleaner : MonoBehaviour
    {
        private string logFilePath;
        /// <summary>
        /// 52428800 / 1048576 = 50 MiB.
        /// </summary>
        private readonly long maxSize = 52428800; // 50 MB;
        /// <summary>
        /// 262144000 / 1048576 = 250 MiB. The messages divide by 1024*1024 to print whole
        /// megabytes.
        /// </summary>
        private readonly long criticalMaxSize = 262144000; // 250 MB;
        private bool hasRotated = false;
        private bool isAttemptingCleanup = false;

        void Start()
        {
            logFilePath = Application.persistentDataPath + "/Player.log";
            // The first check runs immediately. CheckLogSize is looked up by its name string, so
            // renaming the method stops the polling without a compile error.
            InvokeRepeating("CheckLogSize", 0f, 5f); // Check the log file size every 5 seconds
        }

        void CheckLogSize()
        {
            FileInfo fileInfo = new FileInfo(logFilePath);
            if (fileInfo.Exists)
            {
                if (fileInfo.Length > criticalMaxSize)
                {
                    // This goes through Dorvorio.Debug, so in a player it is also sent to Sentry.
                    // Execution continues after Quit, so the size checks below still run in this
                    // call.
                    Debug.LogError($"Critical log file size exceeded {criticalMaxSize / (1024 * 1024)}MB. Restarting application...");
                    Application.Quit();
                }

                if (!hasRotated && fileInfo.Length > maxSize)
                {
                    hasRotated = true;
                    isAttemptingCleanup = true;
                    Debug.LogWarning($"Log file size exceeded {maxSize / (1024 * 1024)}MB. Rotating log and starting cleanup...");
                    StartCoroutine(CleanupRoutine());
                }
                else if(hasRotated && fileInfo.Length > maxSize && !isAttemptingCleanup)
                {
                    // After the first cleanup, a file that is back over the limit is emptied
                    // again, but only when no cleanup routine is still running.
                    Debug.LogWarning($"Log file still exceeds {maxSize / (1024 * 1024)}MB. Attempting continuous cleanup...");
                    isAttemptingCleanup = true;
                    StartCoroutine(CleanupRoutine());
                }
            }
        }

        IEnumerator CleanupRoutine()
        {
            Debug.Log("Starting continuous cleanup...");
            // Muting the Unity logger keeps log calls made during cleanup, including this
            // routine's own, from being written while the file is cleared.
            UnityEngine.Debug.unityLogger.logEnabled = false;
            while (isAttemptingCleanup)
            {
                FileInfo fileInfo = new FileInfo(logFilePath);
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    try
                    {
                        // Truncates the file in place. If this throws, isAttemptingCleanup stays
                        // true and the loop tries again on the next frame.
                        File.WriteAllText(logFilePath, string.Empty);
                        Debug.Log("Log file cleaned successfully.");
                        isAttemptingCleanup = false;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"Error cleaning log file: {e.Message}");
                    }
                }
                else
                {
                    Debug.Log("Log file is already empty.");
                    isAttemptingCleanup = false;
                }
                // Waits one frame per attempt, so a write that keeps failing doesn't block the
                // main thread.
                yield return null;
            }
            // Logging is switched back on once the file is empty, so the completion message starts
            // the fresh log.
            UnityEngine.Debug.unityLogger.logEnabled = true;
            Debug.Log("Cleanup routine completed.");
        }

        void OnDestroy()
        {
            // Stops the polling and any running cleanup when the component is destroyed.
            CancelInvoke("CheckLogSize");
            StopAllCoroutines();
        }
    }
}
