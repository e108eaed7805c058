/*
 * Holds saved layer states, either as a MainLayerSettings array or in an older form as a sublayer
 * dictionary keyed by Guid. ShortSummary uses whichever form applies to count the enabled
 * sublayers, and LayerStatesDto converts the array form to and from its JSON counterparts.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.Pres.Layers
{
    public class LayerStates
    {
        public Dictionary<System.Guid, ISubLayerSettings> OldSettings;
        public MainLayerSettings[] LayerSettings;
        /// <summary>
        /// The older dictionary is used only when the array form is absent, so the array wins when
        /// both are set.
        /// </summary>
        public bool HasOldSettings => LayerSettings == null && OldSettings != null;
        public bool HasSettings => LayerSettings.HasContent() || HasOldSettings;

        public string ShortSummary()
        {

            var enabledCount = GetSubLayerActiveCount();
            // Example: 1 gives "1 layer is on", 3 gives "3 layers are on", and 0 gives "No layers
            // are on".
            var verb = enabledCount > 1 ? "layers are" : "layer is";
            return enabledCount != 0 ? $"{enabledCount} {verb} on" : $"No layers are on";

            int GetSubLayerActiveCount()
            {
                if (HasOldSettings)
                {
                    return OldSettings.Values.Count(s => s.IsEnabled);
                }
                else
                {
                    // A sublayer counts only if it and its main layer are both enabled; a null or
                    // empty array gives 0.
                    return LayerSettings.HasContent() ? LayerSettings.Where(mainLayerSettings => mainLayerSettings.IsEnabled).Sum(mainLayerSettings => mainLayerSettings.SubLayerSettings.Count(s => s.IsEnabled)) : 0;
                }
            }
        }
    }

    public class LayerStatesDto
    {
        public MainLayerSettingsJson[] LayerSettings;

        public LayerStatesDto(LayerStates state)
        {
            // A null state leaves LayerSettings null, and ToObject then returns states with no
            // settings.
            if (state == null) return;
            LayerSettings = state.LayerSettings?.Select(s => new MainLayerSettingsJson(s)).ToArray();
        }

        public LayerStates ToObject()
        {
            // Only the array form round-trips; OldSettings stays null. The "as" cast yields a null
            // entry for any converted object that is not a MainLayerSettings.
            return new LayerStates
            {
                LayerSettings = LayerSettings?.Select(s => s.ToNiceObject() as MainLayerSettings).ToArray(),
            };
        }
    }
}
