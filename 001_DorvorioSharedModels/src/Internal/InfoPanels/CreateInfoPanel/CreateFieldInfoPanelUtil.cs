/*
 * Builds the info panel for a field record from raw JSON. GetInfoPanel tags the panel as
 * DataType.Field whatever the JSON says, and returns one tab: a General list whose labels and
 * source keys are fixed in code. Each value is read case-insensitively and shown as N/A when
 * absent. A half-pie graph of licensee shares is built from the Licensees property by a separate
 * helper.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json.Linq;
using static Dorvorio.Shared.Models.Internal.InfoPanels.SerializablePieGraphModel;

namespace Dorvorio.Shared.Models.Internal.InfoPanels.CreateInfoPanel
{
    public static class CreateFieldInfoPanelUtil
    {
        public static InfoPanelViewModel GetInfoPanel(Guid contentId, string contentType, JObject rawData)
        {
            var name = "";
            // Name is matched case-sensitively here, unlike the case-insensitive lookups in the
            // General tab, so a key spelled name leaves the panel title empty while the tab still
            // shows it.
            if (rawData.TryGetValue("Name", out var nameObj))
            {
                name = nameObj.ToString();
            }
            var generalInfoViewModel = GetGeneralInfoViewModel(rawData);
            var licenseeViewModel = GetLicenseeViewModel(rawData);
            var infoPanelTabs = new IInfoPanelTab[] { generalInfoViewModel };
            return new InfoPanelViewModel(name, DataType.Field, contentType, contentId, infoPanelTabs);
        }

        /// <summary>
        /// Turns each licensee into one pie slice labelled by CompanyName and sized by
        /// CompanyShare; a missing, null or unreadable Licensees property gives an empty array and
        /// so a pie with no slices, and a single licensee object is treated as a one-element list.
        /// </summary>
        static SerializablePieGraphModel GetLicenseeViewModel(JObject rawData)
        {
            var licensees = InfoPanelUtils.TryGetAsArray<GenericLicenseeDto>(rawData, "Licensees");
            var pies = new List<PieItemDto>();
            foreach (var licensee in licensees)
            {
                var tempColor = new RGB(5, 5, 5);
                var pie = new PieItemDto(licensee.CompanyName, licensee.CompanyShare, tempColor);
                pies.Add(pie);
            }
            return new SerializablePieGraphModel("Licensees", SerializablePieGraphModel.PieType.HalfPie, pies.ToArray());
        }

        static SerializableTextListTabViewModelNew GetGeneralInfoViewModel(JObject rawData)
        {
            var textList = new Dictionary<string, object>();
            // Every key is looked up ignoring case and falls back to N/A, so the list always has
            // the same fourteen labels; a value that is itself JSON, such as an object, is shown
            // as its JSON text.
            textList.Add("Name", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "Name"));
            textList.Add("Operator", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "Operator"));
            textList.Add("Status", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "Status"));
            textList.Add("HC Type", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "HydrocarbonType"));
            textList.Add("Discovery Wellbore", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "DiscoveryWellbore"));
            textList.Add("Discovery Year", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "DiscoveryYear"));
            textList.Add("Completion date", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "CompletionDate"));
            textList.Add("Main Area", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "MainArea"));
            textList.Add("Owner Name", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "OwnerName"));
            textList.Add("Owner Kind", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "OwnerKind"));
            textList.Add("Owner", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "OwnerRef"));
            textList.Add("Main Supply Base", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "MainSupplyBase"));
            textList.Add("Fact Page", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "FactPageUrl"));
            textList.Add("Fact Map", InfoPanelUtils.GetSafeStringValueFromJObject(rawData, "FactMapsUrl"));
            return new SerializableTextListTabViewModelNew("General", textList);
        }
    }
}
