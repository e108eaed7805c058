/*
 * Named, described set of ownership data tied to one data provider and carrying audit information.
 * Source is taken from the provider's name at construction. Name and description change only
 * through UpdateName and UpdateDescription, and each call marks the audit info as modified.
 */
namespace Dorvorio.Shared.Models.Generic.Assets.Ownership;


using System;
using AuditInfo;
using DataSource;

public class OwnershipSet : IMetaDataSet, IAuditable
{
    /// <summary>
    /// New set.
    /// </summary>
    public OwnershipSet(string name, Guid contentId, DataProvider dataProvider)
    {
       Name = name;
       Description = String.Empty;
       ContentId = contentId;
       DataProvider = dataProvider;
       // Dereferences dataProvider, so a null provider throws here. Source keeps the name string
       // as it is now and does not follow later renames of the provider.
       Source = dataProvider.Name;
        
       // A new set starts with the shared AuditInfo.Empty value.
       this.AuditInfo = Generic.AuditInfo.AuditInfo.Empty;
    }

    /// <summary>
    /// Constructor from database.
    /// </summary>
    public OwnershipSet(string name, string description, Guid contentId, DataProvider datProvider, AuditInfo auditInfo)
    {
        Name = name;
        Description = description;
        ContentId = contentId;
        DataProvider = datProvider;
        // Needs a non-null provider as well, for the same Name read.
        Source = datProvider.Name;

        this.AuditInfo = auditInfo;
    }

    public string Name { get; private set; }
    public string Description { get; private set; }
    public string Source { get; }
    public DataProvider DataProvider { get;  }
    
    public Guid ContentId { get;  }
    public AuditInfo AuditInfo { get; private set; }

    public void UpdateName(string name)
    {
        Name = name;
        // The null-conditional call skips marking when a null AuditInfo came in through the
        // database constructor.
        this.AuditInfo?.MarkModified();
    }
    
    public void UpdateDescription(string description)
    {
        Description = description;
        this.AuditInfo?.MarkModified();
    }
}
