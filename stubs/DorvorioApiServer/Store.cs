// Stand-in for the Dorvorio cloud API (the server the program's API client talks to), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorvorioApiServer
{
    /// <summary>A tenant, read from users.json.</summary>
    public sealed class TenantRecord
    {
        public int Id { get; set; }
        public string TenancyName { get; set; }
        public string TenancyCode { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public JsonArray AuthProviders { get; set; }
    }

    /// <summary>A user account (one per tenant), read from users.json.</summary>
    public sealed class UserRecord
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string PhoneNumber { get; set; }
        public string Timezone { get; set; }
        public string ProfilePictureId { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>The users.json file: tenants and their users.</summary>
    public sealed class UserDirectory
    {
        public List<TenantRecord> Tenants { get; set; } = new List<TenantRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
    }

    /// <summary>
    /// The server's store in its data folder: users.json (tenants and users), and under store/
    /// the content records, uploaded files, document-store items, preference files and
    /// permissions. Everything is read from and written to disk.
    /// </summary>
    public sealed class Store
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true };

        private readonly object _lock = new object();
        private readonly byte[] _signingKey = RandomNumberGenerator.GetBytes(32);

        public Store(string dataFolder)
        {
            DataFolder = dataFolder;
            Root = Path.Combine(dataFolder, "store");
            System.IO.Directory.CreateDirectory(Root);
            var usersFile = Path.Combine(dataFolder, "users.json");
            Users = File.Exists(usersFile)
                ? JsonSerializer.Deserialize<UserDirectory>(File.ReadAllText(usersFile), Json)
                : new UserDirectory();

            // Content records written into store/ by hand get their creator's admin grant, as new content does.
            var granted = LoadPermissions().Select(p => (string)p["contentId"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var folder = Path.Combine(Root, "content");
            foreach (var content in System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, "*.json") : Array.Empty<string>())
            {
                if (JsonNode.Parse(File.ReadAllText(content)) is JsonObject c && !granted.Contains((string)c["id"]) && c["creatorUserId"] != null)
                {
                    AddPermission(OwnerGrant((string)c["id"], (int)c["creatorUserId"], (int)c["tenantId"]));
                }
            }
        }

        private static JsonObject OwnerGrant(string contentId, int userId, int tenantId) => new JsonObject
        {
            ["contentId"] = contentId, ["type"] = 0, ["ownerId"] = userId, ["tenantId"] = tenantId, ["canWrite"] = true, ["isAdmin"] = true
        };

        public string DataFolder { get; }
        public string Root { get; }
        public UserDirectory Users { get; }

        // ---- names ----

        /// <summary>A file name safe to use in a path (no folders, not empty).</summary>
        public static string SafeName(string name)
        {
            var file = Path.GetFileName(name ?? string.Empty);
            if (string.IsNullOrWhiteSpace(file) || file == "." || file == "..")
            {
                throw new ArgumentException("A file name is required.");
            }

            return file;
        }

        private string ContentPath(Guid id) => Path.Combine(Root, "content", id + ".json");
        public string FilesFolder(Guid id) => Path.Combine(Root, "files", id.ToString());
        private string CosmosFolder(Guid id) => Path.Combine(Root, "cosmos", id.ToString());
        private string PermissionsPath => Path.Combine(Root, "permissions.json");
        public string PreferencesFolder(int userId) => Path.Combine(Root, "prefs", userId.ToString());

        // ---- content ----

        public JsonObject GetContent(Guid id)
        {
            var path = ContentPath(id);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
        }

        public IEnumerable<JsonObject> AllContent(int tenantId)
        {
            var folder = Path.Combine(Root, "content");
            if (!System.IO.Directory.Exists(folder))
            {
                yield break;
            }

            foreach (var file in System.IO.Directory.GetFiles(folder, "*.json"))
            {
                if (JsonNode.Parse(File.ReadAllText(file)) is JsonObject content && (int)content["tenantId"] == tenantId)
                {
                    yield return content;
                }
            }
        }

        /// <summary>Creates the content record if it does not exist; returns it.</summary>
        public JsonObject EnsureContent(Guid id, string contentType, UserRecord creator)
        {
            lock (_lock)
            {
                var content = GetContent(id);
                if (content != null)
                {
                    return content;
                }

                content = new JsonObject
                {
                    ["id"] = id.ToString(),
                    ["contentType"] = contentType,
                    ["tenantId"] = creator.TenantId,
                    ["creatorUserId"] = creator.Id,
                    ["creationTime"] = DateTime.UtcNow,
                    ["files"] = new JsonArray()
                };
                SaveContent(id, content);
                // The creator administers what they create.
                AddPermission(OwnerGrant(id.ToString(), creator.Id, creator.TenantId));
                return content;
            }
        }

        private void SaveContent(Guid id, JsonObject content)
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(ContentPath(id)));
            WriteWhole(ContentPath(id), Encoding.UTF8.GetBytes(content.ToJsonString(Json)));
        }

        /// <summary>Writes a file whole: into a file beside it, then moved over it, so that no read (most are outside the lock) sees half of it.</summary>
        internal static void WriteWhole(string path, byte[] data)
        {
            File.WriteAllBytes(path + ".tmp", data);
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>Deletes a content with its files, items and permissions; false if there was none.</summary>
        public bool DeleteContent(Guid id)
        {
            lock (_lock)
            {
                var existed = File.Exists(ContentPath(id));
                File.Delete(ContentPath(id));
                if (System.IO.Directory.Exists(FilesFolder(id)))
                {
                    System.IO.Directory.Delete(FilesFolder(id), true);
                }

                if (System.IO.Directory.Exists(CosmosFolder(id)))
                {
                    System.IO.Directory.Delete(CosmosFolder(id), true);
                }

                var permissions = LoadPermissions();
                permissions.RemoveAll(p => (string)p["contentId"] == id.ToString());
                SavePermissions(permissions);
                return existed;
            }
        }

        /// <summary>Keeps an uploaded file and lists it on its content.</summary>
        public void SaveFile(Guid id, string fileName, byte[] data)
        {
            lock (_lock)
            {
                var content = GetContent(id) ?? throw new KeyNotFoundException($"Content {id} does not exist.");
                System.IO.Directory.CreateDirectory(FilesFolder(id));
                WriteWhole(Path.Combine(FilesFolder(id), fileName), data);
                var files = content["files"] as JsonArray ?? new JsonArray();
                if (!files.Any(f => (string)f == fileName))
                {
                    files.Add(fileName);
                }

                content["files"] = files.DeepClone();
                SaveContent(id, content);
            }
        }

        // ---- document store (Cosmos) ----

        /// <summary>
        /// Stores a JSON document under its content and file name; ContentId, ContentType and
        /// FileName are filled in from the content where the document lacks them.
        /// </summary>
        public JsonObject PutItem(Guid id, string fileName, JsonNode document)
        {
            lock (_lock)
            {
                var content = GetContent(id) ?? throw new KeyNotFoundException($"Content {id} does not exist.");
                var item = document as JsonObject ?? new JsonObject { ["Value"] = document?.DeepClone() };
                if (Get(item, "ContentId") == null)
                {
                    item["ContentId"] = id.ToString();
                }

                if (Get(item, "ContentType") == null)
                {
                    item["ContentType"] = (string)content["contentType"];
                }

                item["FileName"] = fileName;
                item["TenantId"] = (int)content["tenantId"];
                System.IO.Directory.CreateDirectory(CosmosFolder(id));
                WriteWhole(Path.Combine(CosmosFolder(id), fileName + ".json"), Encoding.UTF8.GetBytes(item.ToJsonString(Json)));
                return item;
            }
        }

        /// <summary>Deletes the items of a content (all, or the one of a file name); the number deleted.</summary>
        public int DeleteItems(Guid id, string fileName)
        {
            lock (_lock)
            {
                if (!System.IO.Directory.Exists(CosmosFolder(id)))
                {
                    return 0;
                }

                var files = fileName == null
                    ? System.IO.Directory.GetFiles(CosmosFolder(id), "*.json")
                    : new[] { Path.Combine(CosmosFolder(id), fileName + ".json") }.Where(File.Exists).ToArray();
                foreach (var file in files)
                {
                    File.Delete(file);
                }

                return files.Length;
            }
        }

        /// <summary>All items of a tenant (read under the store's lock, so no item is read while it is written).</summary>
        public List<JsonObject> Items(int tenantId)
        {
            var result = new List<JsonObject>();
            var folder = Path.Combine(Root, "cosmos");
            lock (_lock)
            {
                foreach (var file in System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories) : Array.Empty<string>())
                {
                    if (JsonNode.Parse(File.ReadAllText(file)) is JsonObject item && (int?)Get(item, "TenantId") == tenantId)
                    {
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>A property of a document by name (case-insensitive), or by a dotted path.</summary>
        public static JsonNode Get(JsonObject item, string name)
        {
            if (item == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (var pair in item)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }

            var dot = name.IndexOf('.');
            return dot > 0 ? Get(Get(item, name.Substring(0, dot)) as JsonObject, name.Substring(dot + 1)) : null;
        }

        public static string GetString(JsonObject item, string name)
        {
            var node = Get(item, name);
            return node is JsonValue ? node.ToString() : null;
        }

        // ---- permissions ----

        public List<JsonObject> LoadPermissions()
        {
            return File.Exists(PermissionsPath)
                ? JsonNode.Parse(File.ReadAllText(PermissionsPath)).AsArray().Select(n => n.AsObject()).ToList()
                : new List<JsonObject>();
        }

        private void SavePermissions(List<JsonObject> permissions)
        {
            var array = new JsonArray(permissions.Select(p => p.DeepClone()).ToArray());
            WriteWhole(PermissionsPath, Encoding.UTF8.GetBytes(array.ToJsonString(Json)));
        }

        /// <summary>Adds a grant, replacing one for the same content, kind and owner.</summary>
        public JsonObject AddPermission(JsonObject permission)
        {
            lock (_lock)
            {
                var permissions = LoadPermissions();
                permissions.RemoveAll(p => (string)p["contentId"] == (string)permission["contentId"]
                                           && (int)p["type"] == (int)permission["type"]
                                           && (long)p["ownerId"] == (long)permission["ownerId"]);
                permission["id"] = Guid.NewGuid().ToString();
                permissions.Add(permission);
                SavePermissions(permissions);
                return permission;
            }
        }

        /// <summary>Removes the grants that match; the number removed.</summary>
        public int RemovePermissions(Predicate<JsonObject> match)
        {
            lock (_lock)
            {
                var permissions = LoadPermissions();
                var removed = permissions.RemoveAll(match);
                SavePermissions(permissions);
                return removed;
            }
        }

        // ---- signed download links ----

        /// <summary>The signature of a download link for a file until a time.</summary>
        public string Sign(Guid id, string fileName, long expires)
        {
            using var hmac = new HMACSHA256(_signingKey);
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{id}/{fileName}/{expires}")));
        }

        /// <summary>Whether a download link's signature is right and it has not expired.</summary>
        public bool CheckSignature(Guid id, string fileName, long expires, string signature)
        {
            if (expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds() || string.IsNullOrEmpty(signature))
            {
                return false;
            }

            var expected = Encoding.ASCII.GetBytes(Sign(id, fileName, expires));
            return CryptographicOperations.FixedTimeEquals(expected, Encoding.ASCII.GetBytes(signature.ToUpperInvariant()));
        }
    }
}
