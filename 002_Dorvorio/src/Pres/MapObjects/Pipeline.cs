/*
 * A pipeline line object built from a GeoJSON feature, which reads HcType from the Content
 * property and Operator from the Operator property. Its facility ends are resolved by name through
 * the Facility content of ContentManager whenever CheckDependencies runs. Each end that is still
 * unresolved is looked up again on every call, and OnPropertiesUpdated is raised after each
 * attempt, which MapObjectLayerRenderer uses to schedule a redraw.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MapObjects
{
    public class Pipeline : AbstractLineMapObject
    {
        public string Operator { get; }
        public string HcType { get; }

        public string FromFacilityName { get; }
        public Facility FromFacility { get; private set; }
        public string ToFacilityName { get; }
        public Facility ToFacility { get; private set; }

        public override bool LoopLine => false;
        public override DataType DataType { get;} = DataType.Pipeline;

        public Pipeline(GeoJSON.Net.Feature.Feature pipeline, SubLayer layer) : base(pipeline, layer)
        {
            // Both keys must be present: indexing a missing key on the properties dictionary
            // throws, and so does ToString on a null value.
            HcType = pipeline.Properties["Content"].ToString();
            Operator = pipeline.Properties["Operator"].ToString();
        }

        private Facility TryGetFacilityFromName(string facilityName)
        {
            // Returns null when no Facility content is loaded, when no item has that name, or when
            // the match is not a Facility.
            if (ContentManager.Instance.TryGetDataTypeContent(DataType.Facility,
                    out DataTypeContent facilitiesContent) &&
                facilitiesContent.FindByName(facilityName) is Facility facility)
            {
                return facility;
            }
            return null;
        }

        protected override void CheckDependencies()
        {
            // OnPropertiesUpdated fires even when the lookup fails, so listeners are notified once
            // for each unresolved end on every call.
            if (FromFacility == null)
            {
                FromFacility = TryGetFacilityFromName(FromFacilityName);
                OnPropertiesUpdated?.Invoke();
            }

            if (ToFacility == null)
            {
                ToFacility = TryGetFacilityFromName(ToFacilityName);
                OnPropertiesUpdated?.Invoke();
            }
        }
    }
}
