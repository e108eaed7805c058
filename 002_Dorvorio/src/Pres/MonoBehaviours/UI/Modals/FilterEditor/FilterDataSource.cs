/*
 * Collects distinct source names for one DataType: AddSource ignores a name already present, so
 * Source keeps insertion order without duplicates.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class FilterDataSource
    {
        public FilterDataSource(DataType dataType)
        { 
            DataType = dataType;
            Source = new List<string>();
        }
        public DataType DataType { get; set; } 
        public List<string> Source { get; }

        public void AddSource(string source)
        {
            if(Source.Contains(source)) return;
            Source.Add(source);
        }
    }
}
