/*
 * Read-only description of an NPD field: operator, status, discovery wellbore, area, owner, supply
 * base, NPD id, fact page and map URLs, and update and sync dates. Outlines are added one at a
 * time and read back as a list or looked up singly.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Fields
{
    public interface IField 
    {
        string FieldName { get; }
        string Operator { get; }
        string CurrentActivityStatus { get; }
        string DiscoveryWellbore { get; }
        DateTime CompletionDate { get;  }
        string MainArea { get; }
        string OwnerKind { get; }
        string OwnerName { get; }
        string MainSupplyBase { get; }
        int FieldNpdId { get;}

        string FactPageUrl { get; }
        string FactMapsUrl { get; }
        DateTime DateMainLevelUpdated { get; }
        DateTime DateAllUpdated { get; }
        DateTime DateSyncNpd { get; }

        void AddFieldOutline(IFieldArea fieldArea);
        IList<IFieldArea> GetFieldOutlines();
        /// <summary>
        /// The lookup key is a discovery name, not the field name.
        /// </summary>
        IFieldArea GetFieldOutline(string discoveryName);
        /// <summary>
        /// Despite its name this is a property, not a method.
        /// </summary>
        int GetFieldOutlineCount { get; }

    }

}
