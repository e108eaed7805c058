using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// The metadata of one wellbore as loaded from the cloud (welltops, litho-, chrono- and
    /// sequence stratigraphy, casings, cores, core photos, cuttings colours, por/perm, lithology,
    /// facies, environments), one object per record, looked up by type and source.
    /// </summary>
    public class WellMetadataCollection
    {
        private readonly string _wellboreName;
        private readonly Guid _contentId;
        private readonly List<IWellMetadataObject> _collection = new List<IWellMetadataObject>();
        private readonly List<Action> _pendingCallbacks = new List<Action>();
        private bool _isLoaded;

        /// <summary>True while a load runs.</summary>
        public readonly BoolWatchable IsLoading = new BoolWatchable();

        /// <summary>Every metadata object loaded, in the order the records came.</summary>
        public IEnumerable<IWellMetadataObject> Collection => _collection;

        public WellMetadataCollection(string wellboreName, Guid contentId)
        {
            _wellboreName = wellboreName;
            _contentId = contentId;
        }

        /// <summary>
        /// Loads the wellbore's metadata records and calls onLoaded when done (also when the load
        /// fails). With useCache, metadata loaded before is kept and onLoaded is called at once; a
        /// call while a load runs waits for that load.
        /// </summary>
        public void Load(Action onLoaded, bool useCache)
        {
            if (useCache && _isLoaded)
            {
                onLoaded?.Invoke();
                return;
            }
            if (onLoaded != null)
            {
                _pendingCallbacks.Add(onLoaded);
            }
            if (IsLoading.Value)
            {
                return;
            }
            IsLoading.Value = true;
            DataManagerFactory.GetWellsManager().GetWellMetadataFromCloud(_contentId, OnLoaded, () => Finish());
        }

        private void OnLoaded(List<WellMetadata> records)
        {
            _collection.Clear();
            foreach (WellMetadata record in records ?? new List<WellMetadata>())
            {
                IWellMetadataObject metadata = Create(record.TryGetType());
                if (metadata != null && metadata.SetData(record))
                {
                    _collection.Add(metadata);
                }
            }
            _isLoaded = true;
            Finish();
        }

        private void Finish()
        {
            Action[] callbacks = _pendingCallbacks.ToArray();
            _pendingCallbacks.Clear();
            IsLoading.Value = false;
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }

        private IWellMetadataObject Create(PlotItemType type)
        {
            switch (type)
            {
                case PlotItemType.Welltop: return new Welltops(_wellboreName);
                case PlotItemType.Casing: return new Casings();
                case PlotItemType.Core: return new Cores();
                case PlotItemType.CorePhoto: return new CorePhotos();
                case PlotItemType.Rgb: return new CuttingsRgbCollection();
                case PlotItemType.PorPerm: return new PorPerm();
                case PlotItemType.Chrono: return new ChronoStratigraphies();
                case PlotItemType.Litho: return new LithoStratigraphies();
                case PlotItemType.Sequence: return new SequenceStratigraphies();
                case PlotItemType.Lithology: return new LithologyItems();
                case PlotItemType.Facies: return new FaciesItems();
                case PlotItemType.Environments: return new EnvironmentItems();
                default: return null;
            }
        }

        /// <summary>Forgets the loaded metadata; the next Load asks the cloud again.</summary>
        public void ClearCache()
        {
            _collection.Clear();
            _isLoaded = false;
        }

        /// <summary>
        /// The first loaded object of type T from source; an empty source takes the first of type
        /// T. Null when there is none.
        /// </summary>
        private T Find<T>(string source) where T : class, IWellMetadataObject
        {
            IEnumerable<T> ofType = _collection.OfType<T>();
            return string.IsNullOrEmpty(source)
                ? ofType.FirstOrDefault()
                : ofType.FirstOrDefault(m => m.Source == source);
        }

        /// <summary>The metadata object that holds the plot source's data, or null.</summary>
        public IWellMetadataObject FindData(PlotSource source)
        {
            PlotItemType type = source.ItemType.GetParentType();
            return _collection.FirstOrDefault(m => m.Type == type && m.Source == source.FileData.Source);
        }

        // Each getter returns an empty object when the wellbore has no such data from the source,
        // so callers can read its collections without a null check.
        public Welltops GetWelltops(string source) => Find<Welltops>(source) ?? new Welltops(_wellboreName);
        public Casings GetCasings(string source) => Find<Casings>(source) ?? new Casings();
        public Cores GetCores(string source) => Find<Cores>(source) ?? new Cores();
        public CorePhotos GetCorePhotos(string source) => Find<CorePhotos>(source) ?? new CorePhotos();
        public CuttingsRgbCollection GetRgb(string source) => Find<CuttingsRgbCollection>(source) ?? new CuttingsRgbCollection();
        public ChronoStratigraphies GetChronostratigraphy(string source) => Find<ChronoStratigraphies>(source) ?? new ChronoStratigraphies();
        public LithoStratigraphies GetLithostratigraphy(string source) => Find<LithoStratigraphies>(source) ?? new LithoStratigraphies();
        public SequenceStratigraphies GetSequencestratigraphy(string source) => Find<SequenceStratigraphies>(source) ?? new SequenceStratigraphies();
        public LithologyItems GetLithology(string source) => Find<LithologyItems>(source) ?? new LithologyItems();
        public FaciesItems GetFacies(string source) => Find<FaciesItems>(source) ?? new FaciesItems();
        public EnvironmentItems GetEnvironments(string source) => Find<EnvironmentItems>(source) ?? new EnvironmentItems();

        /// <summary>
        /// The welltops (intervals) that a welltop plot source names: e.g. the formations of a
        /// welltop set, the stages of a chronostratigraphy. Empty when the source is not a welltop
        /// source, or when welltopSources is given and does not hold it.
        /// </summary>
        public IEnumerable<IWelltop> GetWelltopsBySource(PlotSource source, IEnumerable<PlotSource> welltopSources = null)
        {
            if (!StratigraphyExtensions.IsValidWelltopSource(source)
                || (welltopSources != null && !welltopSources.Contains(source)))
            {
                return Enumerable.Empty<IWelltop>();
            }
            string name = source.FileData.Source;
            PlotItemType itemType = source.ItemType;
            switch (itemType.GetParentType())
            {
                case PlotItemType.Welltop:
                    return GetWelltops(name).GetData(itemType).Cast<IWelltop>();
                case PlotItemType.Chrono:
                    return GetChronostratigraphy(name).GetData(itemType);
                case PlotItemType.Litho:
                    return GetLithostratigraphy(name).GetData(itemType);
                case PlotItemType.Sequence:
                    return GetSequencestratigraphy(name).GetData(itemType);
                case PlotItemType.Lithology:
                    return GetLithology(name).All;
                case PlotItemType.Facies:
                    return GetFacies(name).All;
                case PlotItemType.Environments:
                    return GetEnvironments(name).All;
                default:
                    return Enumerable.Empty<IWelltop>();
            }
        }

        /// <summary>
        /// The source's welltops split into their levels, keyed by level label (Groups and
        /// Formations; System, Series and Stage; 2nd, 3rd and 4th order), levels without intervals
        /// left out. Types without levels give one entry.
        /// </summary>
        public Dictionary<string, IEnumerable<IWelltop>> GetSortedWelltopsBySource(PlotSource source)
        {
            var result = new Dictionary<string, IEnumerable<IWelltop>>();
            void Add(string label, IEnumerable<IWelltop> welltops)
            {
                IWelltop[] items = welltops.ToArray();
                if (items.Length > 0)
                {
                    result[label] = items;
                }
            }

            if (!StratigraphyExtensions.IsValidWelltopSource(source))
            {
                return result;
            }
            string name = source.FileData.Source;
            switch (source.ItemType.GetParentType())
            {
                case PlotItemType.Welltop:
                    Welltops welltops = GetWelltops(name);
                    Add("Groups", welltops.Groups);
                    Add("Formations", welltops.Formations);
                    break;
                case PlotItemType.Chrono:
                    ChronoStratigraphies chrono = GetChronostratigraphy(name);
                    Add("System", chrono.System);
                    Add("Series", chrono.Series);
                    Add("Stage", chrono.Stage);
                    break;
                case PlotItemType.Litho:
                    LithoStratigraphies litho = GetLithostratigraphy(name);
                    Add("Groups", litho.Groups);
                    Add("Formations", litho.Formations);
                    break;
                case PlotItemType.Sequence:
                    SequenceStratigraphies sequence = GetSequencestratigraphy(name);
                    Add("2nd order", sequence.SecondOrder);
                    Add("3rd order", sequence.ThirdOrder);
                    Add("4th order", sequence.FourthOrder);
                    break;
                default:
                    Add(source.ItemType.ToString(), GetWelltopsBySource(source));
                    break;
            }
            return result;
        }

        /// <summary>True when the source holds a welltop with this name.</summary>
        public bool HasWelltop(PlotSource source, string welltopName)
        {
            return GetWelltopsBySource(source).Any(w => w.Name == welltopName);
        }
    }
}
