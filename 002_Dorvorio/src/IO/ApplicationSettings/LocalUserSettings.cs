/*
 * Keeps three per-user text values (email, tenant and last used folder) in local JSON files under
 * ManageSettings.UserSettingsPath, creating that folder first if it is absent. Each value has its
 * own JsonValueStorage file and a StoredText under a fixed key, read via Value() and written via
 * ChangeTo. The tenant is stored as text and parsed back into an int.
 */
using System.IO;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Pres.Utils;

namespace Dorvorio.IO.ApplicationSettings
{
    /// <inheritdoc />
    public class LocalUserSettings : ILocalUserSettings
    {
        /// <summary>
        /// Static, so it is shared by all instances and reassigned by each constructor.
        /// </summary>
        private static string _storageBasePath;
        
        private readonly IText _userEmailAddress;
        private readonly IText _userTenant;
        private readonly IText _lastUsedFolder;

        public LocalUserSettings()
        {
            _storageBasePath = ManageSettings.UserSettingsPath;
            if (!Directory.Exists(_storageBasePath))
            {
                Directory.CreateDirectory(_storageBasePath);
            }
            // Plain concatenation works because UserSettingsPath already ends with a slash.
            var emailStorage = new JsonValueStorage(_storageBasePath+"userEmail.json");
            _userEmailAddress = new StoredText(emailStorage, "UserEmail");
            var userTenantStorage = new JsonValueStorage(_storageBasePath+"userTenant.json");
            _userTenant = new StoredText(userTenantStorage, "UserTenant");
            var lastUsedFolder = new JsonValueStorage(_storageBasePath + "lastUsedFolder.json");
            _lastUsedFolder = new StoredText(lastUsedFolder, "LastUsedFolder");
        }

        public string UserEmailAddress 
        { 
            get => _userEmailAddress.Value();
            set => _userEmailAddress.ChangeTo(value); 
        }
        public int UserTenant 
        { 
            get => TryParseTenant();
            // The int is written as its decimal text, so reading it back goes through
            // TryParseTenant.
            set => _userTenant.ChangeTo(value.ToString()); 
        }
        public string LastUsedFolder
        {
            get => _lastUsedFolder.Value();
            set => _lastUsedFolder.ChangeTo(value);
        }
        
        private int TryParseTenant()
        {
            // Returns -1 when the reference is null or the text is empty or not an integer. For
            // example, "12" gives 12 and "abc" gives -1.
            return !int.TryParse(_userTenant?.Value() ?? string.Empty, out var tenant) ? -1 : tenant;
        }
    }
}
