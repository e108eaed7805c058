/*
 * Carries an info panel's name, data type and tabs in a JSON-ready form and rebuilds it from JSON.
 * Json.NET calls the JsonConstructor, which parses the data type name and passes each raw tab
 * object to ParseTab. ParseTab reads the tab's TabType and chooses the concrete tab class to
 * deserialize into. The second constructor takes tabs that are already built.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Dorvorio.Shared.Models.Internal.InfoPanels.CreateInfoPanel.InfoPanelUtils;
namespace Dorvorio.Shared.Models.Internal.InfoPanels
{
    
    public class SerializableInfoPanelViewModel
    {
        [JsonProperty("Name")]
        public string Name;
        /// <summary>
        /// Written as the enum member name rather than its number.
        /// </summary>
        [JsonProperty("DataType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DataType DataType;
        [JsonProperty("Tabs")]
        public IInfoPanelTab[] Tabs; // supports different kinds of json structures, depending on what json vizualization tool needs data to be..
        [JsonConstructor]
        public SerializableInfoPanelViewModel(string name, string dataType, [JsonProperty("Tabs")] JObject[]? tabsViewModel)
        {
            this.Name = name;
            // An unknown or missing name leaves DataType at the enum's zero value instead of
            // throwing.
            Enum.TryParse(dataType, out this.DataType);

            if (tabsViewModel != null)
            {
                Tabs = new IInfoPanelTab[tabsViewModel.Length];
                for (int i = 0; i < tabsViewModel.Length; i++)
                {
                    Tabs[i] = ParseTab(tabsViewModel[i]);
                }
            }
            else
            {
                // A JSON null or absent Tabs gives an empty array, so Tabs is not null after
                // deserialization.
                this.Tabs = Array.Empty<IInfoPanelTab>();
            }
           

        }

        public SerializableInfoPanelViewModel(string name, DataType dataType, IInfoPanelTab[] tabs)
        {
            this.Name = name;
            this.DataType = dataType;
            this.Tabs = tabs;
        }

        IInfoPanelTab ParseTab(JObject tab)
        {
            // Each tab must carry a TabType naming an InfoPanelTabType member, matched
            // case-sensitively; otherwise Enum.Parse throws and the whole panel fails to
            // deserialize.
            var tabType = (InfoPanelTabType)Enum.Parse(typeof(InfoPanelTabType), tab.GetSafeStringValueFromJObject("TabType", "N/A"));
            var tabName = tab.GetSafeStringValueFromJObject("Name", "N/A");

            if (tabType.Equals(InfoPanelTabType.TextList))
            {
                var tabItemData = tab["Content"] as JObject;
                try
                {
                    // Content whose values all read as strings gives the string-dictionary tab;
                    // when any value cannot, such as a nested object, the conversion throws and
                    // the catch rebuilds it as the object-valued New tab.
                    var dictionary = tabItemData.ToObject<Dictionary<string, string>>();
                    return new SerializableTextListTabViewModel(tabName, dictionary);
                }
                catch (Exception)
                {
                    var dictionary = tabItemData.ToObject<Dictionary<string, object>>();
                    return new SerializableTextListTabViewModelNew(tabName, dictionary);
                }
            }
            else if (tabType.Equals(InfoPanelTabType.TextListAndImage))
            {
                var tabItemData = tab["Content"] as JObject;
                // Url must be present; the image variants follow the same string-first,
                // object-fallback rule as the text list.
                var tabUrl = tab["Url"].ToString();
                try
                {
                    var dictionary = tabItemData.ToObject<Dictionary<string, string>>();
                    return new SerializableTextListAndImageTabViewModel(tabName, dictionary, tabUrl);
                }
                catch (Exception)
                {
                    var dictionary = tabItemData.ToObject<Dictionary<string, object>>();
                    return new SerializableTextListAndImageTabViewModelNew(tabName, dictionary, tabUrl);
                }
            }
            else if (tabType.Equals(InfoPanelTabType.PieGraph))
            {
                // Graph, task, description and gallery tabs deserialize the whole tab object,
                // including its TabType and Name, directly into their model types.
                return tab.ToObject<SerializablePieGraphModel>();
            }
            else if (tabType.Equals(InfoPanelTabType.BarGraph))
            {
                return tab.ToObject<SerializableAxisGraphModel>();
            }
            else if (tabType.Equals(InfoPanelTabType.TaskList))
            {
                return tab.ToObject<SerializableTaskListViewModel>();
            }
            else if (tabType.Equals(InfoPanelTabType.Description))
            {
                return tab.ToObject<SerializableDescriptionViewModel>();
            }
            else if (tabType.Equals(InfoPanelTabType.ImageGallery))
            {
                return tab.ToObject<SerializableImageGalleryViewModel>();
            }
            return null!; // non definable tab...
        }
    }
}
