using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.MapObjects
{
    /// <summary>
    /// A polygon the user drew (a custom polygon). It takes its layer's data type and can be
    /// saved to the cloud through the import.
    /// </summary>
    public class GenericPolygonMapObject : AbstractPolygonMapObject
    {
        private readonly DataType _dataType;

        public override DataType DataType => _dataType;

        public GenericPolygonMapObject(Feature f, SubLayer layer) : base(f, layer)
        {
            _dataType = layer.DataType;
        }

        /// <summary>Opens the import with this polygon, to save it into a data source.</summary>
        public void SaveToCloudImport()
        {
            UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ImportModal>().ShapeImport
                .OpenAndInitGeometryImport(new MapObject[] { this });
        }
    }
}
