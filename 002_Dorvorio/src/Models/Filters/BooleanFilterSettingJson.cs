/*
 * JSON form of a boolean filter setting, splitting its BooleanToggle into separate True and False
 * flags that ToNiceObject joins again.
 */
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.Filters
{
    public class BooleanFilterSettingJson : ISerializable<BooleanFilterSetting>
    {
        public bool IsActive;
        public bool True;
        public bool False;

        public BooleanFilterSettingJson(BooleanFilterSetting source)
        {
            // A null source yields an active filter with both flags false.
            if (source == null)
            {
                IsActive = true;
                return;
            }

            IsActive = source.IsActive;
            True = source.Value.True;
            False = source.Value.False;
        }

        public BooleanFilterSetting ToNiceObject()
        {
            return new BooleanFilterSetting(IsActive, new BooleanToggle(True, False));
        }
    }
}
