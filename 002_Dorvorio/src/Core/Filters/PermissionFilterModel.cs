using Dorvorio.Core.PermissionHandling;
using Dorvorio.Pres.Content;

namespace Dorvorio.Core.Filters
{
    /// <summary>
    /// A filter that is content of its own (a user's custom filter), with the user's permissions
    /// on it. It adds itself to the data type's filters when made.
    /// </summary>
    public abstract class PermissionFilterModel<TOptionsModel, TValue> : FilterModel<TOptionsModel, TValue>, IPermissionObject
    {
        public PermissionLoader PermissionLoader { get; }

        protected PermissionFilterModel(TOptionsModel options, TValue defaultValue, IFilterBase filter,
            CloudFilterHandler<TValue> filterHandler, DataTypeContent content)
            : base(options, defaultValue, filter, filterHandler)
        {
            PermissionLoader = new PermissionLoader(filter.ContentId, filter.Name);
            Init(content);
        }
    }
}
