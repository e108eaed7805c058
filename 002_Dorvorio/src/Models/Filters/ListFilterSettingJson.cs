/*
 * JSON form of a list filter setting, holding its active state, the selected string value and a
 * non-default flag.
 */
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.Filters
{
    public class ListFilterSettingJson : ISerializable<ListFilterSetting>
    {
        public bool IsActive;

        public bool IsNonDefault;

        public string Value;

        public ListFilterSettingJson(ListFilterSetting source)
        {
            // A null source yields an active filter with a null Value; the constructor leaves
            // IsNonDefault false.
            if (source == null)
            {
                IsActive = true;
                return;
            }
            IsActive = source.IsActive;
            Value = source.Value;
        }

        public ListFilterSetting ToNiceObject()
        {
            return new ListFilterSetting(IsActive, Value, IsNonDefault);
        }
    }
}
