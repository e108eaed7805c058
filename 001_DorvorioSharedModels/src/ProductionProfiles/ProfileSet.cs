/*
 * Names a group of profiles and ties it to a data provider; ProductionProfile.AssignProfileSet
 * links a profile to it by copying its ContentId. Name and Description change only through the
 * Update methods, each of which marks the audit record modified when one is present.
 */
using System;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.DataSource;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public class ProfileSet: IMetaDataSet, IAuditable
{
    public string Name { get; private set; }
    public string Description { get; private set; }
    public string Source { get; }
    public DataProvider DataProvider { get; }
    public Guid ContentId { get; }
    public AuditInfo AuditInfo { get; private set; }

    /// <summary>
    /// Source is copied from the provider's Name once here, so it is a string snapshot, and a null
    /// provider throws at that read; Description starts empty and AuditInfo starts as
    /// AuditInfo.Empty.
    /// </summary>
    public ProfileSet( string name, Guid contentId, DataProvider dataProvider )
    {
        Name = name;
        Description = string.Empty;
        ContentId = contentId;
        DataProvider = dataProvider;
        Source = DataProvider.Name;
        AuditInfo = AuditInfo.Empty;
    }

    public ProfileSet( string name, string description, Guid contentId, DataProvider datProvider, AuditInfo auditInfo )
    {
        Name = name;
        Description = description;
        ContentId = contentId;
        DataProvider = datProvider;
        Source = datProvider.Name;
        AuditInfo = auditInfo;
    }

    public void UpdateName( string name )
    {
        Name = name;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateDescription( string description )
    {
        Description = description;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }
}
