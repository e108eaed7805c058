/*
 * Turns one dictionary of loosely typed values, keyed by descriptive column text, into a licence
 * record with typed fields. ParseModel is the entry point. It reads each key through a local
 * lookup that logs a missing key and yields null, then passes the raw values to static converters.
 * These read JSON arrays for ownership and string lists, semicolon-separated rows for pre-drill
 * volumes, and integer text for the page number. Ownership and single volume rows log and fall
 * back on bad input, while the string-array and volume-list converters let their exceptions reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.JALLATOR;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData.Licence
{
    public class VelvotiaLicenceModel
    {
        public string Licence;
        public JallatorOwnership[] CompanyOwnership;
        public string AwardRound;
        public string ValidDate;
        public string Status;

        public string DrillDate;
        public string[] ProspectOrDiscoveryName;
        public PreDrillVolume[] PreDrillVolumesCos;

        public string RecentWellDrilled;
        public string Rig;

        public string[] Blocks;
        public string AreaSection;
        public string Region;
        public string WellType;

        public string UpdateInfo;
        public string DateUpdated;
        /// <summary>
        /// Holds -1 when the source value is missing or not an integer.
        /// </summary>
        public int PageNumber;
        public string NpdId;
        public Guid DorvorioId;


        public struct PreDrillVolume
        {
            public string Name;
            public string Mboe;
            public string Cos;
            
            /// <summary>
            /// True when at least one of the three parts is non-blank, so an entry built from an
            /// empty segment reports no data.
            /// </summary>
            public bool HasData => !Name.IsNullOrWhitespace() || !Mboe.IsNullOrWhitespace() || !Cos.IsNullOrWhitespace();

            public PreDrillVolume(string name, string mboe, string cos)
            {
                Name = name;
                Mboe = mboe;
                Cos = cos;
            }
        }


        /// <summary>
        /// Returns the name, the cos text and the text after the comma, in that order. Example:
        /// "Alpha 25% , ab 40" splits on commas into "Alpha 25% " and " ab 40". Trimming the second
        /// part and dropping its first three characters gives "40". Splitting the first part on
        /// spaces gives "Alpha", "25%" and "", so the second-to-last token "25%" is taken, and the
        /// name is the text before it, "Alpha ". The space before the comma is what makes the
        /// second-to-last token the cos value.
        /// </summary>
        public static string[] SplitPreDrillVolumes(string fullRow)
        {
            try
            {
                // A row without ", " is kept whole as the name, with the other two parts empty.
                if (!fullRow.Contains(", "))
                    return new[] { fullRow, string.Empty, string.Empty };

                var split = fullRow.Split(',');
                var cosPart = split[0];
                var mboe = split[1].Trim().Substring(3);
                var splitCosPart = cosPart.Split(' ');
                var cos = splitCosPart[splitCosPart.Length - 2];
                var name = cosPart.Substring(0,cosPart.IndexOf(cos));
                return new[] { name, cos, mboe };
            }
            catch (Exception e)
            {
                // Any failure, such as a second part shorter than three characters, is logged, and
                // the trimmed row is kept as the name.
                Debug.LogError($"Failed parsing pre-drill volume row ({fullRow}): {e}");
                return new[] { fullRow.Trim(), string.Empty, string.Empty };
            }
        }

        static JallatorOwnership[] GetCompanyOwnership(object data)
        {
            try
            {
                // data.ToString() must be JSON array text; null data or invalid JSON ends in the
                // catch, which yields an empty array.
                return JsonConvert.DeserializeObject<JallatorOwnership[]>(data.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing company ownership data: {data}. {e}");
                return Array.Empty<JallatorOwnership>();
            }
        }

        static string[] GetStringArray(object data)
        {
            // There is no catch here, so null data or text that isn't a JSON string array throws
            // out of ParseModel.
            return JsonConvert.DeserializeObject<string[]>(data.ToString());
        }

        static PreDrillVolume[] GetPreDrillVolumes(object data)
        {
            // Each ';'-separated segment becomes one entry, so a trailing ';' adds an entry built
            // from an empty segment, whose HasData is false. Null data throws here.
            return data.ToString().Split(';').Select(r =>
            {
                var splitVolumes = SplitPreDrillVolumes(r);
                return new PreDrillVolume(splitVolumes[0], splitVolumes[1], splitVolumes[2]);
            }).ToArray();
        }

        static int GetInt(object data)
        {
            if (int.TryParse(data?.ToString(), out var ret))
                return ret;
            return -1;
        }

        private const string _licenceNameKey = "Licence";

        public static VelvotiaLicenceModel ParseModel(Dictionary<string, object> jsonData, string name, Guid contentId)
        {
            // The indexer throws when this key is absent, and a non-string value becomes null; the
            // value also labels later missing-key log messages.
            var licence = jsonData[_licenceNameKey] as string;

            object GetValue(string key)
            {
                if (jsonData.TryGetValue(key, out var ret))
                    return ret;
                Debug.LogError($"Can't find value of key: {key}. licence: {licence}");
                return null;
            }

            // A missing key or a value that isn't a string becomes an empty string.
            string GetValueString(string key) => GetValue(key) as string ?? string.Empty;

            string GetWellType()
            {
                var s = GetValueString("Well type (W wildcat, A appraisal)");
                // A value of exactly "0" is treated as no well type.
                return s == "0" ? string.Empty : s;
            }

            // Every other key goes through GetValue, so a missing column logs and falls back
            // instead of throwing. The exceptions are prospect names, blocks and pre-drill
            // volumes, whose converters throw on the null it returns.
            return new VelvotiaLicenceModel
            {
                Licence = licence,
                CompanyOwnership = GetCompanyOwnership(GetValue("Ownership")),
                AwardRound = GetValueString("Award round"),
                ValidDate = GetValueString("DoD / Valid date"),
                Status = GetValueString("Status"),
                DrillDate = GetValueString("Drill date"),
                ProspectOrDiscoveryName = GetStringArray(GetValue("Prospect/discovery name")),
                PreDrillVolumesCos = GetPreDrillVolumes(GetValue("Pre drill Volumes and CoS")),
                RecentWellDrilled = GetValueString("Most recent E&A well drilled in acreage (list may not be complete)"),
                Rig = GetValueString("Rig to use (number indicate sequence for rig slot)"),
                NpdId = GetValueString("NPDID"),
                Blocks = GetStringArray(GetValue("Block numbers")),
                AreaSection = GetValueString("Area section"),
                Region = GetValueString("Region"),
                PageNumber = GetInt(GetValue("Page number BD Book")),
                DateUpdated = GetValueString("Date last updated"),
                UpdateInfo = GetValueString("Info for most recent update"),
                WellType = GetWellType(),
                DorvorioId = contentId,
            };
        }
    }
}
