/*
 * JSON form of an advanced filter setting, holding its active state, a boolean value and a
 * non-default flag.
 */
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.Filters
{
    public class AdvanceFilterSettingJson : ISerializable<AdvanceFilterSetting>
    {
        public bool IsActive;

        public bool IsNonDefault;

        public bool Value;

        public AdvanceFilterSettingJson(AdvanceFilterSetting source)
        {
            // A null source yields an active filter with Value false; the constructor never copies
            // IsNonDefault.
            if (source == null)
            {
                IsActive = true;
                return;
            }
            IsActive = source.IsActive;
            Value = source.Value;
        }

        public AdvanceFilterSetting ToNiceObject()
        {
            return new AdvanceFilterSetting(IsActive, Value, IsNonDefault);
        }
    }
}
