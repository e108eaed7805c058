using System;
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Import
{
    /// <summary>
    /// One feature of an import as the preview shows it: the feature after attribute mapping, its
    /// editable name, whether it is included, its error and its upload.
    /// </summary>
    public class FeatureImportModel
    {
        private const string NameKey = "Name";
        private const string ContentIdKey = "ContentId";

        /// <summary>
        /// The ContentId the feature was imported with, if it had a valid one.
        /// </summary>
        private readonly Guid? _sourceId;

        /// <summary>
        /// Raised when any feature is included or excluded, so counters can refresh.
        /// </summary>
        public static event Action OnAnyIncludeChanged;

        /// <summary>
        /// The feature with its mapped attributes.
        /// </summary>
        public Feature Feature { get; private set; }

        /// <summary>
        /// The content id the feature is uploaded with: its own ContentId when it has a valid one,
        /// otherwise a new id written into the feature.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// The feature's name; changing it renames the feature.
        /// </summary>
        public StringWatchable Name { get; } = new StringWatchable(string.Empty);

        /// <summary>
        /// Whether the feature is to be uploaded.
        /// </summary>
        public BoolWatchable Include { get; } = new BoolWatchable(true);

        /// <summary>
        /// How the preview row is shown.
        /// </summary>
        public SWatchable<PreviewState> PreviewState { get; } = new SWatchable<PreviewState>(Import.PreviewState.None);

        /// <summary>
        /// Why the feature cannot be imported; empty when it can.
        /// </summary>
        public StringWatchable Error { get; } = new StringWatchable(string.Empty);

        /// <summary>
        /// The upload of this feature, once the import has started.
        /// </summary>
        public Watchable<FeatureImportLoader> Loader { get; } = new Watchable<FeatureImportLoader>();

        /// <summary>
        /// Set when another included feature, or an existing profile, has the same name.
        /// </summary>
        public BoolWatchable ProfileNameExist { get; } = new BoolWatchable();

        /// <summary>
        /// Set when the name is empty.
        /// </summary>
        public bool IsProfileNameEmpty { get; set; }

        /// <summary>
        /// Set once the feature's upload has ended.
        /// </summary>
        public BoolWatchable FeatureLoaded { get; } = new BoolWatchable();

        /// <summary>
        /// True when the feature has no error.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(Error.Value);

        /// <summary>
        /// True when the feature has a geometry.
        /// </summary>
        public bool ContainsGeometry => Feature?.Geometry != null;

        public FeatureImportModel(Feature feature)
        {
            _sourceId = ReadContentId(feature);
            Id = _sourceId ?? Guid.NewGuid();
            SetFeature(feature == null ? null : new Feature(feature.Geometry, new Dictionary<string, object>(feature.Properties), feature.Id));
            Include.OnChanged += _ => OnAnyIncludeChanged?.Invoke();
            Name.OnChanged += WriteName;
        }

        /// <summary>
        /// Replaces the mapped feature. The id stays, unless the mapping dropped the imported
        /// ContentId (a new id is made once then) or carries a ContentId of its own; the feature's
        /// ContentId is set to the id. The name is taken from the feature unless one was given.
        /// </summary>
        internal void SetFeature(Feature feature)
        {
            Feature = feature;
            if (feature == null)
            {
                return;
            }
            var mappedId = ReadContentId(feature);
            if (mappedId.HasValue)
            {
                Id = mappedId.Value;
            }
            else if (_sourceId.HasValue && Id == _sourceId.Value)
            {
                Id = Guid.NewGuid();
            }
            feature.Properties[ContentIdKey] = Id.ToString();
            if (string.IsNullOrEmpty(Name.Value))
            {
                Name.SetValueWithoutNotify(feature.Properties.TryGetValue(NameKey, out var name) && name != null
                    ? name.ToString()
                    : string.Empty);
            }
            else
            {
                feature.Properties[NameKey] = Name.Value;
            }
        }

        /// <summary>
        /// Sets the error shown for the feature; an error excludes it.
        /// </summary>
        internal void SetError(string error)
        {
            Error.Value = error ?? string.Empty;
            if (!IsValid)
            {
                Include.Value = false;
            }
        }

        private void WriteName(string name)
        {
            if (Feature != null)
            {
                Feature.Properties[NameKey] = name;
            }
        }

        private static Guid? ReadContentId(Feature feature)
        {
            if (feature != null && feature.Properties.TryGetValue(ContentIdKey, out var value) && value != null
                && Guid.TryParse(value.ToString(), out var id) && id != Guid.Empty)
            {
                return id;
            }
            return null;
        }
    }
}
