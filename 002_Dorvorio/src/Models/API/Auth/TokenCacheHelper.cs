using System.IO;
using Microsoft.Identity.Client;
using UnityEngine;

namespace Dorvorio.Models.API.Auth
{
    /// <summary>
    /// Keeps the sign-in token cache of the external (Azure AD) login in a file under the
    /// player's persistent data folder, so a later start can sign in silently.
    /// </summary>
    public static class TokenCacheHelper
    {
        private static readonly object FileLock = new object();

        /// <summary>The cache file.</summary>
        public static string CacheFilePath => Path.Combine(Application.persistentDataPath, "msalcache.bin3");

        /// <summary>Reads the cache from the file before each use and writes it back after changes.</summary>
        public static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath) ? File.ReadAllBytes(CacheFilePath) : null);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!args.HasStateChanged)
            {
                return;
            }

            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath));
                File.WriteAllBytes(CacheFilePath, args.TokenCache.SerializeMsalV3());
            }
        }
    }
}
