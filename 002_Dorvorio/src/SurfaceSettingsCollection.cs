/*
 * Keeps a list of per-surface popup settings with no duplicates, and routes each member's update
 * callback into one collection-wide OnSettingsChanged. Removing a member unhooks that callback.
 * Members are looked up by surface content id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Surfaces;
using Newtonsoft.Json;

namespace Dorvorio
{
    public class SurfaceSettingsCollection
    {
        public readonly List<SurfacePopupUserSettings> SurfacePopupUserSettings;

        /// <summary>
        /// JsonIgnore keeps the delegate out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public Action OnSettingsChanged { get; set; }
        
        /// <summary>
        /// A null list gives null &gt; 0, which is false, so both null and empty report no
        /// settings.
        /// </summary>
        public bool HasSettings => SurfacePopupUserSettings?.Count > 0;

        public SurfaceSettingsCollection()
        {
            SurfacePopupUserSettings = new List<SurfacePopupUserSettings>();
        }
        
        public void AddSurfacePopupUserSetting(SurfacePopupUserSettings surfacePopupUserSettings)
        {
            if (SurfacePopupUserSettings.Contains(surfacePopupUserSettings))
            {
                return;
            }

            SurfacePopupUserSettings.Add(surfacePopupUserSettings);
            // Assigning the callback replaces any earlier handler, so a settings object notifies
            // only the last collection it joined.
            surfacePopupUserSettings.OnSettingsUpdated = () =>
            {
                OnSettingsChanged?.Invoke();
            };
        }

        public void RemoveSurfacePopupUserSetting(SurfacePopupUserSettings surfacePopupUserSettings)
        {
            if (!SurfacePopupUserSettings.Contains(surfacePopupUserSettings))
            {
                return;
            }
            
            SurfacePopupUserSettings.Remove(surfacePopupUserSettings);
            surfacePopupUserSettings.OnSettingsUpdated = null;
        }
        
        public SurfacePopupUserSettings GetSurfacePopupUserSetting(Guid surfaceContentId)
        {
            // Find returns the first match, or null if no id matches.
            return SurfacePopupUserSettings.Find(s => s.SurfaceContentId == surfaceContentId);
        }
    }

    public struct SurfaceSettingsPresentation
    {
        public List<SurfacePopupUserSettingData> Settings;

        public bool HasSettings => Settings != null && Settings.Any();
    }
}
