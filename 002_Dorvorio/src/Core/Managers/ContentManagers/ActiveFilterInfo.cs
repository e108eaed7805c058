/*
 * Plain data holder that pairs a filter's name and data type with the number of results it
 * matched.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using EGIS.ShapeFileLib;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class ActiveFilterInfo
    {
        public string Name { get; set; }
        public int ResultCount { get; set; }
        public DataType DataType { get; set; }

        public ActiveFilterInfo()
        {
            
        }
    }
}
