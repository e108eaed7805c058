/*
 * Builds a generic info panel from raw JSON: the name and data type come from the top-level Name
 * and DataType properties, and a single General tab lists every remaining primitive property under
 * a spaced label.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace Dorvorio.Shared.Models.Internal.InfoPanels.CreateInfoPanel
{

    public static class CreateDefaultInfoPanelUtil
    {
        public static InfoPanelViewModel GetInfoPanel(Guid contentId, string contentType, JObject rawData)
        {
            var name = "";
            if (rawData.TryGetValue("Name", out var nameObj))
            {
                name = nameObj.ToString();
            }

            var dataType = DataType.NotSet;
            // A missing DataType leaves the panel at DataType.NotSet; a present one is converted
            // with ToObject.
            if (rawData.TryGetValue("DataType", out var dataTypeObj))
            {
                dataType = dataTypeObj.ToObject<DataType>();
            }

            var generalInfoViewModel = GetGeneralInfoViewModel(rawData);

            var infoPanelTabs = new IInfoPanelTab[] { generalInfoViewModel };

            return new InfoPanelViewModel(name, dataType, contentType, contentId, infoPanelTabs);
        }

        static SerializableTextListTabViewModelNew GetGeneralInfoViewModel(JObject rawData)
        {
            var textList = new Dictionary<string, object>();
            // Nested objects and arrays arrive as JSON tokens, not scalars, so IsPrimitiveType
            // drops them; Json.NET's default date parsing turns date strings into DateTime.
            var dictionary = rawData.ToObject<Dictionary<string, object>>();
            foreach (var item in dictionary)
            {
                if (InfoPanelUtils.IsExcludedProp(item.Key))
                    continue;
                if (!InfoPanelUtils.IsPrimitiveType(item.Value))
                    continue;
                // Add throws if two keys split to the same label, for example MainArea next to an
                // existing Main Area.
                textList.Add(SplitCamelCase(item.Key), item.Value);
            }
            return new SerializableTextListTabViewModelNew("General", textList);
        }

        static string SplitCamelCase(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;
            // Inserts a space between a lowercase and an uppercase letter, or before the last
            // capital of an acronym: HydrocarbonType becomes Hydrocarbon Type, and HCType becomes
            // HC Type.
            return Regex.Replace(input, "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }
    }
}
