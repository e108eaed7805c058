/*
 * Feeds two wellbore records into one FilterAttributeExtraction and checks the merged attributes:
 * strings gather into lists in record order, numbers widen into a min/max range, and a nested
 * dictionary becomes its own attribute group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Xunit;

namespace Dorvorio.Tests.SharedModels
{
    public class FilterAttributeExtractionTests
    {
        [Fact]
        public void MixedTypeGroupsOfLaterRecordsMergeIntoTheFirstRecordsGroup()
        {
            var extraction = new FilterAttributeExtraction(DataType.Wellbore, "NpdWellbore");
            extraction.Extract(new Dictionary<string, object> { ["Name"] = "W-1", ["Props"] = new Dictionary<string, object> { ["Depth"] = 100L, ["Kind"] = "oil" } });
            // This record's Props adds a Name key the first lacked; it must join the existing
            // Props group, kept apart from the top-level Name.
            extraction.Extract(new Dictionary<string, object> { ["Name"] = "W-2", ["Props"] = new Dictionary<string, object> { ["Depth"] = 250L, ["Kind"] = "gas", ["Name"] = "P-2" } });

            var attributes = extraction.Filters.Attributes;
            Assert.Equal(new[] { "W-1", "W-2" }, (List<string>)attributes.Single(a => a.Name == "Name").Value);
            var props = (List<FilterAttribute>)attributes.Single(a => a.Name == "Props").Value;
            var depth = props.Single(a => a.Name == "Depth").Range;
            // Depth values 100 and 250 give the range's bounds; Convert.ToInt64 compares them
            // whatever numeric type the range holds.
            Assert.Equal((100L, 250L), (Convert.ToInt64(depth.Min), Convert.ToInt64(depth.Max)));
            Assert.Equal(new[] { "oil", "gas" }, (List<string>)props.Single(a => a.Name == "Kind").Value);
            Assert.Equal(new[] { "P-2" }, (List<string>)props.Single(a => a.Name == "Name").Value);
        }
    }
}
