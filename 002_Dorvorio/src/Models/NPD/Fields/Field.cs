using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// A field from the public registry with the outlines added to it after loading.
    /// </summary>
    public class Field : IField
    {
        private readonly List<IFieldArea> _outlines = new List<IFieldArea>();

        public string FieldName { get; }
        public string Operator { get; }
        public string CurrentActivityStatus { get; }
        public string DiscoveryWellbore { get; }
        public DateTime CompletionDate { get; }
        public string MainArea { get; }
        public string OwnerKind { get; }
        public string OwnerName { get; }
        public string MainSupplyBase { get; }
        public int FieldNpdId { get; }
        public string FactPageUrl { get; }
        public string FactMapsUrl { get; }
        public DateTime DateMainLevelUpdated { get; }
        public DateTime DateAllUpdated { get; }
        public DateTime DateSyncNpd { get; }

        /// <summary>
        /// A blank field, given for names that are not loaded.
        /// </summary>
        public Field()
        {
            FieldName = string.Empty;
        }

        /// <summary>
        /// A field with the registry columns in the order the CSV reader passes them.
        /// </summary>
        public Field(string fieldName, string operatorName, string currentActivityStatus, string discoveryWellbore,
            DateTime completionDate, string mainArea, string ownerKind, string ownerName, string mainSupplyBase,
            int fieldNpdId, string factPageUrl, string factMapsUrl, DateTime dateMainLevelUpdated,
            DateTime dateAllUpdated, DateTime dateSyncNpd)
        {
            FieldName = fieldName;
            Operator = operatorName;
            CurrentActivityStatus = currentActivityStatus;
            DiscoveryWellbore = discoveryWellbore;
            CompletionDate = completionDate;
            MainArea = mainArea;
            OwnerKind = ownerKind;
            OwnerName = ownerName;
            MainSupplyBase = mainSupplyBase;
            FieldNpdId = fieldNpdId;
            FactPageUrl = factPageUrl;
            FactMapsUrl = factMapsUrl;
            DateMainLevelUpdated = dateMainLevelUpdated;
            DateAllUpdated = dateAllUpdated;
            DateSyncNpd = dateSyncNpd;
        }

        public void AddFieldOutline(IFieldArea fieldArea)
        {
            _outlines.Add(fieldArea);
        }

        public IList<IFieldArea> GetFieldOutlines()
        {
            return _outlines;
        }

        /// <summary>
        /// The first outline whose wellbore or field name is discoveryName, or null.
        /// </summary>
        public IFieldArea GetFieldOutline(string discoveryName)
        {
            return _outlines.FirstOrDefault(o => o.WellboreName == discoveryName)
                   ?? _outlines.FirstOrDefault(o => o.FieldName == discoveryName);
        }

        public int GetFieldOutlineCount => _outlines.Count;
    }
}
