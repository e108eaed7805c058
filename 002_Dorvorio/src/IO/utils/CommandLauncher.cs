/*
 * Starts an external application from Unity code, optionally with a file. On Windows the
 * application runs through the shell with one quoted argument built from the file path and content
 * id. On macOS the open command is used and the content id is not passed. Other systems only get a
 * warning. Launch failures are caught and logged, so callers never see an exception.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;


namespace Dorvorio.IO.utils
{
    public static class CommandLauncher
    {
        public static void LaunchExecutable(string applicationPath, Guid contentId, string filePath = "")
        {
            // With no application path, the call only logs a placeholder message and returns.
            if (string.IsNullOrEmpty(applicationPath))
            {
                OpenFileExplorer();
                return;
            }

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // This combined command is built only for the log lines; the process itself is
                    // started from FileName and Arguments.
                    var fullCommand = BuildPath(applicationPath, filePath, contentId);
                    Debug.Log(fullCommand);
                    Debug.Log("/c start \"\" \"" + fullCommand + "\"");
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = applicationPath,
                        Arguments = BuildArguments(filePath, contentId),
                        UseShellExecute = true
                    });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    if (string.IsNullOrEmpty(filePath))
                    {
                        Process.Start("open", applicationPath);
                    }
                    else
                    {
                        Process.Start("open", $"-a \"{applicationPath}\" \"{filePath}\"");
                    }
                }
                else
                {
                    Debug.LogWarning("Unsupported operating system for this launch method.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(
                    $"Failed to launch '{applicationPath}' with file '{filePath}'. Error: {ex.Message}");
            }
        }

        private static string BuildPath(string applicationPath, string filePath, Guid contentId)
        {
            var fullCommand = "\"" + applicationPath + "\"";
            if (string.IsNullOrEmpty(filePath)) return fullCommand;
            if (contentId != Guid.Empty) filePath = string.Format("{0},{1}", filePath, contentId);

            fullCommand = "\"" + applicationPath + "\" \"" + filePath + "\"";
            return fullCommand;
        }

        private static string BuildArguments(string filePath, Guid contentId)
        {
            if (string.IsNullOrEmpty(filePath)) return string.Empty;
            // A non-empty id is joined to the path with a comma, so file x.csv and an id give the
            // single argument "x.csv,{id}".
            if (contentId != Guid.Empty) filePath = string.Format("{0},{1}", filePath, contentId);

            // Quotes inside the path are removed, so the wrapping quotes keep it one argument even
            // when it contains spaces.
            return "\"" + filePath.Replace("\"", string.Empty) + "\"";
        }

        private static void OpenFileExplorer()
        {
            Debug.Log(
                "Path not provided. Placeholder: This would open a file explorer to select the application.");
        }
    }
}
