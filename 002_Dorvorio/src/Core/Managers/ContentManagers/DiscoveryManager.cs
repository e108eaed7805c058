/*
 * Holds discovery data for display: GeoJSON features identified by a content Guid, discovery
 * records and descriptions keyed by discovery name, and textures matched to discoveries by words
 * in their names. Adding features appends them to a list and raises OnDiscoveryAdded with their
 * ids, so listeners learn what arrived in one call per add. The query methods scan the discovery
 * dictionary and return new lists, filtering by exact or substring matches on record fields. The
 * report methods turn selected attributes into rows of name to string value, falling back to
 * placeholder values when a discovery is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Common;
using Dorvorio.IO;
using Dorvorio.IO.Media;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Discoveries;
using Dorvorio.Pres.Utils;
using UnityEngine;
using Attribute = Dorvorio.Core.Common.Attribute;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class DiscoveryManager: IDiscoveryManager
    {
        // Official Attribute names to pretty attribute names
        // keys are offical attributes and values are pretty attributes
        public Dictionary<string, string> PrettierAttributes { get; } = new Dictionary<string, string>()
        {
            {"DiscoveryName","Discovery name"},
            {"CompanyName","Company"},
            {"CurrentActivityStatus","Activity status"},
            {"HydrocarbonType","HC type"},
            {"WellboreName","Wellbore"},
            {"MainArea","Main area"},
            {"FieldName","Field"},
            {"DateFromIncludedInField","Date initially included in field"},
            {"Year","Year"},
            {"ResourcesIncludedInDiscoveryName","Resources included in discovery name"},
            {"OwnerKind","Owner kind"},
            {"OwnerName","Owner name"}
        };
        
        
        // Event 
        public Action<Guid[]> OnDiscoveryAdded { get; set; }

        // Data
        private readonly Dictionary<string,IDiscovery> _dictDiscoveries;
        private readonly Dictionary<int,IDiscovery> _dictDiscoveryIds;
        /// <summary>
        /// Descriptions keyed by discovery name, read only through GetDiscoveryDescription.
        /// </summary>
        private readonly Dictionary<string, IDiscoveryDescription> _dictDiscoveryDescriptions;
        /// <summary>
        /// Features in insertion order. Lookup by id is a linear scan, and duplicate ids are not
        /// prevented.
        /// </summary>
        private readonly List<Feature> _discoveryFeatures;
        /// <summary>
        /// Replaced as a whole by LoadDiscoveryImages and searched by texture name in
        /// GetImagesForDiscovery.
        /// </summary>
        private IList<Texture2D> _images;
        
        // helpers
        private bool _isDataLoaded;

        /// <summary>
        /// Every collection starts non-null and empty, so the queries return empty results instead
        /// of throwing before any data is added.
        /// </summary>
        public DiscoveryManager()
        {
            _dictDiscoveries = new Dictionary<string, IDiscovery>();
            _dictDiscoveryIds = new Dictionary<int, IDiscovery>();
            _dictDiscoveryDescriptions = new Dictionary<string, IDiscoveryDescription>();
            _discoveryFeatures = new List<Feature>();
            _images = new List<Texture2D>();
            _isDataLoaded = false;
        }

        public void LoadDiscoveryImages(string source)
        {
            IImageIo imageLoader = new LocalImageIo();
            // Assigns the loaded list in place of the old one, so a second load drops the textures
            // from the first.
            _images = imageLoader.Load(source);
        }


        public void AddDiscovery(Feature discovery)
        {
            // The id comes from GetContentId on the feature. A feature whose id is already stored
            // is still appended.
            var id = discovery.GetContentId();
            _discoveryFeatures.Add(discovery);
            
            // The null-conditional call skips raising the event when no handler is attached.
            // Handlers always receive an array, here with a single id.
            OnDiscoveryAdded?.Invoke(new[]{id});
        }

        public void AddDiscoveries(Feature[] discoveries)
        {
            // All features are stored before the event fires, so a handler that looks them up by
            // id finds every one of them.
            _discoveryFeatures.AddRange(discoveries);
            var ids = new Guid[discoveries.Length];
            var count = 0;
            // The ids are collected in the same order as the input array. An empty array still
            // raises the event, with an empty id array.
            foreach (var d in discoveries)
            {
                ids[count] = d.GetContentId();
                count++;
            }
            OnDiscoveryAdded?.Invoke(ids);
        }

        public Feature GetDiscoveryFeature(Guid id)
        {
            // Returns the first feature whose id matches, so if an id was added twice the earlier
            // feature wins. Returns null when no feature matches.
            foreach (var discovery in _discoveryFeatures)
            {
                if (discovery.GetContentId().Equals(id))
                {
                    return discovery;
                }
            }

            return null;
        }

        public List<Feature> GetDiscoveryFeatures()
        {
            // Returns the internal list itself rather than a copy, so a caller that adds or
            // removes items changes what this manager holds.
            return _discoveryFeatures;
        }

        // Retrieve the attribute value
        private Attribute GetAttribute(IDiscovery discovery, string byAttribute)
        {
            Attribute attributeValuePair;
            attributeValuePair.Name = byAttribute;
            attributeValuePair.Value = string.Empty;
            
            if (AvailableDiscoveryProperties.Contains(byAttribute))
            {
                switch (byAttribute)
                {
                    case "DiscoveryName":
                        attributeValuePair.Value = discovery.DiscoveryName;
                        break;
                    case "CompanyName":
                        attributeValuePair.Value = discovery.CompanyName;
                        break;
                    case "CurrentActivityStatus":
                        attributeValuePair.Value = discovery.CurrentActivityStatus;
                        break;
                    case "HydrocarbonType":
                        attributeValuePair.Value = discovery.HydrocarbonType;
                        break;
                    case "WellboreName":
                        attributeValuePair.Value = discovery.WellboreName;
                        break;
                    case "MainArea":
                        attributeValuePair.Value = discovery.MainArea;
                        break;
                    case "FieldName":
                        attributeValuePair.Value = discovery.FieldName;
                        break;
                    case "DateFromIncludedInField":
                        attributeValuePair.Value = discovery.DateFromIncludedInField;
                        break;
                    case "Year":
                        attributeValuePair.Value = discovery.Year.ToString();
                        break;
                    case "ResourcesIncludedInDiscoveryName":
                        attributeValuePair.Value = discovery.ResourcesIncludedInDiscoveryName;
                        break;
                    case "OwnerKind":
                        attributeValuePair.Value = discovery.OwnerKind;
                        break;
                    case "OwnerName":
                        attributeValuePair.Value = discovery.OwnerName;
                        break;                    
                    default:
                        attributeValuePair.Value = string.Empty;
                        break;
                }
            }

            return attributeValuePair;
        }

        /// <summary>
        /// Get the discovery by name.
        /// Note: data must be loaded.
        /// </summary>
        /// <param name="discoveryName"></param>
        /// <returns></returns>
        public IDiscovery GetDiscovery(string discoveryName)
        {
            // Never returns null. A blank or unknown name, or _isDataLoaded being false, yields a
            // new placeholder Discovery built from fixed default values.
            return !_isDataLoaded || StringExtensions.IsNullOrWhiteSpace(discoveryName) || !_dictDiscoveries.ContainsKey(discoveryName) ? 
                new Discovery(-1,"NoName", "NoCompany", "NoActivity","NoHCtype", "NoWellbore", "NoArea", "NoField", "01.01.1970",1970, "NotIncluded", "NoOwnerKind", "NoOwner") : 
                _dictDiscoveries[discoveryName];
        }

        public IList<Texture2D> GetImagesForDiscovery(string discoveryName)
        {
            var images = new List<Texture2D>();
            // Split() with no arguments breaks the name at whitespace, and each word is matched
            // against the texture names on its own.
            var split = discoveryName.Split();
            foreach (var attribute in split)
            {
                // Words of two characters or fewer are ignored. The length check runs before
                // cleaning, so "(A)" passes and becomes "A", which then matches any texture name
                // containing the letter a.
                if (attribute.Length > 2)
                {
                    var cleanedString = CleanString(attribute); 
                    foreach (var image in _images)
                    {
                        // The match is a case-insensitive substring test. For a name "GAMMA
                        // (NORTH)", any texture whose name contains "gamma" or "north" is added,
                        // and a texture matching both words is added twice.
                        if (image.name.ToLower().Contains(cleanedString.ToLower()))
                        {
                            images.Add(image);
                        }
                    }
                }
            }
            return images;
        }

        private string CleanString(string inputString)
        {
            var result = inputString;
            // Removes every opening and closing parenthesis, for example "(NORTH)" becomes
            // "NORTH". The Contains checks only skip a Replace that would have nothing to remove.
            if (inputString.Contains('('))
            {
                result = result.Replace("(", "");
            }
            if (inputString.Contains(')'))
            {
                result = result.Replace(")", "");
            }

            return result;
        }

        /// <summary>
        /// Get all discoveries
        /// Note: data must be loaded.
        /// </summary>
        /// <returns></returns>
        public IList<IDiscovery> GetAllDiscoveries()
        {
            // Copies the values into a new list, so changes to the result do not affect the stored
            // discoveries.
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                discoveries.Add(d);
            }

            return discoveries;
        }        
        public string[] GetAllCompaniesWithDiscovery()
        {
            // Each discovery's company name is added to an ASortedSet, and that set's ToArray
            // result is returned.
            var ownerNames = new ASortedSet();
            foreach (var d in _dictDiscoveries.Values)
                ownerNames.Add(d.CompanyName);

            return ownerNames.ToArray();
        }        
        
        
        public string[] GetAllDiscoveryOwnerNames()
        {
            // Same pattern as GetAllCompaniesWithDiscovery, but collects OwnerName instead.
            var ownerNames = new ASortedSet();
            foreach (var d in _dictDiscoveries.Values)
                ownerNames.Add(d.OwnerName);

            return ownerNames.ToArray();
        }

        public IDiscoveryDescription GetDiscoveryDescription(string discoveryName)
        {
            // Unlike GetDiscovery, an unknown name gives null rather than a placeholder. A null
            // name throws from ContainsKey.
            if (_dictDiscoveryDescriptions.ContainsKey(discoveryName))
                return _dictDiscoveryDescriptions.FirstOrDefault(x => x.Key == discoveryName).Value;
            return null;
        }

        /// <summary>
        /// Maps a IList of IDiscovery by discovery hydrocarbon type
        /// </summary>
        /// <param name="fluid"></param>
        /// <returns></returns>
        public IList<IDiscovery> GetAllDiscoveriesMatchesHydrocarbonType(string fluid)
        {
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                // Exact, case-sensitive comparison. GetAllDiscoveriesContainsHydrocarbonType is
                // the substring variant.
                if (d.HydrocarbonType.Equals(fluid))
                {
                    discoveries.Add(d);
                }
            }

            return discoveries;
        }        
        
        public IList<IDiscovery> GetAllDiscoveriesContainsHydrocarbonType(string fluid)
        {
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                // A case-sensitive substring test, so for example "GAS" matches both "GAS" and
                // "OIL/GAS".
                if (d.HydrocarbonType.Contains(fluid))
                {
                    discoveries.Add(d);
                }
            }

            return discoveries;
        }

        public IList<IDiscovery> GetAllDiscoveriesFromMainArea(string mainArea)
        {
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                // Exact, case-sensitive match on the main area. The result is a new list, empty
                // when nothing matches.
                if (d.MainArea.Equals(mainArea))
                {
                    discoveries.Add(d);
                }
            }

            return discoveries;
        }
        
        public IList<IDiscovery> GetAllDiscoveriesFromCompany(string company)
        {
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                // Compares CompanyName. The owner filter below compares OwnerName, which is a
                // separate field.
                if (d.CompanyName.Equals(company))
                {
                    discoveries.Add(d);
                }
            }

            return discoveries;
        }        
        
        public IList<IDiscovery> GetAllDiscoveriesFromOwner(string ownerName)
        {
            IList<IDiscovery> discoveries = new List<IDiscovery>();
            foreach (var d in _dictDiscoveries.Values)
            {
                if (d.OwnerName.Equals(ownerName))
                {
                    discoveries.Add(d);
                }
            }

            return discoveries;
        }

        /// <summary>
        /// Get the number of total discoveries loaded
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfDiscoveries()
        {
            // Counts only the discovery dictionary, not the features added through AddDiscovery.
            return _dictDiscoveries.Count;
        }

        /// <summary>
        /// Attributes available for every discovery
        /// </summary>
        public string[] AvailableDiscoveryProperties => PrettierAttributes.Keys.ToArray();
        
                /// <summary>
        /// Get report of attributes from a discovery
        /// </summary>
        /// <param name="discoveryName"></param>
        /// <param name="forAttributes"></param>
        /// <returns></returns>
        public IReport GetDiscoveryReport(string discoveryName, string[] forAttributes)
        {
            // Because GetDiscovery falls back to a placeholder, an unknown name still yields a
            // row, filled with the placeholder's values.
            var disc = GetDiscovery(discoveryName);
            IDictionary<string, string> att = new Dictionary<string, string>();

            foreach (var attribute in forAttributes)
            {
                // The cases cover the same names as the PrettierAttributes keys. A name that is
                // not listed is left out of the row. An attribute added to PrettierAttributes also
                // needs a case here before it appears in reports.
                switch (attribute)
                {
                    case "FieldName":
                        att[attribute] = disc.FieldName;
                        break;
                    case "DiscoveryName":
                        att[attribute] = disc.DiscoveryName;
                        break;
                    case "CurrentActivityStatus":
                        att[attribute] = disc.CurrentActivityStatus;
                        break;
                    case "WellboreName":
                        att[attribute]= disc.WellboreName;
                        break;
                    case "CompanyName":
                        att[attribute] = disc.CompanyName;
                        break;
                    case "MainArea":
                        att[attribute] = disc.MainArea;
                        break;
                    case "OwnerKind":
                        att[attribute] = disc.OwnerKind;
                        break;
                    case "OwnerName":
                        att[attribute] = disc.OwnerName;
                        break;
                    case "HydrocarbonType":
                        att[attribute] = disc.HydrocarbonType;
                        break;
                    case "DateFromIncludedInField":
                        att[attribute] = disc.DateFromIncludedInField;
                        break;
                    case "Year":
                        att[attribute] = disc.Year.ToString();
                        break;
                    case "ResourcesIncludedInDiscoveryName":
                        att[attribute] = disc.ResourcesIncludedInDiscoveryName;
                        break;
                }
            }

            return new Report(att);
        }

        /// <summary>
        /// Get report of attributes from multiple discoveries
        /// </summary>
        /// <param name="discoveryNames"></param>
        /// <param name="forAttributes"></param>
        /// <returns></returns>
        public IReport GetDiscoveryReport(string[] discoveryNames, string[] forAttributes)
        {
            // Rows follow the order of discoveryNames. A sub-report is copied only when it has
            // exactly one row, and then only that row.
            IReport rep = new Report(discoveryNames.Length);
            foreach (var discoveryName in discoveryNames)
            {
                var r = GetDiscoveryReport(discoveryName, forAttributes);
                if (r.NumRows == 1)
                    rep.AddRow(r[0]);
            }

            return rep;
        }

    }
}
