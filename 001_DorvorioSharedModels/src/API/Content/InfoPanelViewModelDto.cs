/*
 * Wire form of an info panel's view model and the item it refers to. The JSON constructor accepts
 * the panel either as a nested viewModel object or as flat name, dataType and tabsViewModel
 * values, and builds a SerializableInfoPanelViewModel from whichever is used. The model
 * constructor copies only the reference fields and the view model.
 */
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.API.Content
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;


    public class InfoPanelViewModelDto
    {
        [JsonConstructor]
        public InfoPanelViewModelDto(string referenceContentType, string referenceContentId, string referenceDataType, string referenceContentName, string name, string dataType, JObject[] tabsViewModel, Viewmodel viewModel, string contentId, string contentType, int tenantId)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
            // A non-null nested viewModel takes precedence, and the flat name, dataType and
            // tabsViewModel arguments are then ignored even when set.
            if (viewModel != null)
            {
                TabsViewModel = new Internal.InfoPanels.SerializableInfoPanelViewModel(viewModel.Name, viewModel.DataType, viewModel.Tabs);
            }
            else
            {
                // If the JSON has neither shape, the panel is built from null values.
                TabsViewModel = new Internal.InfoPanels.SerializableInfoPanelViewModel(name, dataType, tabsViewModel); 
            }
            ContentId = contentId;
            ContentType = contentType;
            TenantId = tenantId;
        }

        public InfoPanelViewModelDto(Internal.InfoPanels.InfoPanelViewModel model)
        {
            ReferenceContentType = model.ReferenceContentType;
            ReferenceContentId = model.ReferenceContentId.ToString();
            ReferenceDataType = model.ReferenceDataType.ToString();
            ReferenceContentName = model.ReferenceContentName;
            // ContentId, ContentType and TenantId are not set here, so they stay null, null and 0.
            TabsViewModel = model.ViewModel;
        }

        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public Internal.InfoPanels.SerializableInfoPanelViewModel TabsViewModel { get; set; }
        public string ContentId { get; set; }
        public string ContentType { get; set; }
        public int TenantId { get; set; }

        /// <summary>
        /// Nested JSON shape of the panel: its name, its data type as text, and its tabs as raw
        /// JSON objects.
        /// </summary>
        public class Viewmodel
        {
            [JsonConstructor]
            public Viewmodel(string name, string dataType, JObject[] tabs)
            {
                Name = name;
                DataType = dataType;
                Tabs = tabs;
            }
            public string Name { get; set; }
            public string DataType { get; set; }
            public JObject[] Tabs { get; set; }
        }
    }
}
