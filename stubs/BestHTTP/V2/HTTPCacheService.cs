// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BestHTTP.Caching
{
    /// <summary>
    /// Limits for a cache maintenance run: entries older than <see cref="DeleteOlder"/> go, then
    /// the oldest until the cache fits in <see cref="MaxCacheSize"/> bytes.
    /// </summary>
    public sealed class HTTPCacheMaintananceParams
    {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
            DeleteOlder = deleteOlder;
            MaxCacheSize = maxCacheSize;
        }

        /// <summary>Age after which an entry is deleted.</summary>
        public TimeSpan DeleteOlder { get; }

        /// <summary>Largest size of the cache in bytes.</summary>
        public ulong MaxCacheSize { get; }
    }

    /// <summary>
    /// The on-disk HTTP cache folder and its maintenance.
    /// </summary>
    public static class HTTPCacheService
    {
        /// <summary>The folder holding cached entries (under the player's cache folder).</summary>
        public static string CacheFolder => Path.Combine(UnityEngine.Application.temporaryCachePath, "HTTPCache");

        /// <summary>Starts a maintenance run of the cache folder in the background.</summary>
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
        {
            if (maintananceParam == null)
            {
                throw new ArgumentNullException(nameof(maintananceParam));
            }

            var folder = CacheFolder;
            Task.Run(() => Maintain(folder, maintananceParam));
        }

        private static void Maintain(string folder, HTTPCacheMaintananceParams p)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            var files = new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories)
                .OrderBy(f => f.LastWriteTimeUtc).ToList();
            var cutoff = DateTime.UtcNow - p.DeleteOlder;
            foreach (var old in files.Where(f => f.LastWriteTimeUtc < cutoff).ToList())
            {
                old.Delete();
                files.Remove(old);
            }

            var size = (ulong)files.Sum(f => f.Length);
            foreach (var file in files)
            {
                if (size <= p.MaxCacheSize)
                {
                    break;
                }

                size -= (ulong)file.Length;
                file.Delete();
            }
        }
    }
}
