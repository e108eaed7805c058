using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Import
{
    /// <summary>
    /// The features of an import and how their attributes map onto the target data type's keys.
    /// Each imported feature gets one FeatureImportModel, kept across mappings.
    /// </summary>
    public class FeatureCollectionImportModel
    {
        /// <summary>
        /// Imported key to target key, one imported key per target key.
        /// </summary>
        private readonly Dictionary<string, string> _mapping = new Dictionary<string, string>();

        private bool _requireGeometry = true;

        /// <summary>
        /// The features as imported.
        /// </summary>
        public FeatureCollection ImportedCollection { get; }

        /// <summary>
        /// The attribute keys that every imported feature has, in first-seen order.
        /// </summary>
        public string[] ImportKeys { get; }

        /// <summary>
        /// True when some features have keys that others lack; those keys are left out of
        /// ImportKeys.
        /// </summary>
        public bool SkippedKeys { get; }

        /// <summary>
        /// The keys of the target data type; for types without a fixed key list, the imported keys.
        /// </summary>
        public string[] DataTypeKeys { get; private set; }

        /// <summary>
        /// Key groups the target data type maps by itself (prospect parameter groups); they get no
        /// mapping row.
        /// </summary>
        public string[] DataTypeAutoMapKeys { get; private set; } = new string[0];

        /// <summary>
        /// One model per imported feature, in import order.
        /// </summary>
        public List<FeatureImportModel> RemappedFeatures { get; }

        /// <summary>
        /// Number of imported features.
        /// </summary>
        public int EntryCount => RemappedFeatures.Count;

        /// <summary>
        /// Number of features that are included and valid.
        /// </summary>
        public int IncludedEntryCount => RemappedFeatures.Count(f => f.Include.Value && f.IsValid);

        public FeatureCollectionImportModel(FeatureCollection importedCollection)
        {
            ImportedCollection = importedCollection ?? new FeatureCollection();
            var features = ImportedCollection.Features;

            var allKeys = features.SelectMany(f => f.Properties.Keys).Distinct().ToArray();
            ImportKeys = allKeys.Where(k => features.All(f => f.Properties.ContainsKey(k))).ToArray();
            SkippedKeys = ImportKeys.Length < allKeys.Length;
            DataTypeKeys = ImportKeys;

            RemappedFeatures = features.Select(f => new FeatureImportModel(f)).ToList();
        }

        /// <summary>
        /// Sets the target data type and its keys, and drops the mapping made for the previous
        /// type. With requireGeometry, features without a geometry get an error.
        /// </summary>
        public void SetDataType(DataType dataType, bool requireGeometry = true)
        {
            _requireGeometry = requireGeometry;
            _mapping.Clear();
            switch (dataType)
            {
                case DataType.Prospect:
                case DataType.ProspectCandidate:
                case DataType.LeadCandidate:
                    var prospectManager = DataManagerFactory.GetProspectManager();
                    DataTypeKeys = prospectManager.GetProspectKeys;
                    DataTypeAutoMapKeys = prospectManager.GetProspectAutoMapKeys;
                    break;
                case DataType.Application:
                    DataTypeKeys = DataManagerFactory.GetApplicationManager().GetApplicationAreaKeys;
                    DataTypeAutoMapKeys = new string[0];
                    break;
                default:
                    DataTypeKeys = ImportKeys;
                    DataTypeAutoMapKeys = new string[0];
                    break;
            }
        }

        /// <summary>
        /// Maps the imported key fromKey onto the target key toKey, replacing fromKey's earlier
        /// target and any other key mapped onto toKey. An empty toKey unmaps fromKey. A toKey that
        /// is not a target key (such as a fresh id for ContentId) leaves fromKey out of the result.
        /// </summary>
        public void MapAttributes(string fromKey, string toKey)
        {
            if (string.IsNullOrEmpty(fromKey))
            {
                return;
            }
            _mapping.Remove(fromKey);
            if (string.IsNullOrEmpty(toKey))
            {
                return;
            }
            foreach (var other in _mapping.Where(m => m.Value == toKey).Select(m => m.Key).ToArray())
            {
                _mapping.Remove(other);
            }
            _mapping[fromKey] = toKey;
        }

        /// <summary>
        /// Keeps only the mappings whose target is among mappedKeys, the targets the mapping rows
        /// show now.
        /// </summary>
        public void UpdateMappedKeys(string[] mappedKeys)
        {
            var keep = new HashSet<string>(mappedKeys ?? new string[0]);
            foreach (var stale in _mapping.Where(m => !keep.Contains(m.Value)).Select(m => m.Key).ToArray())
            {
                _mapping.Remove(stale);
            }
        }

        /// <summary>
        /// Rebuilds every feature's attributes from the mapping (target key takes the imported
        /// key's value) and checks each feature again.
        /// </summary>
        public void ApplyMapping()
        {
            var targetKeys = new HashSet<string>(DataTypeKeys ?? new string[0]);
            for (var i = 0; i < RemappedFeatures.Count; i++)
            {
                var source = ImportedCollection.Features[i];
                var properties = new Dictionary<string, object>();
                foreach (var map in _mapping)
                {
                    if (targetKeys.Contains(map.Value) && source.Properties.TryGetValue(map.Key, out var value))
                    {
                        properties[map.Value] = value;
                    }
                }

                var model = RemappedFeatures[i];
                model.SetFeature(new Feature(source.Geometry, properties, source.Id));
                model.SetError(_requireGeometry && source.Geometry == null ? "The feature has no geometry." : string.Empty);
            }
        }

        /// <summary>
        /// The mapped features that are included and valid, to upload.
        /// </summary>
        public FeatureCollection GetMappedCollection()
        {
            return new FeatureCollection(RemappedFeatures
                .Where(f => f.Include.Value && f.IsValid && f.Feature != null)
                .Select(f => f.Feature)
                .ToList());
        }
    }
}
