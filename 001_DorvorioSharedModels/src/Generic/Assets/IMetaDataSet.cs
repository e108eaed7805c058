using System;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Generic.AuditInfo;

namespace Dorvorio.Shared.Models.Generic.Assets
{
    /// <summary>
    /// A named set of data (profile set, ownership set) from one provider, with its audit.
    /// </summary>
    public interface IMetaDataSet : IAuditable
    {
        string Name { get; }
        string Description { get; }
        string Source { get; }
        DataProvider DataProvider { get; }
        Guid ContentId { get; }

        void UpdateName(string name);
    }
}
