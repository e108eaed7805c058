/*
 * Two holders of per-section color map choices. The cloud form keeps map ids and boolean
 * preferences as two lists passed in together; the local form keeps a dictionary from map id to
 * flag. Both store the collections they receive without copying them.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.Colors
{
    public class ColorMappingCloudUserSetting
    {
        public string SectionName { get; set; }
        public List<Guid> ColorMapId { get; set; }
        public List<bool> ColorMapPreference { get; set; }

        public ColorMappingCloudUserSetting(string sectionName, List<Guid> colorMapId, List<bool> colorMapPreference)
        {
            SectionName = sectionName;
            ColorMapId = colorMapId;
            ColorMapPreference = colorMapPreference;
        }

        public int IndexOfColorMap(Guid mapId)
        {
            // Linear search by Guid equality, giving -1 when the id is absent.
            return ColorMapId.IndexOf(mapId);
        }
    }

    public class ColorMappingLocalSettings
    {
        public string SectionName { get; set; }
        public Dictionary<Guid, bool> ColorSectionLocalUserSetting { get; set; }

        public ColorMappingLocalSettings(string sectionName, Dictionary<Guid, bool> localSetting)
        {
            SectionName = sectionName;
            ColorSectionLocalUserSetting = localSetting;
        }

        /// <summary>
        /// Shares the source's dictionary, so edits through either object are visible to both.
        /// </summary>
        public ColorMappingLocalSettings(ColorMappingLocalSettings settings)
        {
            SectionName = settings.SectionName;
            ColorSectionLocalUserSetting = settings.ColorSectionLocalUserSetting;
        }
    }
}
