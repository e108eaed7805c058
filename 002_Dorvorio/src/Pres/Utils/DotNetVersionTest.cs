using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Checks the .NET Framework on Windows: version 4.8 (release 528040) or later is needed.
    /// The release number is read from the registry key NET Framework Setup\NDP\v4\Full.
    /// </summary>
    public static class DotNetVersionTest
    {
        private const int NeededRelease = 528040;
        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public static bool IsNeededVersionInstalled()
        {
            var release = GetInstalledRelease();
            // Off Windows there is no .NET Framework to check, so nothing is missing.
            return release == null || release.Value >= NeededRelease;
        }

        public static void GetAndLogVersionsFromRegistry()
        {
            var release = GetInstalledRelease();
            Debug.Log($"Runtime: {RuntimeInformation.FrameworkDescription}. .NET Framework 4.x release: {(release?.ToString() ?? "not found")}");
        }

        private static int? GetInstalledRelease()
        {
            if (!OperatingSystem.IsWindows())
                return null;
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(NdpKey);
                return key?.GetValue("Release") is int release ? release : 0;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not read the .NET Framework version: " + e.Message);
                return 0;
            }
        }
    }
}
