/*
 * Holds the input for one new sub-layer and keeps IsValid up to date. Any change to Name,
 * Description or DataType runs Validate. The result depends only on the name and the data type.
 */
using System;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class NewSubLayerModel
    { 
        private readonly LayersLayout.Settings _settings;
        public readonly Guid Id = Guid.NewGuid();
        public IEditableDataSource DataSource { get; set; }
        public readonly Watchable<string> Name = new Watchable<string>();
        public readonly Watchable<string> Description = new Watchable<string>();
        public readonly SWatchable<DataType> DataType = new SWatchable<DataType>();
        public readonly BoolWatchable IsValid = new BoolWatchable();

        public NewSubLayerModel(LayersLayout.Settings settings, IEditableDataSource dataSource)
        {
            _settings = settings;
            DataSource = dataSource;

            foreach (var w in new IWatchable[] {Name, Description, DataType})
            {
                w.OnValueChanged += Validate;
            }
        }

        private void Validate()
        {
            bool Valid()
            {
                var name = !string.IsNullOrEmpty(Name.Value);
                bool typeRestriction;
                // Under a restriction, only the restricted type is valid. Otherwise any listed
                // type is valid. For example, with a restriction to A, the name "x" and type B
                // gives false.
                if (_settings.RestrictDataTypeSelection)
                    typeRestriction = DataType.Value.Equals(_settings.RestrictedDataType);
                else
                    typeRestriction = _settings.AvailableDataTypes.Contains(DataType.Value);

                return name && typeRestriction;
            }

            IsValid.Value = Valid();
        }
    }
}
