/*
 * Binds the stored-sequence base to layer settings, converting each IMainLayerSettings to its JSON
 * form by passing it to the MainLayerSettingsJson constructor.
 */
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.IO.Serialization {
    public class StoredLayerInfos : StoredEnumerableReference<IMainLayerSettings, MainLayerSettingsJson> {
        public StoredLayerInfos(IValueStorage values, string key) : base(values, key) {}
        protected override MainLayerSettingsJson ToJson(IMainLayerSettings value) => new MainLayerSettingsJson(value);
    }

}
