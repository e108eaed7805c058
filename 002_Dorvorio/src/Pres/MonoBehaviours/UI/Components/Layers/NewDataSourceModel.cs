/*
 * Holds the user's input for a new data source and keeps two validity flags up to date. Any change
 * to Name, Description or the SubLayers list runs Validate, which recomputes both flags. The
 * drawer listens to these flags to enable its create button. Dispose removes every listener from
 * all five watchables.
 */
using System;
using System.Linq;
using Dorvorio.Core.Watchables;
using Dorvorio.Core.Utils.Collections;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class NewDataSourceModel : IDisposable
    {
        public readonly Guid Id = Guid.NewGuid();
        public readonly Watchable<string> Name = new Watchable<string>();
        public readonly Watchable<string> Description = new Watchable<string>();
        public readonly WatchableList<NewSubLayerModel> SubLayers = new WatchableList<NewSubLayerModel>(null, null);
        public readonly BoolWatchable IsValidByNameAndDescription = new BoolWatchable();
        public readonly BoolWatchable IsValidForUpload = new BoolWatchable();

        public NewDataSourceModel()
        {
            // Subscribing through IWatchable lets the string watchables and the list share one
            // handler.
            foreach (var watchable in new IWatchable[] {Name, Description, SubLayers})
            {
                watchable.OnValueChanged += Validate;
            }
        }

        private void Validate()
        {
            bool Valid()
            {
                var name = !string.IsNullOrEmpty(Name.Value);
                // Only an empty string fails this check, so a null description counts as valid,
                // unlike the name check above.
                var description = Description.Value != string.Empty;
                return name && description;
            }

            // With no sub-layers the source can never be uploadable. For example, a name and
            // description with zero layers gives IsValidByNameAndDescription true but
            // IsValidForUpload false.
            var layers = SubLayers.Count > 0 && SubLayers.All(l => l.IsValid);
            IsValidByNameAndDescription.Value = Valid();
            IsValidForUpload.Value = IsValidByNameAndDescription.Value && layers;
        }

        public void Dispose()
        {
            Name.RemoveAllListeners();
            Description.RemoveAllListeners();
            SubLayers.RemoveAllListeners();
            IsValidByNameAndDescription.RemoveAllListeners();
            IsValidForUpload.RemoveAllListeners();
        }
    }
}
