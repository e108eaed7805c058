/*
 * Loads several kinds of field records, each from its own source, and indexes them in memory keyed
 * by field name. The production records are the exception and are keyed by discovery name. For
 * each source, the reader is picked from its file extension. The report methods turn those records
 * into rows of strings, one dictionary of requested attribute keys per record, and the multi-name
 * overloads concatenate the single-name results in the order the names are given. Fields must be
 * loaded before outlines, because outlines attach only to fields that are already present. The
 * activity-status and licensee loaders also derive a "current" entry per field as they load.
 * Separately, a list of GeoJSON features is kept, and OnFieldAdded is raised with their content
 * IDs whenever features are added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Common;
using Dorvorio.Core.Utils;
using Dorvorio.IO;
using Dorvorio.IO.NPD.Fields;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Pres.Utils;
using Attribute = Dorvorio.Core.Common.Attribute;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    ///     Class that handles I/O for named entities
    /// </summary>
    public class FieldManager : IFieldManager
    {
        /// <summary>
        /// Raised synchronously by AddField and AddFields after the features are appended. A
        /// handler can therefore already find them through GetFieldFeature. The null-conditional
        /// invoke makes leaving it unset harmless.
        /// </summary>
        public Action<Guid[]> OnFieldAdded { get; set; }

        /// <summary>
        /// Each reader below is replaced by every call to its Load method with one chosen for that
        /// source's format. It is used only inside that call, so it holds just the most recently
        /// created reader of its kind.
        /// </summary>
        private IFieldIo _ioFields;
        private IFieldAreaIo _ioArea;
        private IFieldActivityStatusIo _ioActivity;
        private IFieldLicenseeIo _ioLicensee;
        private IFieldReservesIo _ioReserves;
        private IFieldProductionIo _ioProduction;
        /// <summary>
        /// The yearly and expected readers share an interface but come from different factory
        /// methods, so the two data sets can be parsed differently.
        /// </summary>
        private IFieldInvestmentIo _ioInvestmentYearly;
        private IFieldInvestmentIo _ioInvestmentExpected;
        private IFieldTaxBalanceIo _ioTaxBalance;
        private IFieldDescriptionIo _ioFieldDescription;

        /// <summary>
        /// One field per name. When a source repeats a name, the last record loaded replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<string, IField> dictFields;
        /// <summary>
        /// Full activity history per field name, in load order. Repeated loads append to these
        /// lists rather than replacing them.
        /// </summary>
        private readonly Dictionary<string, IList<IFieldActivityStatus>> dictActivities;
        /// <summary>
        /// The activity status per field that compared greatest under CompareTo during loading. It
        /// is recalculated only as new statuses are loaded.
        /// </summary>
        private readonly Dictionary<string, IFieldActivityStatus> dictCurrentActivities;
        /// <summary>
        /// Keyed by the production record's FieldDiscovery value, not by FieldName. Lookups and
        /// reports for this data must therefore use discovery names.
        /// </summary>
        private readonly Dictionary<string, IList<IFieldProduction>> dictFieldProdYearly;
        private readonly Dictionary<string, IList<IFieldInvestment>> dictFieldInvestmentYearly;
        private readonly Dictionary<string, IList<IFieldInvestment>> dictFieldInvestmentExpected;
        /// <summary>
        /// Holds one tax balance per field name, where a later record replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, IFieldTaxBalance> dictFieldTaxBalance;
        private readonly Dictionary<string, IList<IFieldDescription>> dictFieldDescription;
        /// <summary>
        /// Every licensee record per field, including those whose licence period has already ended.
        /// </summary>
        private readonly Dictionary<string, IList<IFieldLicensee>> dictLicensees;
        /// <summary>
        /// Only licensees whose LicenseeTo was later than the local clock at load time. Being a
        /// SortedDictionary, its keys enumerate in order of the default string comparer.
        /// </summary>
        private readonly SortedDictionary<string, IList<IFieldLicensee>> dictCurrentLicensees;
        /// <summary>
        /// Features supplied through AddField and AddFields, in insertion order. They are not
        /// linked to any of the dictionaries above.
        /// </summary>
        private readonly List<Feature> _fieldFeatures;
        /// <summary>
        /// Holds one reserves record per field name, where a later record replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, IFieldReserves> dictReserves;
        /// <summary>
        /// Set by LoadFields and LoadFieldLicensees, and read only by GetField. A licensee load
        /// alone therefore also enables GetField lookups against an empty field dictionary.
        /// </summary>
        private bool isDataLoaded;

        /// <summary>
        /// Maps field attribute keys to display labels. Its keys also form
        /// AvailableFieldProperties, which is the filter GetAttribute applies before reading a
        /// value.
        /// </summary>
        public Dictionary<string, string> PrettierAttributes { get; } = new Dictionary<string, string>()
        {
            {FieldAttributes.FieldName, "Field name"},
            {FieldAttributes.Operator, "Operator"},
            {FieldAttributes.CurrentActivityStatus, "Activity status"},
            {FieldAttributes.DiscoveryWellbore, "Discovery wellbore"},
            {FieldAttributes.CompletionDate, "Completion date"},
            {FieldAttributes.MainArea, "Main area"},
            {FieldAttributes.OwnerKind, "Owner kind"},
            {FieldAttributes.OwnerName, "Owner name"},
            {FieldAttributes.MainSupplyBase, "Main supply base"},
            {FieldAttributes.FieldNpdId, "Npd ID"},
            {FieldAttributes.FactPageUrl, "Facts-page url"},
            {FieldAttributes.FactMapsUrl, "Facts-maps url"},
            {FieldAttributes.DateMainLevelUpdated, "Date main level updated"},
            {FieldAttributes.DateAllUpdated, "Date all updated"},
            {FieldAttributes.DateSyncNpd, "Date npd-synched"},
            {FieldAttributes.DiscoveryName, "Discovery name"},
            {FieldAttributes.FieldHydrocarbonType, "Field HC type"},
            {FieldAttributes.DiscoveryHydrocarbonType, "Discovery HC type"}
        };

        /// <summary>
        /// A get-only auto-property initialised once, so every read returns the same array
        /// instance. The expression-bodied property lists further down instead build a new array on
        /// each read.
        /// </summary>
        public string[] AvailableFieldOutlineProperties { get; } =
            {
                FieldOutlineAttributes.WellboreName,
                FieldOutlineAttributes.FieldHydrocarbonType,
                FieldOutlineAttributes.CurrentActivityStatus
            };

        /// <summary>
        /// Keys accepted by GetFieldProductionYearlyReport. The WaterProduction key maps to the
        /// record's ProducedWater value.
        /// </summary>
        public string[] AvailableFieldProductionYearlyProperties { get; } =
            {
                FieldProductionAttribute.FieldDiscovery,
                FieldProductionAttribute.Year,
                FieldProductionAttribute.OilSaleable,
                FieldProductionAttribute.GasSaleable,
                FieldProductionAttribute.NglSaleable,
                FieldProductionAttribute.CondensateSaleable,
                FieldProductionAttribute.OilEquivalentsSaleable,
                FieldProductionAttribute.WaterProduction
            };

        /// <summary>
        /// Keys accepted by both investment report methods, yearly and expected.
        /// </summary>
        public string[] AvailableFieldInvestmentProperties { get; } =
            {
                FieldInvestmentAttribute.FieldName,
                FieldInvestmentAttribute.Year,
                FieldInvestmentAttribute.Investment
            };

        /// <summary>
        /// Every collection starts empty and isDataLoaded starts false. Until a Load method runs,
        /// lookups return empty results and GetField returns a new Field.
        /// </summary>
        public FieldManager()
        {
            dictFields = new Dictionary<string, IField>();
            dictActivities = new Dictionary<string, IList<IFieldActivityStatus>>();
            dictCurrentActivities = new Dictionary<string, IFieldActivityStatus>();
            dictLicensees = new Dictionary<string, IList<IFieldLicensee>>();
            dictCurrentLicensees = new SortedDictionary<string, IList<IFieldLicensee>>();
            dictReserves = new Dictionary<string, IFieldReserves>();
            dictFieldInvestmentYearly = new Dictionary<string, IList<IFieldInvestment>>();
            dictFieldInvestmentExpected = new Dictionary<string, IList<IFieldInvestment>>();
            dictFieldTaxBalance = new Dictionary<string, IFieldTaxBalance>();
            dictFieldDescription = new Dictionary<string, IList<IFieldDescription>>();
            dictFieldProdYearly = new Dictionary<string, IList<IFieldProduction>>();
            _fieldFeatures = new List<Feature>();
            isDataLoaded = false;
        }

        /// <summary>
        /// Load source
        /// </summary>
        /// <param name="source"></param>
        public void LoadFields(string source)
        {
            // The data format is derived from the source's file extension, and that format picks
            // the reader used for this call.
            _ioFields = DataManagerIoFactory.GetFieldIo(DataFormatUtils.GetDataFormatFromFileExtension(source));
            foreach (IField field in _ioFields.Load(source))
            {
                // The indexer assignment lets a duplicate field name overwrite the earlier entry
                // instead of throwing, as Add would.
                dictFields[field.FieldName] = field;
            }
            // The flag is set only after the whole loop completes. If Load throws, the flag keeps
            // its previous value, although fields indexed before the failure remain.
            isDataLoaded = true;
        }

        /// <summary>
        /// Load source
        /// </summary>
        /// <param name="outlineSource"></param>
        public void LoadFieldOutlines(string outlineSource)
        {
            // Outlines depend on dictFields being filled first. Calling this before LoadFields
            // attaches nothing.
            _ioArea = DataManagerIoFactory.GetFieldOutlineIo(DataFormatUtils.GetDataFormatFromFileExtension(outlineSource));
            foreach (IFieldArea area in _ioArea.Load(outlineSource))
            {
                IField field;
                // Outlines whose field name has no loaded field are silently dropped rather than
                // stored for later.
                if (dictFields.TryGetValue(area.FieldName, out field))
                {
                    field.AddFieldOutline(area);
                }
            }
        }

        /// <summary>
        /// Load source
        /// </summary>
        /// <param name="activitySource"></param>
        public void LoadFieldActivityStatus(string activitySource)
        {
            // Each status goes into the field's history list, and is also compared with the
            // field's current status to keep the greatest.
            _ioActivity = DataManagerIoFactory.GetFieldActivityStatusIo(DataFormatUtils.GetDataFormatFromFileExtension(activitySource));
            foreach (IFieldActivityStatus activityStatus in _ioActivity.Load(activitySource))
            {
                IList<IFieldActivityStatus> activities;
                // The first status for a field creates its list, and later ones append in load
                // order.
                if (dictActivities.TryGetValue(activityStatus.FieldName, out activities))
                {
                    activities.Add(activityStatus);
                }
                else
                {
                    activities = new List<IFieldActivityStatus>();
                    activities.Add(activityStatus);
                    dictActivities[activityStatus.FieldName] = activities;
                }
                IFieldActivityStatus current;
                // If statuses A and then B arrive for one field and B.CompareTo(A) > 0, B replaces
                // A as current. If they compare equal, A stays, so the earliest of equal statuses
                // wins.
                if (dictCurrentActivities.TryGetValue(activityStatus.FieldName, out current))
                {
                    if (activityStatus.CompareTo(current) > 0)
                    {
                        dictCurrentActivities.Remove(activityStatus.FieldName);
                        dictCurrentActivities[activityStatus.FieldName] = activityStatus;
                    }
                }
                else
                {
                    dictCurrentActivities[activityStatus.FieldName] = activityStatus;
                }
            }
        }

        /// <summary>
        /// Load source
        /// </summary>
        /// <param name="licenseeSource"></param>
        public void LoadFieldLicensees(string licenseeSource)
        {
            // Every licensee record is kept in the history, and those still in force at load time
            // are also indexed as current.
            _ioLicensee = DataManagerIoFactory.GetFieldLicenseeIo(DataFormatUtils.GetDataFormatFromFileExtension(licenseeSource));
            foreach (IFieldLicensee licensee in _ioLicensee.Load(licenseeSource))
            {
                IList<IFieldLicensee> licensees;
                if (dictLicensees.TryGetValue(licensee.FieldName, out licensees))
                {
                    licensees.Add(licensee);
                }
                else
                {
                    licensees = new List<IFieldLicensee>();
                    licensees.Add(licensee);
                    dictLicensees[licensee.FieldName] = licensees;
                }
                // DateTime.Now is read per record, in local time. For example, a LicenseeTo of
                // yesterday lands only in dictLicensees, and a LicenseeTo of next year also lands
                // in dictCurrentLicensees. The split is not re-evaluated later, so a long-running
                // session keeps the load-time view.
                if (licensee.LicenseeTo > DateTime.Now)
                {
                    IList<IFieldLicensee> current;
                    if (dictCurrentLicensees.TryGetValue(licensee.FieldName, out current))
                    {
                        current.Add(licensee);
                    }
                    else
                    {
                        current = new List<IFieldLicensee>();
                        current.Add(licensee);
                        dictCurrentLicensees[licensee.FieldName] = current;
                    }
                }
            }
            // Setting the flag here as well means GetField becomes active even when only licensees
            // have been loaded.
            isDataLoaded = true;
        }

        public void LoadFieldReserves(string reservesSource)
        {
            // Reserves hold one record per field, and the indexer assignment below lets a repeated
            // name overwrite the earlier record.
            _ioReserves = DataManagerIoFactory.GetFieldReservesIo(DataFormatUtils.GetDataFormatFromFileExtension(reservesSource));
            foreach (IFieldReserves reserve in _ioReserves.Load(reservesSource))
            {
                dictReserves[reserve.FieldName] = reserve;
            }
        }

        public void LoadFieldProductionYearly(string productionSource)
        {
            // Production records are grouped by FieldDiscovery, so one field name can own several
            // discovery keys, or none at all.
            _ioProduction = DataManagerIoFactory.GetFieldProductionYearlyIo(DataFormatUtils.GetDataFormatFromFileExtension(productionSource));
            foreach (IFieldProduction prod in _ioProduction.Load(productionSource))
            {
                IList<IFieldProduction> prodYearly;

                // The first record for a discovery creates its list, and later records append in
                // source order. Source order is therefore the order rows appear in the production
                // report.
                if (dictFieldProdYearly.TryGetValue(prod.FieldDiscovery, out prodYearly))
                {
                    prodYearly.Add(prod);
                }
                else
                {
                    prodYearly = new List<IFieldProduction>();
                    prodYearly.Add(prod);
                    dictFieldProdYearly[prod.FieldDiscovery] = prodYearly;
                }
            }
        }

        public void LoadFieldInvestmentsYearly(string investmentSource)
        {
            // Yearly investments are grouped per field name in load order. Loading the same source
            // twice duplicates every entry.
            _ioInvestmentYearly = DataManagerIoFactory.GetFieldInvestmentYearlyIo(DataFormatUtils.GetDataFormatFromFileExtension(investmentSource));
            foreach (IFieldInvestment investment in _ioInvestmentYearly.Load(investmentSource))
            {
                IList<IFieldInvestment> yearlyInvestments = null;
                if (dictFieldInvestmentYearly.TryGetValue(investment.FieldName, out yearlyInvestments))
                {
                    yearlyInvestments.Add(investment);
                }
                else
                {
                    IList<IFieldInvestment> l = new List<IFieldInvestment>();
                    l.Add(investment);
                    dictFieldInvestmentYearly[investment.FieldName] = l;
                }
            }
        }

        public void LoadFieldInvestmentsExpected(string investmentSource)
        {
            // Uses the same grouping as the yearly loader, but into dictFieldInvestmentExpected
            // with its own reader.
            _ioInvestmentExpected =  DataManagerIoFactory.GetFieldInvestmentExpectedIo(DataFormatUtils.GetDataFormatFromFileExtension(investmentSource));
            foreach (IFieldInvestment investment in _ioInvestmentExpected.Load(investmentSource))
            {
                IList<IFieldInvestment> expectedInvestments = null;
                if (dictFieldInvestmentExpected.TryGetValue(investment.FieldName, out expectedInvestments))
                {
                    expectedInvestments.Add(investment);
                }
                else
                {
                    IList<IFieldInvestment> l = new List<IFieldInvestment>();
                    l.Add(investment);
                    dictFieldInvestmentExpected[investment.FieldName] = l;
                }
            }

        }

        public void LoadFieldTaxBalance(string taxBalanceSource)
        {
            // One tax balance per field, where the last record loaded for a name wins.
            _ioTaxBalance = DataManagerIoFactory.GetFieldTaxBalanceIo(DataFormatUtils.GetDataFormatFromFileExtension(taxBalanceSource));
            foreach (IFieldTaxBalance taxBalance in _ioTaxBalance.Load(taxBalanceSource))
            {
                dictFieldTaxBalance[taxBalance.FieldName] = taxBalance;
            }
        }

        public void LoadFieldDescription(string fieldDescriptionSource)
        {
            // This reader returns an IList, so the method indexes it by position. Descriptions
            // keep source order within each field.
            _ioFieldDescription = DataManagerIoFactory.GetFieldDescriptionIo(DataFormatUtils.GetDataFormatFromFileExtension(fieldDescriptionSource));
            IList<IFieldDescription> allFieldDescriptions = _ioFieldDescription.Load(fieldDescriptionSource);
            for (int i = 0; i < allFieldDescriptions.Count; i++)
            {
                IFieldDescription fieldDesc = allFieldDescriptions[i];
                IList<IFieldDescription> l = null;
                // Several descriptions per field are kept, for example one per heading, each
                // becoming its own report row.
                if (dictFieldDescription.TryGetValue(fieldDesc.FieldName, out l))
                {
                    l.Add(fieldDesc);
                }
                else
                {
                    l = new List<IFieldDescription>();
                    l.Add(fieldDesc);
                    dictFieldDescription[fieldDesc.FieldName] = l;
                }
            }
        }

        /// <summary>
        /// Loads fields first so that outlines can attach to them, then the remaining sets in a
        /// fixed order. Tax balances are not loaded by this method. An exception in any step stops
        /// the later steps, while data from earlier steps stays loaded.
        /// </summary>
        public void LoadAllFieldData(string fieldsSource,
                                     string fieldsOutlineSource,
                                     string fieldActivitySource,
                                     string fieldLicenseeSource,
                                     string fieldReservesSource,
                                     string productionYearlySource,
                                     string fieldInvestmentYearlySrc,
                                     string fieldInvestmentExpectedSrc,
                                     string fieldDescriptionSource)
        {
            LoadFields(fieldsSource);
            LoadFieldOutlines(fieldsOutlineSource);
            LoadFieldActivityStatus(fieldActivitySource);
            LoadFieldLicensees(fieldLicenseeSource);
            LoadFieldReserves(fieldReservesSource);
            LoadFieldProductionYearly(productionYearlySource);
            LoadFieldInvestmentsYearly(fieldInvestmentYearlySrc);
            LoadFieldInvestmentsExpected(fieldInvestmentExpectedSrc);
            LoadFieldDescription(fieldDescriptionSource);
        }

        public void AddField(Feature field)
        {
            // The content ID is read before the feature is stored. It becomes the single element
            // of the array passed to OnFieldAdded.
            var id = field.GetContentId();
            _fieldFeatures.Add(field);
            OnFieldAdded?.Invoke(new Guid[] { id });
        }

        /// <summary>
        /// All features are appended first, and then their IDs are collected in the same order. A
        /// single event is raised for the whole batch, and an empty array still raises the event,
        /// with an empty ID array.
        /// </summary>
        public void AddFields(Feature[] fields)
        {
            _fieldFeatures.AddRange(fields);
            Guid[] ids = new Guid[fields.Length];
            int index = 0;
            foreach (var field in fields)
            {
                ids[index] = field.GetContentId();
                index++;
            }
            OnFieldAdded?.Invoke(ids);
        }

        /// <summary>
        /// Returns a snapshot copy of the names in dictionary enumeration order. Changing the array
        /// does not affect the manager.
        /// </summary>
        public string[] AvailableFieldNames => new List<string>(dictFields.Keys).ToArray();

        /// <summary>
        /// Lists exactly the keys of PrettierAttributes, which is also the filter used by
        /// GetAttribute.
        /// </summary>
        public string[] AvailableFieldProperties => PrettierAttributes.Keys.ToArray();

        /// <summary>
        /// Builds a new array on each read. These are the keys GetFieldLicenseesReport switches on.
        /// </summary>
        public string[] AvailableFieldLicenceeProperties => new string[]
        {
            FieldLicenseeAttributes.FieldName,
            FieldLicenseeAttributes.OwnerName,
            FieldLicenseeAttributes.OwnerKind,
            FieldLicenseeAttributes.OwnerFrom,
            FieldLicenseeAttributes.OwnerTo,
            FieldLicenseeAttributes.LicenseeFrom,
            FieldLicenseeAttributes.LicenseeTo,
            FieldLicenseeAttributes.LicenseeCompany,
            FieldLicenseeAttributes.CompanyShare,
            FieldLicenseeAttributes.SdfiShare,
            FieldLicenseeAttributes.FieldId,
            FieldLicenseeAttributes.CompanyId,
            FieldLicenseeAttributes.LicenseeDateUpdated,
            FieldLicenseeAttributes.DateSyncNpd
        };

        /// <summary>
        /// The literal "DateSyncedNpd" must match the case label in GetFieldActivityStatusReport
        /// exactly, or that column would never be filled.
        /// </summary>
        public string[] AvailableFieldActivityStatusProperties => new string[]
        {
            FieldActivityAttributes.FieldName,
            FieldActivityAttributes.FromDate,
            FieldActivityAttributes.ToDate,
            FieldActivityAttributes.Status,
            FieldActivityAttributes.DateUpdated,
            "DateSyncedNpd"
        };

        /// <summary>
        /// Keys accepted by GetFieldReservesReport. Each maps to the reserves property of the same
        /// name.
        /// </summary>
        public string[] AvailableFieldReservesProperties => new string[]
        {
            FieldReservesAttributes.FieldName,
            FieldReservesAttributes.OriginalRecoverableOil,
            FieldReservesAttributes.OriginalRecoverableGas,
            FieldReservesAttributes.OriginalRecoverableNgl,
            FieldReservesAttributes.OriginalRecoverableCondensate,
            FieldReservesAttributes.OriginalRecoverableOilEquiv,
            FieldReservesAttributes.RemainingRecoverableOil,
            FieldReservesAttributes.RemainingRecoverableGas,
            FieldReservesAttributes.RemainingRecoverableNgl,
            FieldReservesAttributes.RemainingRecoverableCondensate,
            FieldReservesAttributes.RemainingRecoverableOilEquiv
        };

        /// <summary>
        /// Keys accepted by GetFieldTaxBalanceReport. A new array is built on each read.
        /// </summary>
        public string[] AvailableFieldTaxBalanceProperties => new string[]
        {
            FieldTaxBalanceAttribute.FieldName,
            FieldTaxBalanceAttribute.Npv,
            FieldTaxBalanceAttribute.NpvExTaxBalance,
            FieldTaxBalanceAttribute.TaxBalance,
            FieldTaxBalanceAttribute.CurrencyType,
            FieldTaxBalanceAttribute.DateUpdated
        };

        /// <summary>
        /// The literal "DateSynchedNpd" is spelled differently from the activity list's
        /// "DateSyncedNpd". Each report matches only its own spelling.
        /// </summary>
        public string[] AvailableFieldDescriptionProperties => new string[]
        {
            FieldDescriptionAttribute.FieldName,
            FieldDescriptionAttribute.Heading,
            FieldDescriptionAttribute.Description,
            FieldDescriptionAttribute.DateUpdated,
            "DateSynchedNpd"
        };

        /// <summary>
        /// Never returns null. The stored field is returned only when some data has been loaded,
        /// the name is not blank, and the name is known; otherwise a fresh Field is created. For
        /// example, asking for any name before loading, or for an unknown name, yields an empty
        /// Field.
        /// </summary>
        public IField GetField(string fieldName)
        {
            return isDataLoaded && !fieldName.IsNullOrWhiteSpace() && dictFields.ContainsKey(fieldName) ? dictFields[fieldName] : new Field();
        }

        /// <summary>
        /// Attribute is a value type here: it is declared without new and then assigned field by
        /// field. The returned copy is independent of this method.
        /// </summary>
        private Attribute GetAttribute(IField f, string fieldOutlineDiscoveryName, string byAttribute)
        {
            Attribute attribute;
            attribute.Name = byAttribute;
            attribute.Value = string.Empty;

            // An empty key short-circuits with an empty name and value, so no outline lookup is
            // performed.
            if ("".Equals(byAttribute))
            {
                attribute.Name = "";
                return attribute;
            }

            // The outline is looked up by the supplied discovery name. It may be null, which is
            // why the outline cases read it with ?.
            IFieldArea fieldOutline = f.GetFieldOutline(fieldOutlineDiscoveryName);
            // Keys that are not among the PrettierAttributes keys skip the switch, and the
            // attribute keeps its empty value.
            if (AvailableFieldProperties.Contains(byAttribute))
            {
                switch (byAttribute)
                {
                    case FieldAttributes.FieldName:
                        attribute.Value = f.FieldName;
                        break;
                    case FieldAttributes.Operator:
                        attribute.Value = f.Operator;
                        break;
                    case FieldAttributes.CurrentActivityStatus:
                        attribute.Value = f.CurrentActivityStatus;
                        break;
                    case FieldAttributes.DiscoveryWellbore:
                        attribute.Value = f.DiscoveryWellbore;
                        break;
                    case FieldAttributes.CompletionDate:
                        // ToShortDateString uses the current culture, so the text depends on the
                        // machine's regional settings.
                        attribute.Value = f.CompletionDate.ToShortDateString();
                        break;
                    case FieldAttributes.MainArea:
                        attribute.Value = f.MainArea;
                        break;
                    case FieldAttributes.OwnerKind:
                        attribute.Value = f.OwnerKind;
                        break;
                    case FieldAttributes.OwnerName:
                        attribute.Value = f.OwnerName;
                        break;
                    case FieldAttributes.MainSupplyBase:
                        attribute.Value = f.MainSupplyBase;
                        break;
                    // These outline cases take effect only when their key also passes the
                    // AvailableFieldProperties filter above.
                    case FieldOutlineAttributes.WellboreName:
                        attribute.Value = fieldOutline?.WellboreName;
                        break;
                    case FieldOutlineAttributes.FieldHydrocarbonType:
                        attribute.Value = fieldOutline?.FieldHydrocarbonType;
                        break;
                    default:
                        attribute.Value = string.Empty;
                        break;
                }
            }
            return attribute;
        }

        /// <summary>
        /// Returns a new list but the same IField instances, in dictionary enumeration order.
        /// Changes to those objects are visible to the manager.
        /// </summary>
        public IList<IField> GetAllFields()
        {
            IList<IField> allFields = new List<IField>();
            foreach (string fieldName in dictFields.Keys)
            {
                allFields.Add(dictFields[fieldName]);
            }
            return allFields;
        }

        /// <summary>
        /// A linear search that returns the first feature whose content ID equals id, or null if
        /// none does. Its cost grows with the number of features added.
        /// </summary>
        public Feature GetFieldFeature(Guid id)
        {
            foreach (Feature f in _fieldFeatures)
            {
                if (f.GetContentId().Equals(id))
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. Adding to it changes the manager's state
        /// without raising OnFieldAdded.
        /// </summary>
        public List<Feature> GetFieldFeatures() => _fieldFeatures;

        /// <summary>
        /// Flattens the whole history of every field, not only the current statuses, grouping
        /// entries by field.
        /// </summary>
        public IList<IFieldActivityStatus> GetAllFieldActivityStatuses()
        {
            IList<IFieldActivityStatus> allActivities = new List<IFieldActivityStatus>();
            foreach (string key in dictActivities.Keys)
            {
                foreach (IFieldActivityStatus fas in dictActivities[key])
                {
                    allActivities.Add(fas);
                }
            }
            return allActivities;
        }

        /// <summary>
        /// Includes expired licensees as well. GetFieldLicenseesReport, by contrast, reads only the
        /// current ones.
        /// </summary>
        public IList<IFieldLicensee> GetAllFieldLicensees()
        {
            IList<IFieldLicensee> allLicensee = new List<IFieldLicensee>();
            foreach (string key in dictLicensees.Keys)
            {
                foreach (IFieldLicensee fas in dictLicensees[key])
                {
                    allLicensee.Add(fas);
                }
            }
            return allLicensee;
        }

        /// <summary>
        /// Returns one record per field that has reserves, in dictionary enumeration order.
        /// </summary>
        public IList<IFieldReserves> GetAllFieldReserves()
        {
            IList<IFieldReserves> allFieldReserves = new List<IFieldReserves>();
            foreach (string key in dictReserves.Keys)
            {
                allFieldReserves.Add(dictReserves[key]);
            }
            return allFieldReserves;
        }

        /// <summary>
        /// Flattens all discovery lists. Records stay grouped per discovery and in source order
        /// within each group.
        /// </summary>
        public IList<IFieldProduction> GetAllFieldProductionYearly()
        {
            IList<IFieldProduction> allFieldProductions = new List<IFieldProduction>();
            foreach (string key in dictFieldProdYearly.Keys)
            {
                foreach (IFieldProduction fip in dictFieldProdYearly[key])
                {
                    allFieldProductions.Add(fip);
                }
            }
            return allFieldProductions;
        }

        /// <summary>
        /// Concatenates every field's yearly investments, grouped by field name.
        /// </summary>
        public IList<IFieldInvestment> GetAllFieldInvestmentsYearly()
        {
            IList<IFieldInvestment> allInvestments = new List<IFieldInvestment>();
            foreach (string key in dictFieldInvestmentYearly.Keys)
            {
                foreach (IFieldInvestment fip in dictFieldInvestmentYearly[key])
                {
                    allInvestments.Add(fip);
                }
            }
            return allInvestments;
        }

        /// <summary>
        /// Concatenates every field's expected investments, grouped by field name.
        /// </summary>
        public IList<IFieldInvestment> GetAllFieldInvestmentsExpected()
        {
            IList<IFieldInvestment> allInvestments = new List<IFieldInvestment>();
            foreach (string key in dictFieldInvestmentExpected.Keys)
            {
                foreach (IFieldInvestment fip in dictFieldInvestmentExpected[key])
                {
                    allInvestments.Add(fip);
                }
            }
            return allInvestments;
        }

        /// <summary>
        /// Returns one tax balance per field that has one.
        /// </summary>
        public IList<IFieldTaxBalance> GetAllFieldTaxBalances()
        {
            IList<IFieldTaxBalance> allFieldTaxBalances = new List<IFieldTaxBalance>();
            foreach (string key in dictFieldTaxBalance.Keys)
            {
                allFieldTaxBalances.Add(dictFieldTaxBalance[key]);
            }
            return allFieldTaxBalances;
        }

        /// <summary>
        /// Flattens the descriptions, keeping each field's entries together and in source order.
        /// </summary>
        public IList<IFieldDescription> GetAllFieldDescriptions()
        {
            IList<IFieldDescription> allFieldDescriptions = new List<IFieldDescription>();
            foreach (string key in dictFieldDescription.Keys)
            {
                foreach (IFieldDescription fip in dictFieldDescription[key])
                {
                    allFieldDescriptions.Add(fip);
                }
            }
            return allFieldDescriptions;
        }

        /// <summary>
        /// Counts distinct field names, so duplicates in the source count once.
        /// </summary>
        public int GetNumberOfFields()
        {
            return dictFields.Keys.Count;
        }

        /// <summary>
        /// Builds one properties map from the field returned by GetField. An unknown name therefore
        /// yields values from a fresh Field rather than an error. Requested keys with no case are
        /// ignored, and a key requested twice simply writes the same entry again.
        /// </summary>
        public IReport GetFieldReport(string fieldName, string[] forFieldAttributes)
        {
            IField f = GetField(fieldName);
            // The outline is looked up by the field's discovery wellbore. It can be null, so the
            // WellboreName and FieldHydrocarbonType cases read it with ?. and may yield null.
            IFieldArea fieldOutline = f.GetFieldOutline(f.DiscoveryWellbore);
            IDictionary<string, string> properties = new Dictionary<string, string>();
            foreach (string attribute in forFieldAttributes)
            {
                switch (attribute)
                {
                    case FieldAttributes.FieldName:
                        properties[attribute] = f.FieldName;
                        break;
                    case FieldAttributes.Operator:
                        properties[attribute] = f.Operator;
                        break;
                    case FieldAttributes.CurrentActivityStatus:
                        properties[attribute] = f.CurrentActivityStatus;
                        break;
                    case FieldAttributes.DiscoveryWellbore:
                        properties[attribute] = f.DiscoveryWellbore;
                        break;
                    case FieldAttributes.CompletionDate:
                        properties[attribute] = f.CompletionDate.ToShortDateString();
                        break;
                    case FieldAttributes.MainArea:
                        properties[attribute] = f.MainArea;
                        break;
                    case FieldAttributes.OwnerKind:
                        properties[attribute] = f.OwnerKind;
                        break;
                    case FieldAttributes.OwnerName:
                        properties[attribute] = f.OwnerName;
                        break;
                    case FieldAttributes.MainSupplyBase:
                        properties[attribute] = f.MainSupplyBase;
                        break;
                    case FieldAttributes.FactPageUrl:
                        properties[attribute] = f.FactPageUrl;
                        break;
                    case FieldAttributes.FactMapsUrl:
                        properties[attribute] = f.FactMapsUrl;
                        break;
                    case FieldOutlineAttributes.WellboreName:
                        properties[attribute] = fieldOutline?.WellboreName;
                        break;
                    case FieldOutlineAttributes.FieldHydrocarbonType:
                        properties[attribute] = fieldOutline?.FieldHydrocarbonType;
                        break;
                    case FieldAttributes.DateMainLevelUpdated:
                        properties[attribute] = f.DateMainLevelUpdated.ToShortDateString();
                        break;
                    case FieldAttributes.DateAllUpdated:
                        properties[attribute] = f.DateAllUpdated.ToShortDateString();
                        break;
                    case FieldAttributes.DateSyncNpd:
                        properties[attribute] = f.DateSyncNpd.ToShortDateString();
                        break;
                    case FieldAttributes.FieldNpdId:
                        // Field attributes listed in PrettierAttributes but missing from this
                        // switch, such as the discovery name and hydrocarbon type keys, produce no
                        // entry.
                        properties[attribute] = f.FieldNpdId.ToString();
                        break;

                }
            }
            return new Report(properties);
        }

        public IReport GetFieldReport(string[] fieldNames, string[] forFieldAttributes)
        {
            // Adds only single-field reports that have exactly one row. Rows appear in the order
            // of fieldNames, and a name given twice appears twice.
            Report rep = new Report(fieldNames.Length);
            foreach (string field in fieldNames)
            {
                IReport tmp = GetFieldReport(field, forFieldAttributes);
                if (tmp.NumRows == 1)
                {
                    rep.AddRow(tmp[0]);
                }
            }
            return rep;
        }

        /// <summary>
        /// Reads the full history in dictActivities, so a field yields one row per loaded status.
        /// An unknown name yields an empty report.
        /// </summary>
        public IReport GetFieldActivityStatusReport(string fieldName, string[] forFieldActivityStatusAttributes)
        {
            Report rep = new Report();
            IList<IFieldActivityStatus> list;
            if (dictActivities.TryGetValue(fieldName, out list))
            {
                foreach (IFieldActivityStatus fas in list)
                {
                    // A new map per status, holding only the requested keys that match a case
                    // below.
                    IDictionary<string, string> activiyStatusProperties = new Dictionary<string, string>();
                    foreach (string attribute in forFieldActivityStatusAttributes)
                    {
                        switch (attribute)
                        {
                            case FieldActivityAttributes.FieldName:
                                activiyStatusProperties[FieldActivityAttributes.FieldName] = fas.FieldName;
                                break;
                            case FieldActivityAttributes.Status:
                                activiyStatusProperties[FieldActivityAttributes.Status] = fas.Status;
                                break;
                            case FieldActivityAttributes.FromDate:
                                activiyStatusProperties[FieldActivityAttributes.FromDate] = fas.FromDate.ToShortDateString();
                                break;
                            case FieldActivityAttributes.ToDate:
                                activiyStatusProperties[FieldActivityAttributes.ToDate] = fas.ToDate.ToShortDateString();
                                break;
                            case FieldActivityAttributes.DateUpdated:
                                activiyStatusProperties[FieldActivityAttributes.DateUpdated] = fas.DateUpdated.ToShortDateString();
                                break;
                            case "DateSyncedNpd":
                                activiyStatusProperties["DateSyncedNpd"] = fas.DateSyncedNpd.ToShortDateString();
                                break;
                        }
                    }
                    rep.AddRow(activiyStatusProperties);
                }
            }
            return rep;
        }

        /// <summary>
        /// Concatenates the per-field rows in the order of fieldNames. Names with no statuses
        /// contribute nothing.
        /// </summary>
        public IReport GetFieldActivityStatusReport(string[] fieldNames, string[] forFieldActivityStatusAttributes)
        {
            Report rep = new Report(fieldNames.Length);
            foreach (string field in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldActivityStatusReport(field, forFieldActivityStatusAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        /// <summary>
        /// Reads dictCurrentLicensees, so only licensees whose LicenseeTo was in the future at load
        /// time appear. A field whose licences had all ended by then yields no rows.
        /// </summary>
        public IReport GetFieldLicenseesReport(string fieldName, string[] forFieldLicenseesAttributes)
        {
            Report rep = new Report();
            IList<IFieldLicensee> list;
            if (dictCurrentLicensees.TryGetValue(fieldName, out list))
            {
                foreach (IFieldLicensee l in list)
                {
                    IDictionary<string, string> licenseeAttribues = new Dictionary<string, string>();
                    foreach (string attribute in forFieldLicenseesAttributes)
                    {
                        switch (attribute)
                        {
                            case FieldLicenseeAttributes.FieldName:
                                licenseeAttribues[FieldLicenseeAttributes.FieldName] = l.FieldName;
                                break;
                            case FieldLicenseeAttributes.OwnerName:
                                licenseeAttribues[FieldLicenseeAttributes.OwnerName] = l.OwnerName;
                                break;
                            case FieldLicenseeAttributes.OwnerKind:
                                licenseeAttribues[FieldLicenseeAttributes.OwnerKind] = l.OwnerKind;
                                break;
                            case FieldLicenseeAttributes.OwnerFrom:
                                // OwnerFrom is formatted with the long date pattern, while every
                                // other date in this report uses the short one.
                                licenseeAttribues[FieldLicenseeAttributes.OwnerFrom] = l.OwnerFrom.ToLongDateString();
                                break;
                            case FieldLicenseeAttributes.OwnerTo:
                                licenseeAttribues[FieldLicenseeAttributes.OwnerTo] = l.OwnerTo.ToShortDateString();
                                break;
                            case FieldLicenseeAttributes.LicenseeFrom:
                                licenseeAttribues[FieldLicenseeAttributes.LicenseeFrom] = l.LicenseeFrom.ToShortDateString();
                                break;
                            case FieldLicenseeAttributes.LicenseeTo:
                                licenseeAttribues[FieldLicenseeAttributes.LicenseeTo] = l.LicenseeTo.ToShortDateString();
                                break;
                            case FieldLicenseeAttributes.LicenseeCompany:
                                licenseeAttribues[FieldLicenseeAttributes.LicenseeCompany] = l.LicenseeCompany;
                                break;
                            case FieldLicenseeAttributes.CompanyShare:
                                // The two share values use the invariant culture, so the decimal
                                // separator is always a dot. Other numbers in this class use
                                // ToString() without a culture.
                                licenseeAttribues[FieldLicenseeAttributes.CompanyShare] = l.CompanyShare.ToString(CultureInfo.InvariantCulture);
                                break;
                            case FieldLicenseeAttributes.SdfiShare:
                                licenseeAttribues[FieldLicenseeAttributes.SdfiShare] = l.SdfiShare.ToString(CultureInfo.InvariantCulture);
                                break;
                            case FieldLicenseeAttributes.FieldId:
                                licenseeAttribues[FieldLicenseeAttributes.FieldId] = l.FieldId;
                                break;
                            case FieldLicenseeAttributes.CompanyId:
                                licenseeAttribues[FieldLicenseeAttributes.CompanyId] = l.CompanyId;
                                break;
                            case FieldLicenseeAttributes.LicenseeDateUpdated:
                                licenseeAttribues[FieldLicenseeAttributes.LicenseeDateUpdated] = l.LicenseeDateUpdated.ToShortDateString();
                                break;
                            case FieldLicenseeAttributes.DateSyncNpd:
                                licenseeAttribues[FieldLicenseeAttributes.DateSyncNpd] = l.DateSyncNpd.ToShortDateString();
                                break;
                        }
                    }
                    rep.AddRow(licenseeAttribues);
                }
            }
            return rep;
        }

        /// <summary>
        /// Gathers the current-licensee rows for each name in turn, in the order of fieldNames.
        /// </summary>
        public IReport GetFieldLicenseesReport(string[] fieldNames, string[] forFieldLicenseesAttributes)
        {
            Report rep = new Report(fieldNames.Length);
            foreach (string field in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldLicenseesReport(field, forFieldLicenseesAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        /// <summary>
        /// Yields at most one row, because reserves are stored one per field name. An unknown name
        /// gives an empty report.
        /// </summary>
        public IReport GetFieldReservesReport(string fieldName, string[] forFieldReservesAttributes)
        {
            Report rep = new Report();
            IFieldReserves reserves;
            if (dictReserves.TryGetValue(fieldName, out reserves))
            {
                IDictionary<string, string> fieldReservesAttributes = new Dictionary<string, string>();
                foreach (string attribute in forFieldReservesAttributes)
                {
                    switch (attribute)
                    {
                        case FieldReservesAttributes.FieldName:
                            fieldReservesAttributes[attribute] = reserves.FieldName;
                            break;
                        case FieldReservesAttributes.OriginalRecoverableOil:
                            // Parameterless ToString on these values formats with the current
                            // culture, so separators can vary between machines.
                            fieldReservesAttributes[attribute] = reserves.OriginalRecoverableOil.ToString();
                            break;
                        case FieldReservesAttributes.OriginalRecoverableGas:
                            fieldReservesAttributes[attribute] = reserves.OriginalRecoverableGas.ToString();
                            break;
                        case FieldReservesAttributes.OriginalRecoverableNgl:
                            fieldReservesAttributes[attribute] = reserves.OriginalRecoverableNgl.ToString();
                            break;
                        case FieldReservesAttributes.OriginalRecoverableCondensate:
                            fieldReservesAttributes[attribute] = reserves.OriginalRecoverableCondensate.ToString();
                            break;
                        case FieldReservesAttributes.OriginalRecoverableOilEquiv:
                            fieldReservesAttributes[attribute] = reserves.OriginalRecoverableOilEquiv.ToString();
                            break;
                        case FieldReservesAttributes.RemainingRecoverableOil:
                            fieldReservesAttributes[attribute] = reserves.RemainingRecoverableOil.ToString();
                            break;
                        case FieldReservesAttributes.RemainingRecoverableGas:
                            fieldReservesAttributes[attribute] = reserves.RemainingRecoverableGas.ToString();
                            break;
                        case FieldReservesAttributes.RemainingRecoverableNgl:
                            fieldReservesAttributes[attribute] = reserves.RemainingRecoverableNgl.ToString();
                            break;
                        case FieldReservesAttributes.RemainingRecoverableCondensate:
                            fieldReservesAttributes[attribute] = reserves.RemainingRecoverableCondensate.ToString();
                            break;
                        case FieldReservesAttributes.RemainingRecoverableOilEquiv:
                            fieldReservesAttributes[attribute] = reserves.RemainingRecoverableOilEquiv.ToString();
                            break;
                    }
                }
                rep.AddRow(fieldReservesAttributes);
            }
            return rep;
        }

        public IReport GetFieldReservesReport(string[] fieldNames, string[] forFieldReservesAttributes)
        {
            // Concatenates per-field reserves rows, at most one per name.
            Report rep = new Report(fieldNames.Length);
            foreach (string field in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldReservesReport(field, forFieldReservesAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        /// <summary>
        /// The key is a discovery name, matched against FieldDiscovery rather than FieldName.
        /// </summary>
        public IReport GetFieldProductionYearlyReport(string fieldDiscoveryName, string[] forFieldDiscoveryAttribute)
        {
            Report rep = new Report();
            IList<IFieldProduction> yearlyProductions = new List<IFieldProduction>();
            // TryGetValue always assigns the out variable, so the list created above is replaced
            // before it is read. Rows come out in the records' source order.
            if (dictFieldProdYearly.TryGetValue(fieldDiscoveryName, out yearlyProductions))
            {
                foreach (IFieldProduction prod in yearlyProductions)
                {
                    IDictionary<string, string> yearAttribute = new Dictionary<string, string>();
                    foreach (string attribute in forFieldDiscoveryAttribute)
                    {
                        switch (attribute)
                        {
                            case FieldProductionAttribute.FieldDiscovery:
                                yearAttribute[FieldProductionAttribute.FieldDiscovery] = prod.FieldDiscovery;
                                break;
                            case FieldProductionAttribute.Year:
                                yearAttribute[FieldProductionAttribute.Year] = prod.Year.ToString();
                                break;
                            case FieldProductionAttribute.OilSaleable:
                                yearAttribute[FieldProductionAttribute.OilSaleable] = prod.OilSaleable.ToString();
                                break;
                            case FieldProductionAttribute.GasSaleable:
                                yearAttribute[FieldProductionAttribute.GasSaleable] = prod.GasSaleable.ToString();
                                break;
                            case FieldProductionAttribute.NglSaleable:
                                yearAttribute[FieldProductionAttribute.NglSaleable] = prod.NglSaleable.ToString();
                                break;
                            case FieldProductionAttribute.CondensateSaleable:
                                yearAttribute[FieldProductionAttribute.CondensateSaleable] = prod.CondensateSaleable.ToString();
                                break;
                            case FieldProductionAttribute.OilEquivalentsSaleable:
                                yearAttribute[FieldProductionAttribute.OilEquivalentsSaleable] = prod.OilEquivalentsSaleable.ToString();
                                break;
                            case FieldProductionAttribute.WaterProduction:
                                yearAttribute[FieldProductionAttribute.WaterProduction] = prod.ProducedWater.ToString();
                                break;
                        }
                    }
                    rep.AddRow(yearAttribute);
                }
            }
            return rep;
        }

        /// <summary>
        /// Concatenates rows for each discovery name in the given order.
        /// </summary>
        public IReport GetFieldProductionYearlyReport(string[] fieldDiscoveryNames, string[] forFieldDiscoveryAttribute)
        {
            Report rep = new Report();
            foreach (string field in fieldDiscoveryNames)
            {
                foreach (IDictionary<string, string> row in GetFieldProductionYearlyReport(field, forFieldDiscoveryAttribute))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        public IReport GetFieldInvestmentsYearlyReport(string fieldName, string[] forFieldInvestmentsAttributes)
        {
            Report rep = new Report();
            // A missing field name falls back to an empty sequence, so it produces zero rows
            // without a separate if block.
            foreach (IFieldInvestment l in dictFieldInvestmentYearly.ContainsKey(fieldName) ? dictFieldInvestmentYearly[fieldName] : Enumerable.Empty<IFieldInvestment>())
            {
                IDictionary<string, string> fieldInvestmentAttributes = new Dictionary<string, string>();
                foreach (string attribute in forFieldInvestmentsAttributes)
                {
                    switch (attribute)
                    {
                        case FieldInvestmentAttribute.FieldName:
                            fieldInvestmentAttributes[FieldInvestmentAttribute.FieldName] = l.FieldName;
                            break;
                        case FieldInvestmentAttribute.Year:
                            fieldInvestmentAttributes[FieldInvestmentAttribute.Year] = l.Year.ToString();
                            break;
                        case FieldInvestmentAttribute.Investment:
                            fieldInvestmentAttributes[FieldInvestmentAttribute.Investment] = l.Investment.ToString();
                            break;
                    }
                }
                rep.AddRow(fieldInvestmentAttributes);
            }
            
            return rep;
        }

        /// <summary>
        /// Concatenates rows for each name in the given order. Unknown names add nothing.
        /// </summary>
        public IReport GetFieldInvestmentsYearlyReport(string[] fieldNames, string[] forFieldInvestmentsAttributes)
        {
            Report rep = new Report();
            foreach (string fieldName in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldInvestmentsYearlyReport(fieldName, forFieldInvestmentsAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        public IReport GetFieldInvestmentsExpectedReport(string fieldName, string[] forFieldInvestmentsAttributes)
        {
            Report rep = new Report();
            IList<IFieldInvestment> list = new List<IFieldInvestment>();
            // The list assigned above is replaced by TryGetValue. The loop body runs only when the
            // name is found.
            if (dictFieldInvestmentExpected.TryGetValue(fieldName, out list))
            {
                foreach (IFieldInvestment l in list)
                {
                    IDictionary<string, string> fieldInvestmentAttributes = new Dictionary<string, string>();
                    foreach (string attribute in forFieldInvestmentsAttributes)
                    {
                        switch (attribute)
                        {
                            case FieldInvestmentAttribute.FieldName:
                                fieldInvestmentAttributes[FieldInvestmentAttribute.FieldName] = l.FieldName;
                                break;
                            case FieldInvestmentAttribute.Year:
                                fieldInvestmentAttributes[FieldInvestmentAttribute.Year] = l.Year.ToString();
                                break;
                            case FieldInvestmentAttribute.Investment:
                                fieldInvestmentAttributes[FieldInvestmentAttribute.Investment] = l.Investment.ToString();
                                break;
                        }
                    }
                    rep.AddRow(fieldInvestmentAttributes);
                }
            }
            return rep;
        }

        /// <summary>
        /// Concatenates expected-investment rows for each name in turn.
        /// </summary>
        public IReport GetFieldInvestmentsExpectedReport(string[] fieldNames, string[] forFieldInvestmentsAttributes)
        {
            Report rep = new Report();
            foreach (string fieldName in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldInvestmentsExpectedReport(fieldName, forFieldInvestmentsAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        public IReport GetFieldTaxBalanceReport(string fieldName, string[] forFieldTaxBalanceAttributes)
        {
            
            Report rep = new Report();
            // The map is created before the lookup, but it is added as a row only when the field
            // has a tax balance. An unknown name therefore gives an empty report.
            IDictionary<string, string> taxBalanceAttributes = new Dictionary<string, string>();
            IFieldTaxBalance taxBalance;
            if(dictFieldTaxBalance.TryGetValue(fieldName, out taxBalance))
            {
                foreach (string attribute in forFieldTaxBalanceAttributes)
                {
                    switch (attribute)
                    {
                        case FieldTaxBalanceAttribute.FieldName:
                            taxBalanceAttributes[attribute] = taxBalance.FieldName;
                            break;
                        case FieldTaxBalanceAttribute.Npv:
                            taxBalanceAttributes[attribute] = taxBalance.Npv.ToString();
                            break;
                        case FieldTaxBalanceAttribute.NpvExTaxBalance:
                            taxBalanceAttributes[attribute] = taxBalance.NpvExTaxBalance.ToString();
                            break;
                        case FieldTaxBalanceAttribute.TaxBalance:
                            taxBalanceAttributes[attribute] = taxBalance.TaxBalance.ToString();
                            break;
                        case FieldTaxBalanceAttribute.CurrencyType:
                            // CurrencyType is converted with ToString(), so the row holds that
                            // value's text form.
                            taxBalanceAttributes[attribute] = taxBalance.CurrencyType.ToString();
                            break;
                        case FieldTaxBalanceAttribute.DateUpdated:
                            taxBalanceAttributes[attribute] = taxBalance.DateUpdated.ToShortDateString();
                            break;
                    }
                }
                rep.AddRow(taxBalanceAttributes);
            }
            return rep;
        }

        /// <summary>
        /// Concatenates the one-or-zero rows of each name in the given order.
        /// </summary>
        public IReport GetFieldTaxBalanceReport(string[] fieldNames, string[] forFieldTaxBalanceAttributes)
        {
            Report rep = new Report();
            foreach (string field in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldTaxBalanceReport(field, forFieldTaxBalanceAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }

        /// <summary>
        /// A field with several descriptions yields one row per description. The date values are
        /// copied as they are, without any date formatting.
        /// </summary>
        public IReport GetFieldDescriptionReport(string fieldName, string[] withFieldDescriptionAttributes)
        {
            Report rep = new Report();
            IList<IFieldDescription> list = null;
            if (dictFieldDescription.TryGetValue(fieldName, out list))
            {
                foreach (IFieldDescription fd in list)
                {
                    IDictionary<string, string> fieldDescAttributes = new Dictionary<string, string>();
                    for (int i = 0; i < withFieldDescriptionAttributes.Length; i++)
                    {
                        switch (withFieldDescriptionAttributes[i])
                        {
                            case FieldDescriptionAttribute.FieldName:
                                fieldDescAttributes[FieldDescriptionAttribute.FieldName] = fd.FieldName;
                                break;
                            case FieldDescriptionAttribute.Heading:
                                fieldDescAttributes[FieldDescriptionAttribute.Heading] = fd.Heading;
                                break;
                            case FieldDescriptionAttribute.Description:
                                fieldDescAttributes[FieldDescriptionAttribute.Description] = fd.Description;
                                break;
                            case FieldDescriptionAttribute.DateUpdated:
                                fieldDescAttributes[FieldDescriptionAttribute.DateUpdated] = fd.DateUpdated;
                                break;
                            // Matches only the "DateSynchedNpd" spelling from
                            // AvailableFieldDescriptionProperties.
                            case "DateSynchedNpd":
                                fieldDescAttributes["DateSynchedNpd"] = fd.DateSynchNpd;
                                break;
                        }
                    }
                    rep.AddRow(fieldDescAttributes);
                }
            }
            return rep;
        }

        /// <summary>
        /// Concatenates each name's description rows in the order of fieldNames.
        /// </summary>
        public IReport GetFieldDescriptionReport(string[] fieldNames, string[] withFieldDescriptionAttributes)
        {
            Report rep = new Report();
            foreach (string field in fieldNames)
            {
                foreach (IDictionary<string, string> row in GetFieldDescriptionReport(field, withFieldDescriptionAttributes))
                {
                    rep.AddRow(row);
                }
            }
            return rep;
        }
    }
}
