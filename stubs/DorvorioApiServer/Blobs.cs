// Stand-in for Azure Blob storage (the storage account the program's updater reads its change log from), written from this project's calls.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorvorioApiServer
{
    /// <summary>
    /// A storage account's blob service, path-style under "/blob/&lt;account&gt;/" (where a setting points the
    /// program's blob client): GET "&lt;container&gt;/changelog.json" answers the data folder's changelog.json, the
    /// file the updater check reads. Each request must carry a Shared Key header of the right form for the account
    /// (x-ms-date, x-ms-version, "SharedKey &lt;account&gt;:&lt;HMAC-SHA256 in base64&gt;"); the signature itself is not checked.
    /// </summary>
    public static class Blobs
    {
        private static readonly Regex SharedKey = new Regex("^SharedKey ([^:]+):([A-Za-z0-9+/]{43}=)$");

        /// <summary>Maps the blob route, serving from the data folder.</summary>
        public static void Map(WebApplication app, string dataFolder)
        {
            app.MapGet("/blob/{account}/{**blob}", (HttpContext ctx, string account, string blob) =>
            {
                var headers = ctx.Request.Headers;
                var key = SharedKey.Match(headers.Authorization.ToString());
                if (!key.Success || key.Groups[1].Value != account || string.IsNullOrEmpty(headers["x-ms-version"])
                    || !DateTime.TryParseExact(headers["x-ms-date"], "R", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    return Error(403, "AuthenticationFailed", "The request is not signed with a Shared Key of this account.");
                }

                var file = Path.Combine(dataFolder, "changelog.json");
                return Path.GetFileName(blob) == "changelog.json" && File.Exists(file)
                    ? Results.File(file, "application/json")
                    : Error(404, "BlobNotFound", "The specified blob does not exist.");
            });
        }

        private static IResult Error(int status, string code, string message) =>
            Results.Text($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{message}</Message></Error>", "application/xml", statusCode: status);
    }
}
