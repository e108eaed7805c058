/*
 * Wraps one GeoJSON feature as an abstract map object that the presentation layer shows, filters,
 * selects, sorts and edits. Visibility comes from chains of watchable flags. Layer, filter, tag,
 * edit-mode and override inputs feed IsActive, and IsActive plus the filter, cluster and zoom
 * inputs feed CanGetVisualizer, each change pushed on by listeners wired in the constructor and
 * SetLayer. Context-menu rows combine fixed core and tag rows, rows that depend on layer and type,
 * and rows that wait for data-source permissions; OnOptionsRefreshed is raised only when no
 * rebuild is running. Attachments and info-panel views are fetched by web searches keyed on
 * ContentId, and the box, radius and lasso selection tests run on the feature's raw positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using EGIS.ShapeFileLib;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.utils;
using Dorvorio.Models;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.Permissions;
using Dorvorio.Models.Media;
using Dorvorio.Pres.Clusters;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData.Licence;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic.Scriptable;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Surfaces;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using Newtonsoft.Json;
using UnityEngine;
using SubLayer = Dorvorio.Pres.Layers.SubLayer;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MapObjects
{
    /// <summary>
    /// Subclasses supply DataType and the world-space hit test; the base class owns naming, state
    /// flags, menu options, attachments, info-panel loading, selection geometry and name ordering.
    /// Construct it with a feature that holds Name, ContentId and ContentType properties and with a
    /// non-null layer. Call Dispose to detach its listeners from the layer and the content manager.
    /// </summary>
    public abstract class MapObject : IMapObjectIdentifier, IContentReference, IComparer<IMapObjectIdentifier>, IComparable<IMapObjectIdentifier>,
        IClickable, IDisposable, IPermissionObject, IComparer<MapObject>, IComparable<MapObject>
    {
        /// <summary>
        /// Picks which attribute-table row RefreshOptions offers: Add gives "Add to attribute
        /// table" and Remove gives "Remove from table".
        /// </summary>
        public enum AttributeTableState
        {
            Add = 0,
            Remove = 1,
        }

        /// <summary>
        /// Visual state set by SetHighlightFadeStates when the highlight-fade preference is on.
        /// Objects that match are highlighted and those that miss are faded, instead of being
        /// hidden.
        /// </summary>
        public enum HighlightFadeState
        {
            None = 0,
            Highlight = 1,
            Fade = 2,
        }

        /// <summary>
        /// Chooses how RefreshActive computes IsActive. None combines the layer, filter and
        /// edit-mode flags, Custom uses the inverse of the toggled _isOverridden flag, and
        /// Secondary and Hidden copy the tag-driven flag.
        /// </summary>
        public enum OverrideStateType
        {
            None = 0,
            Custom = 1,
            Secondary = 2,
            /// <summary>Hidden by a tag in the tags' Hidden mode; follows the tags like Secondary.</summary>
            Hidden = 3,
        }

        /// <summary>
        /// Raised by OnGotAllAttachments with the document references; it gets an empty array when
        /// the search fails.
        /// </summary>
        public event Action<DocumentReferenceFull[]> OnGotDocuments;
        /// <summary>
        /// Raised right after OnGotDocuments with the references whose names have an approved data
        /// extension.
        /// </summary>
        public event Action<DocumentReferenceFull[]> OnGotDataFiles;
        /// <summary>
        /// Raised last of the three with the references whose extension is an image extension.
        /// </summary>
        public event Action<DocumentReferenceFull[]> OnGotImages;

        /// <summary>
        /// Raised when the portfolio manager returns the production profiles that
        /// TryLoadAllAttachments requested, grouped by profile set.
        /// </summary>
        public event Action<Dictionary<ProfileSet, ProductionProfile[]>> OnGotProductionProfiles;

        // Notification public actions
        public Action OnMeshDataCreated;
        /// <summary>
        /// The constructor hooks AssignCreationOrder here, so invoking this reads CreationOrder
        /// from the layer at that moment.
        /// </summary>
        public Action OnAssignedToLayer;

        public readonly BoolWatchable IsInInspectView = new BoolWatchable();

        public PermissionLoader PermissionLoader { get; }
        /// <summary>
        /// Set by subclasses. A non-null value makes HasInspectView true and adds the "Well view"
        /// row, but only if it is set by the time the base constructor builds the core options.
        /// </summary>
        public Action EnterInspectView { get; protected set; }
        public bool HasInspectView => EnterInspectView != null;

        // Reference interface implementation
        public string ReferenceContentType => ContentType;
        public Guid ReferenceContentId => ContentId;
        public string ReferenceDataType => DataType.ToString();
        /// <summary>
        /// The explicit implementation returns the enum itself; the public property of the same
        /// name returns its string form.
        /// </summary>
        DataType IContentReference.ReferenceDataType => DataType;
        public string ReferenceContentName => NameRef;

        /// <summary>
        /// Shared by all instances. An object is added when its IsHighlighted changes to true and
        /// removed when it changes to false.
        /// </summary>
        private static readonly List<MapObject> _highlightedMapObjects = new List<MapObject>();

        public static IEnumerable<MapObject> HighlightedMapObjects => _highlightedMapObjects;

        /// <summary>
        /// Shared empty array for callers that need a MapObject collection with no items.
        /// </summary>
        public static readonly MapObject[] EmptyCollection = Array.Empty<MapObject>();

        public Guid ContentId { get; }
        public string ContentType { get; }

        #region Naming
        /// <summary>
        /// The UpdateName listener copies every change into the feature's "Name" property, so the
        /// feature carries the displayed name.
        /// </summary>
        public readonly Watchable<string> Name = new Watchable<string>();

        public string NameRef => Name.Value;

        /// <summary>
        /// Keys into GeoJSON feature properties; the constructor reads Name, ContentId and
        /// ContentType through them.
        /// </summary>
        public static class PropertyKeys
        {
            public const string ContentType = "ContentType";
            public const string ContentId = "ContentId";
            public const string Name = "Name";
            public const string DataType = "DataType";
            public const string UtmPosition = "UtmPosition";
            public const string GeodeticDatum = "GeodeticDatum";
            public const string Domain = "Domain";
            public const string SurfaceCoordinateUtilities = "SurfaceCoordinateUtilities";
            public const string Path = "Path";

            /// <summary>
            /// Throws when the feature lacks a ContentId property or when its text does not parse
            /// as a Guid.
            /// </summary>
            public static Guid GetId(Feature feature)
            {
                return Guid.Parse(feature.Properties[ContentId].ToString());
            }

            /// <summary>
            /// Throws when the feature lacks a Name property.
            /// </summary>
            public static string GetName(Feature feature)
            {
                return feature.Properties[Name].ToString();
            }
        }
        #endregion
        public abstract DataType DataType { get; }
        public GeoType GeoType { get; }

        public abstract bool IntersectsGeo(Vector2 worldPosition, float pointSize);

        /// <summary>
        /// Objects of the generic MapObject data type get the icon for their geometry type; every
        /// other data type uses its own icon.
        /// </summary>
        public virtual Sprite Sprite => DataType != DataType.MapObject ? DataType.Sprite() : GeoType.Sprite();

        #region Options

        public bool HasOptions => true;

        /// <summary>
        /// Only prospects, fields and discoveries request production profiles in
        /// TryLoadAllAttachments.
        /// </summary>
        public bool HasProductionProfile => DataType
            is DataType.Prospect
            or DataType.Field
            or DataType.Discovery;

        // Fields used for populating the menu options.
        private readonly IMenuRow[] _coreOptions;
        /// <summary>
        /// _coreOptions and _standardMenuOptions are built once in the constructor. _options is
        /// rebuilt by RefreshOptions, and _permissionDependentOptions by the permission callback in
        /// RefreshPermissionDependentOptions.
        /// </summary>
        private readonly IMenuRow[] _standardMenuOptions;
        private readonly List<IMenuRow> _options = new List<IMenuRow>();
        private readonly List<IMenuRow> _permissionDependentOptions = new List<IMenuRow>();
        /// <summary>
        /// RefreshOptions sets this for generic polygons, and the permission callback sets it for
        /// admins; GetOptions appends the Delete row while it is true.
        /// </summary>
        private bool _canDelete;

        public Action OnOptionsRefreshed;
        /// <summary>
        /// These two flags are raised while a rebuild runs, so TryCallOptionsRefresh does not
        /// announce a half-built menu.
        /// </summary>
        private bool _isRefreshingOptions;
        private bool _isRefreshingPermissionOptions;
        /// <summary>
        /// Holds the listener currently attached to the prospect's P10/P90 visibility, so the next
        /// permission refresh can unsubscribe it before adding a new one.
        /// </summary>
        private Action<bool> _toggleActionP10P90;

        /// <summary>
        /// Read only by RefreshOptions, so a change shows in the menu after the next RefreshOptions
        /// call.
        /// </summary>
        public AttributeTableState AttTableState;

        /// <summary>
        /// Deleting from this menu shows a confirmation anchored at deleteAreYouSureTarget, with
        /// DeleteData as the confirm action, instead of deleting at once.
        /// </summary>
        public IMenuRow[] GetOptions(bool includeCoreOptions, RectTransform deleteAreYouSureTarget)
        {
            return GetOptions(includeCoreOptions, (delete) =>
            {
                UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(deleteAreYouSureTarget, delete, "Delete", "Cancel", "", 125f);
            });
        }

        /// <summary>
        /// Rows come in this order: the core rows and a separator when requested, then the tags
        /// submenu, the type-dependent rows, the permission rows, and Delete last when allowed. The
        /// Delete row hands DeleteData to deleteUiHandler, which decides whether and when to call
        /// it.
        /// </summary>
        public IMenuRow[] GetOptions(bool includeCoreOptions, Action<Action> deleteUiHandler)
        {
            // ToArray runs the iterator now, so the result holds the option lists as they are at
            // this call.
            return GetMenuRows().ToArray();

            IEnumerable<IMenuRow> GetMenuRows()
            {
                if (includeCoreOptions)
                {
                    foreach (var row in _coreOptions) yield return row;

                    yield return new MenuRowSpacing(SpacingType.SeparatorLine);
                }

                foreach (var row in _standardMenuOptions) yield return row;
                foreach (var row in _options) yield return row;
                foreach (var row in _permissionDependentOptions) yield return row;


                if (_canDelete)
                    yield return new LabeledAction("Delete", LocalApplicationSettings.UiIcons.Delete,
                        () => { deleteUiHandler.Invoke(DeleteData); });
            }
        }

        /// <summary>
        /// Called when the tags submenu opens; any popup that is not a TagsControllerPopup is
        /// ignored.
        /// </summary>
        private void SetDataValuesForTagsPopup(PopupPanel popupPanel)
        {
            if (popupPanel is not TagsControllerPopup tagsControllerPopup)
            {
                return;
            }

            tagsControllerPopup.PreferredAlignment = Alignment.Right;
            tagsControllerPopup.SetMapObject(this);
        }

        /// <summary>
        /// OnOptionsRefreshed fires only when neither RefreshOptions nor the permission callback is
        /// mid-rebuild; each of them calls this again after clearing its own flag.
        /// </summary>
        private void TryCallOptionsRefresh()
        {
            if (_isRefreshingOptions || _isRefreshingPermissionOptions)
            {
                return;
            }

            OnOptionsRefreshed?.Invoke();
        }
        #endregion
         
        #region Geometry
        public bool HasValidGeometry { get; private set; }
        public Feature Feature { get; private set; }
        /// <summary>
        /// Listener on Name that writes straight into the feature's properties, so Feature must be
        /// set before Name changes.
        /// </summary>
        private void UpdateName(string newName)
        {
            Feature.Properties["Name"] = newName;
        }
        
        private BoundingBox _boundingBox;
        /// <summary>
        /// Built lazily from Feature on first read unless a value was assigned; the constructor
        /// also queues creation through BoundingBoxFactory.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                if (_boundingBox != null)
                {
                    return _boundingBox;
                }

                return AssignBoundingBox();
            }
            set { _boundingBox = value; }
        }

        /// <summary>
        /// Returns the cached box when there is one; otherwise builds one from the current Feature
        /// and caches it.
        /// </summary>
        public BoundingBox AssignBoundingBox()
        {
            if (_boundingBox != null)
            {
                return _boundingBox;
            }

            _boundingBox = new BoundingBox(Feature);
            return _boundingBox;
        }

        /// <summary>
        /// Replaces only the geometry and keeps the feature's properties and id. The bounding box
        /// is rebuilt before OnGeometryUpdated and OnGeometryUpdatedRef are raised, so listeners
        /// already see the new extent.
        /// </summary>
        public void UpdateGeometry(IGeometryObject geo)
        {
            Feature = new Feature(geo, Feature.Properties, Feature.Id);
            // Feature was just created, so validity here rests on the geometry check alone.
            HasValidGeometry = Feature is not null && Feature.Geometry.HasValidGeometry();

            _boundingBox = new BoundingBox(Feature);
            OnGeometryUpdated?.Invoke();
            OnGeometryUpdatedRef?.Invoke(this);
        }


        public Action OnGeometryUpdated;
        public Action<MapObject> OnGeometryUpdatedRef;
        #endregion

        public MapObject Reference => this;

        /// <summary>
        /// Always succeeds, since the object is its own reference.
        /// </summary>
        public bool TryRefreshReference()
        {
            return true;
        }

        #region Layers


        public Dorvorio.Pres.Layers.SubLayer Layer { get; private set; }
        #endregion
        #region Managers
        /// <summary>
        /// AssignCreationOrder fills this from a MapObjectSubLayer; any other layer type gives 0.
        /// </summary>
        public int CreationOrder { get; private set; }
        /// <summary>
        /// Set through SetClusterVisibility. While it is null, a clustered point is not visible by
        /// clusters.
        /// </summary>
        private ClusterVisibility _clusterVisibility;
        #endregion



        #region Position
        /// <summary>
        /// Recomputed on every read from the camera's current view type.
        /// </summary>
        public Vector3 ActiveWorldPosition => GetActiveWorldPosition();

        private Vector3 GetActiveWorldPosition()
        {
            return GetWorldPosition(CameraManager.Instance.CurrentViewType);
        }

        /// <summary>
        /// Only the map view has a position, found by projecting the bounding box's lat/lon
        /// coordinate to world space; the wellbore view and every other view give the origin.
        /// </summary>
        private Vector3 GetWorldPosition(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Map:
                    return MapManager.Instance.GeoToWorldPosition(BoundingBox.LatLonCoordinate.ToVector2D());
                case ViewType.Wellbore:
                    return Vector3.zero;
                default:
                    return Vector3.zero;
            }
        }
        #endregion

        #region ColorableAttributes
        public Dictionary<string, object> ColorableAttributeDict { get; set; }
        public Watchable<string> ActiveAttribute { get; set; }

        #endregion

        #region FilteringAndActiveStates

        #region Active

        /// <summary>
        /// Final answer on whether the object may have a visualizer. RefreshCanGetVisualizer
        /// recomputes it from the flags below.
        /// </summary>
        public readonly BoolWatchable CanGetVisualizer;
        public readonly BoolWatchable CanGetVisualizerByClusters;
        public readonly BoolWatchable CanGetVisualizerByZoom;
        public readonly BoolWatchable CanGetVisualizerByFilter;
        /// <summary>
        /// Maps each filter id to whether this object last matched it. IsActiveByFilters is true
        /// only when every value is true, and an empty map counts as active.
        /// </summary>
        private readonly Dictionary<Guid, bool> _filterMatchDict;

        public readonly SWatchable<OverrideStateType> IsActiveOverrideState = new SWatchable<OverrideStateType>(OverrideStateType.None);
        /// <summary>
        /// ToggleOverrideState flips this, and RefreshActive reads it in Custom mode, where
        /// IsActive is its inverse.
        /// </summary>
        private bool _isOverridden;

        public readonly SWatchable<HighlightFadeState> WatchableHighlightFadeState = new SWatchable<HighlightFadeState>(HighlightFadeState.None);
        public readonly BoolWatchable IsActive = new BoolWatchable(true);
        public readonly BoolWatchable IsActiveByLayer = new BoolWatchable(true);
        public readonly BoolWatchable IsActiveByFilters = new BoolWatchable(true);
        /// <summary>
        /// Starts false and affects IsActive only while the override state is Secondary or Hidden.
        /// </summary>
        private readonly BoolWatchable _isActiveByTags = new BoolWatchable(false);
        /// <summary>
        /// Protected so subclasses can set it; RefreshActive's default case requires it together
        /// with the layer and filter flags.
        /// </summary>
        protected readonly BoolWatchable IsActiveByEditMode = new BoolWatchable(true);

        public readonly BoolWatchable IsHovered = new BoolWatchable();
        public readonly BoolWatchable IsSelected = new BoolWatchable();
        public readonly BoolWatchable IsRemoved = new BoolWatchable();
        public readonly BoolWatchable IsFaded = new BoolWatchable();
        public readonly BoolWatchable IsHighlighted = new BoolWatchable();
        public readonly Watchable<BelnezaPanel.stratigraphyWellbore> showStratigraphy = new Watchable<BelnezaPanel.stratigraphyWellbore>();

        /// <summary>
        /// Three rules apply. Under any override, the visualizer follows IsActive alone. With the
        /// highlight-fade preference off, IsActive and the filter, cluster and zoom flags must all
        /// be true. With it on, IsActive is skipped and the layer flag takes its place, so an
        /// object that misses the filters can still be drawn faded. Example: no override,
        /// preference off, IsActive true and zoom false give false.
        /// </summary>
        private void RefreshCanGetVisualizer()
        {
            if (IsActiveOverrideState.Value != OverrideStateType.None)
            {
                CanGetVisualizer.Value = IsActive.Value;
                return;
            }

            if (!ApplicationSettings.UserPreferences.HighlightFadeMapObjects)
            {
                CanGetVisualizer.Value = IsActive.Value && CanGetVisualizerByFilter.Value && CanGetVisualizerByClusters.Value && CanGetVisualizerByZoom.Value;
                return;
            }

            CanGetVisualizer.Value = CanGetVisualizerByFilter.Value && CanGetVisualizerByClusters.Value && CanGetVisualizerByZoom.Value && IsActiveByLayer.Value;
        }

        /// <summary>
        /// Needs Layer to be set; SetLayer calls it, and so does every change of the layer's zoom
        /// visibility.
        /// </summary>
        private void RefreshCanGetVisualizerByZoom()
        {
            CanGetVisualizerByZoom.Value = Layer.IsVisibleByZoom.Value;
        }

        /// <summary>
        /// Only points can be hidden by clustering. A point passes when clustering is off, when its
        /// layer does not use clusters, or when its assigned cluster reports visible. With a null
        /// Layer the layer term is false, so the result rests on the other terms.
        /// </summary>
        private void RefreshCanGetVisualizerByClusters()
        {
            CanGetVisualizerByClusters.Value = GeoType != GeoType.Point
                || !ClusterRenderer.ClustersOn
                || Layer?.Settings.UseClusters == false
                || _clusterVisibility != null && _clusterVisibility.IsVisible.Value;
        }

        /// <summary>
        /// The override branches set IsActive from their own input, and the IsActive listener then
        /// refreshes the visualizer. The default branch also calls RefreshCanGetVisualizer
        /// directly, so the visualizer is recomputed even when IsActive keeps its value.
        /// </summary>
        private void RefreshActive()
        {
            switch (IsActiveOverrideState.Value)
            {
                case OverrideStateType.Custom:
                    IsActive.Value = !_isOverridden;
                    break;
                case OverrideStateType.Secondary:
                case OverrideStateType.Hidden:
                    IsActive.Value = _isActiveByTags.Value;
                    break;
                default:
                    IsActive.Value = IsActiveByLayer.Value && IsActiveByFilters.Value && IsActiveByEditMode.Value;
                    RefreshCanGetVisualizer();
                    break;
            }
        }

        /// <summary>
        /// With the highlight-fade preference on, enabling a layer also reapplies highlight or
        /// fade, so the object shows the current filter result.
        /// </summary>
        private void RefreshActiveByLayer()
        {
            IsActiveByLayer.Value = Layer.IsEnabled.Value;
            if (ApplicationSettings.UserPreferences.HighlightFadeMapObjects && IsActiveByLayer.Value)
            {
                RefreshVisualization();
            }
        }

        /// <summary>
        /// All() over an empty map returns true, so an object with no registered filters is active
        /// by filters.
        /// </summary>
        private void RefreshActiveByFilter()
        {
            IsActiveByFilters.Value = _filterMatchDict.Values.All(x => x);
        }

        /// <summary>
        /// Anything that can be drawn is interactable. Apart from that, only objects under a
        /// Secondary override that are still active qualify.
        /// </summary>
        public bool IsInteractable()
        {
            if (CanGetVisualizer.Value)
            {
                return true;
            }

            return IsActiveOverrideState.Value == OverrideStateType.Secondary && IsActive.Value;
        }
        #endregion

        #endregion


        #region Public Methods

        /// <summary>
        /// Flips the custom flag and switches between Custom and None, so a second call returns the
        /// object to the normal rules.
        /// </summary>
        public void ToggleOverrideState()
        {
            _isOverridden = !_isOverridden;
            RefreshOverrideState(_isOverridden ? OverrideStateType.Custom : OverrideStateType.None);
        }
        
        /// <summary>
        /// The watchable is set first, so its listener runs RefreshActive before the custom layer's
        /// id set is updated. None clears the custom flag and drops the id, Custom and Secondary
        /// add the id, and Hidden leaves the set as it is. Only MapObjectSubLayer layers keep these
        /// ids.
        /// </summary>
        public void RefreshOverrideState(OverrideStateType overRideValue)
        {
            var customLayer = Layer as MapObjectSubLayer;
            
            IsActiveOverrideState.Value = overRideValue;

            switch (overRideValue)
            {
                case OverrideStateType.None:
                    _isOverridden = false;
                    if (customLayer != null && customLayer.MapObjectCustomOverrideIds.Contains(ContentId))
                    {
                        customLayer.MapObjectCustomOverrideIds.Remove(ContentId);
                    }
                    break;
                case OverrideStateType.Custom:
                    if (customLayer != null)
                    {
                        customLayer.MapObjectCustomOverrideIds.Add(ContentId);
                    }
                    break;
                case OverrideStateType.Secondary:
                    if (customLayer != null)
                    {
                        customLayer.MapObjectCustomOverrideIds.Add(ContentId);
                    }
                    break;
                default:
                    break;
            }
        }

        public OverrideStateType GetOverrideState => IsActiveOverrideState.Value;        
        
        /// <summary>
        /// Registers each id with a starting match of true.
        /// </summary>
        public void AddFilterIds(IEnumerable<Guid> filters)
        {
            foreach (var filterId in filters)
            {
                AddFilterId(filterId);
            }
        }

        /// <summary>
        /// Ids already present keep their stored match. No refresh follows, because adding a true
        /// entry cannot change whether all entries are true.
        /// </summary>
        public void AddFilterId(Guid filterId)
        {
            if (!_filterMatchDict.ContainsKey(filterId))
            {
                _filterMatchDict.Add(filterId, true);
            }
        }

        /// <summary>
        /// Removing a filter can make the object active again, so the flag is recomputed at once.
        /// </summary>
        public void RemoveFilterId(Guid filterId)
        {
            _filterMatchDict.Remove(filterId);
            RefreshActiveByFilter();
        }

        /// <summary>
        /// Keeps IsFaded, IsHighlighted and the combined watchable in step; at most one of the two
        /// flags is true.
        /// </summary>
        private void SetHighlightFadeStates(HighlightFadeState state)
        {
            switch (state)
            {
                case HighlightFadeState.Highlight:
                    IsFaded.Value = false;
                    IsHighlighted.Value = true;
                    WatchableHighlightFadeState.Value = HighlightFadeState.Highlight;
                    break;
                case HighlightFadeState.Fade:
                    IsFaded.Value = true;
                    IsHighlighted.Value = false;
                    WatchableHighlightFadeState.Value = HighlightFadeState.Fade;
                    break;
                default:
                    IsFaded.Value = false;
                    IsHighlighted.Value = false;
                    WatchableHighlightFadeState.Value = HighlightFadeState.None;
                    break;
            }
        }

        /// <summary>
        /// With the highlight-fade preference on, filters never hide the object. It is highlighted
        /// on a match or faded on a miss while some filter for its DataType is active, and plain
        /// otherwise. With the preference off, the match sets CanGetVisualizerByFilter directly.
        /// Highlight or fade here reflects this one filter, while IsActiveByFilters uses all stored
        /// matches.
        /// </summary>
        public void SetFilterMatch(Guid filterId, bool match)
        {
            if (ApplicationSettings.UserPreferences.HighlightFadeMapObjects)
            {
                if (GetFilterActiveStatus())
                {
                    SetHighlightFadeStates(match ? HighlightFadeState.Highlight : HighlightFadeState.Fade);
                }
                else
                {
                    SetHighlightFadeStates(HighlightFadeState.None);
                }

                CanGetVisualizerByFilter.Value = true;
            }
            else
            {
                SetHighlightFadeStates(HighlightFadeState.None);
                CanGetVisualizerByFilter.Value = match;
            }

            // Stored after the visual update. RefreshActiveByFilter may then fire
            // IsActiveByFilters' listeners, which include RefreshActive and RefreshVisualization.
            _filterMatchDict[filterId] = match;
            RefreshActiveByFilter();
            RefreshCanGetVisualizer();
        }

        /// <summary>
        /// True when FilterManager reports at least one active filter for this object's DataType.
        /// </summary>
        private bool GetFilterActiveStatus()
        {
            bool anyActive = false;
            if (FilterManager.Instance.GetActiveFilterCount(DataType) > 0)
            {
                anyActive = true;
            }

            return anyActive;
        }

        /// <summary>
        /// Works out highlight or fade from the combined IsActiveByFilters rather than from a
        /// single filter, and leaves the object plain when no filter for its DataType is active.
        /// Example: preference on, two active filters and one of them missed gives Fade.
        /// </summary>
        public void RefreshVisualization()
        {
            if (ApplicationSettings.UserPreferences.HighlightFadeMapObjects)
            {
                if (!GetFilterActiveStatus())
                {
                    SetHighlightFadeStates(HighlightFadeState.None);
                }
                else
                {
                    SetHighlightFadeStates(IsActiveByFilters.Value
                        ? HighlightFadeState.Highlight
                        : HighlightFadeState.Fade);
                }

                CanGetVisualizerByFilter.Value = true;
            }
            else
            {
                SetHighlightFadeStates(HighlightFadeState.None);
                if (IsFaded.Value)
                {
                    CanGetVisualizerByFilter.Value = false;
                }
                else if (IsHighlighted.Value)
                {
                    CanGetVisualizerByFilter.Value = true;
                }
            }


            RefreshCanGetVisualizer();
        }

        /// <summary>
        /// Asks TagsManager to re-evaluate this object's tag visibility.
        /// </summary>
        private void RefreshActiveByTags()
        {
            TagsManager.Instance.UpdateTagVisibility(this);
        }

        /// <summary>
        /// Changes IsActive only while the override state is Secondary or Hidden, through the
        /// listener wired in the constructor.
        /// </summary>
        public void SetActiveByTags(bool active)
        {
            _isActiveByTags.Value = active;
        }

        /// <summary>
        /// Runs the check once, now, and takes its answer as the active state.
        /// </summary>
        public void SetActiveByTags(Func<bool> isActive)
        {
            SetActiveByTags(isActive());
        }
        #endregion

        #region Attachments and files
        #region Callbacks
        /// <summary>
        /// Finds the document references attached to contentId by searching for DocRef content
        /// whose ReferenceContentId matches; the raw response goes to onComplete.
        /// </summary>
        public static void LoadAttachments(Guid contentId, OnRequestFinishedDelegate onComplete)
        {
            var filter = new SearchFilterDto(new[]
            {
                new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.DocRef),
                new QueryParameterDto("AND", "ReferenceContentId", "=", contentId),
            });

            SessionManager.Instance.WebClient.Search(filter, onComplete);
        }

        /// <summary>
        /// Data-change and property listeners run before the content manager recomputes this
        /// object's colour attribute value for its layer.
        /// </summary>
        public void NotifyDataChange()
        {
            OnDataChange?.Invoke();
            OnPropertiesUpdated?.Invoke();
            ContentManager.Instance.GetColorAttrValForSingleMapObject((Layer as MapObjectSubLayer), this);
        }

        public Action OnPropertiesUpdated;
        public Action OnDataChange;
#endregion

        #region Attachments and production profiles
        /// <summary>
        /// True from TryLoadAllAttachments until OnGotAllAttachments has raised its events.
        /// </summary>
        public readonly BoolWatchable IsLoadingAttachments = new BoolWatchable();
        public readonly BoolWatchable IsLoadingProductionProfiles = new BoolWatchable();

        // used for checking if any attachments or rows are being uploaded
        public readonly BoolWatchable IsUploadingDocument = new BoolWatchable();
        public readonly BoolWatchable IsUploadingData = new BoolWatchable();
        public readonly BoolWatchable IsUploadingImage = new BoolWatchable();
        public readonly BoolWatchable IsUploadingProductionProfile = new BoolWatchable();
        public Action OnFinishedUploadingAny;

        private bool _queuedReloadAttachments;

        /// <summary>
        /// Clears the document, data and production-profile upload flags, notifies listeners, then
        /// reloads attachments so the new upload appears.
        /// </summary>
        public void FinishUpload()
        {
            IsUploadingDocument.Value = false;
            IsUploadingData.Value = false;
            IsUploadingProductionProfile.Value = false;

            OnFinishedUploadingAny?.Invoke();

            TryLoadAllAttachments();
        }

        /// <summary>
        /// Attachment requests never overlap. A call made during a load sets one queued flag, so
        /// any number of calls during one load lead to a single follow-up fetch. Production
        /// profiles, for the three data types that have them, are fetched alongside under their own
        /// loading flag.
        /// </summary>
        public void TryLoadAllAttachments()
        {
            if (IsLoadingAttachments.Value)
            {
                _queuedReloadAttachments = true;
                return;
            }

            IsLoadingAttachments.Value = true;

            if (HasProductionProfile)
            {
                IsLoadingProductionProfiles.Value = true;
                DataManagerFactory.GetPortfolioManager().GetProductionProfileAndSetForMapObject(this, OnGotAllProductionProfiles);
            }

            LoadAttachments(ContentId, OnGotAllAttachments);
        }

        private void OnGotAllProductionProfiles(Dictionary<ProfileSet, ProductionProfile[]> onComplete)
        {
            OnGotProductionProfiles?.Invoke(onComplete);
            IsLoadingProductionProfiles.Value = false;
        }

        /// <summary>
        /// Splits the returned references into data files (approved data extension on the name),
        /// images (image extension) and documents (the rest). On a failed response all three events
        /// still fire with empty arrays, so listeners can stop waiting.
        /// </summary>
        private void OnGotAllAttachments(HTTPRequest req, HTTPResponse res)
        {
            var docs = Array.Empty<DocumentReferenceFull>();
            var dataFiles = Array.Empty<DocumentReferenceFull>();
            var images = Array.Empty<DocumentReferenceFull>();

            if (res.IsNonNullAndSuccess())
            {
                var parsedData = JsonConvert.DeserializeObject<GetDocumentReferenceModel>(res.DataAsText);

                // Every search result is wrapped once, and the three lists below are all taken
                // from this one list.
                var documentReferenceFulls = parsedData.result.Select(x => new DocumentReferenceFull(x)).ToList();

                var parsedDataFiles = documentReferenceFulls.Where(x => x.Name.HasApprovedDataExtension()).ToArray();
                var parsedImages = documentReferenceFulls.Where(x => x.Extension.HasImageExtension()).ToArray();
                // Documents are the references in neither of the other lists; Except also yields
                // each remaining element only once.
                var parsedDocuments = documentReferenceFulls.Except(parsedDataFiles.Union(parsedImages)).ToArray();

                docs = parsedDocuments;
                dataFiles = parsedDataFiles;
                images = parsedImages;

                #region warning popups
                // Check for duplicate data and warn
                if (parsedDocuments.Length != docs.Length)
                {
                    string duplicateUrlDocsMsg = string.Join("\n", parsedDocuments.Except(docs).Select(duplicate => $"id: {duplicate.ContentId}, url: {duplicate.Url}"));
                    Debug.LogWarning($"MapObject.OnGotAllDocuments: found duplicate document urls:\n{duplicateUrlDocsMsg}");
                }

                if (parsedDataFiles.Length != dataFiles.Length)
                {
                    string duplicateUrlDatafilesMsg = string.Join("\n", parsedDataFiles.Except(dataFiles).Select(duplicate => $"id: {duplicate.ContentId}, url: {duplicate.Url}"));
                    Debug.LogWarning($"MapObject.OnGotAllDocuments: found duplicate data file urls:\n{duplicateUrlDatafilesMsg}");
                }
   
                if (parsedImages.Length != images.Length)
                {
                    string duplicateUrlImagesMsg = string.Join("\n", parsedImages.Except(images).Select(duplicate => $"id: {duplicate.ContentId}, url: {duplicate.Url}"));
                    Debug.LogWarning($"MapObject.OnGotAllDocuments: found duplicate image urls:\n{duplicateUrlImagesMsg}");

                }
                #endregion

            }

            // Raised in this order: documents, data files, images.
            OnGotDocuments?.Invoke(docs);
            OnGotDataFiles?.Invoke(dataFiles);
            OnGotImages?.Invoke(images);

            // Handlers of the events above run while the flag is still true, so any
            // TryLoadAllAttachments call they make is queued rather than started.
            IsLoadingAttachments.Value = false;

            // The follow-up fetch reloads attachments only, not production profiles.
            if (_queuedReloadAttachments)
            {
                _queuedReloadAttachments = false;
                LoadAttachments(ContentId, OnGotAllAttachments);
            }
        }

        #endregion
        #endregion

        #region Construct & Current State
        /// <summary>
        /// The watchables are created first because refresh methods later in this constructor read
        /// them. Property reads and parsing sit inside the try, so a missing Name, ContentId or
        /// ContentType property, or a bad id, is logged with the object's name before the exception
        /// is rethrown.
        /// </summary>
        protected MapObject(Feature f, SubLayer layer)
        {
            CanGetVisualizer = new BoolWatchable();
            CanGetVisualizerByClusters = new BoolWatchable(true);
            CanGetVisualizerByZoom = new BoolWatchable(true);
            CanGetVisualizerByFilter = new BoolWatchable(true);
            _filterMatchDict = new Dictionary<Guid, bool>();

            try
            {
                Name.Value = f.Properties[PropertyKeys.Name].ToString();
                ContentId = Guid.Parse(f.Properties[PropertyKeys.ContentId].ToString());
                ContentType = f.Properties[PropertyKeys.ContentType].ToString();
                
                // For the attribute-table check, a "Prospect" content type is paired with
                // "NpdProspect"; every other type is paired with its own ContentType. DataType is
                // read through the subclass override before the subclass constructor body runs.
                DataTypeContentKeyVal = ContentType == "Prospect" ? new KeyValuePair<DataType, string>(DataType, "NpdProspect") : new KeyValuePair<DataType, string>(DataType, ContentType);
                PermissionLoader = new PermissionLoader(ContentId, NameRef);

                GeoType = f.Geometry.GetGeoType();
                ColorableAttributeDict = new Dictionary<string, object>();
                ActiveAttribute = new Watchable<string>();
                Feature = f;
                HasValidGeometry = f is not null && f.Geometry.HasValidGeometry();
                // Bounding-box creation is queued instead of done here; the BoundingBox getter
                // builds one on demand if it is read first.
                BoundingBoxFactory.Instance.QueueInstantiation(this);

                // Listeners:
                Name.OnChanged += UpdateName;

                // Options
                _coreOptions = GetCoreOptions();
                // Built now, so the Zoom row's interactable state and the presence of the Well
                // view row reflect HasValidGeometry and EnterInspectView as they are during base
                // construction.
                _standardMenuOptions = GetStandardMenuOptions();
            }
            catch (Exception e)
            {
                PlatformSpecificCodeSwitcher.Log($"Stopped during MapObject constructor for object: {Name} with message: {e.Message}.", false);
                throw;
            }

            // Removed again in Dispose.
            ContentManager.Instance.OnLoadedDataSourcesUpdated += CheckDependencies;

            // These first values are computed before the listeners below are wired, so they do not
            // trigger RefreshActive.
            RefreshActiveByFilter();
            RefreshActiveByTags();

            // From here on, every input of IsActive triggers RefreshActive.
            IsActiveByLayer.OnValueChanged += RefreshActive;
            IsActiveByFilters.OnValueChanged += RefreshActive;
            _isActiveByTags.OnValueChanged += RefreshActive;
            IsActiveOverrideState.OnValueChanged += RefreshActive;
            IsActiveByEditMode.OnValueChanged += RefreshActive;

            CanGetVisualizerByZoom.OnValueChanged += RefreshCanGetVisualizer;
            IsActive.OnValueChanged += RefreshCanGetVisualizer;
            
            IsActiveByFilters.OnValueChanged += RefreshVisualization;

            // Removing before adding leaves a single AssignCreationOrder subscription.
            OnAssignedToLayer -= AssignCreationOrder;
            OnAssignedToLayer += AssignCreationOrder;

            // Cluster state matters only for points, so only points listen for cluster changes.
            if (GeoType == GeoType.Point)
            {
                RefreshCanGetVisualizerByClusters();
                CanGetVisualizerByClusters.OnValueChanged += RefreshCanGetVisualizer;
            }

            // Forces the first full computation now that the listeners exist; IsActiveByLayer
            // keeps its default of true until SetLayer below.
            RefreshActive();
            RefreshCanGetVisualizer();

            // Keeps the shared static list of highlighted objects in step with this object's
            // IsHighlighted flag.
            IsHighlighted.OnChanged += (isHighlighted) =>
            {
                if (isHighlighted)
                {
                    _highlightedMapObjects.Add(this);
                }
                else
                {
                    _highlightedMapObjects.Remove(this);
                }
            };

            // Attaches the layer listeners and builds the type-dependent and permission-dependent
            // options; it comes last because those refreshes read the state set above.
            SetLayer(layer);

            IMenuRow[] GetCoreOptions()
            {
                var style = ApplicationSettings.Theme.UiStyle;
                return GetCoreRows().ToArray();

                IEnumerable<IMenuRow> GetCoreRows()
                {
                    yield return new LabeledAction("Zoom to position", style.UiIcons.Position, ZoomTo) { IsInteractable = HasValidGeometry };
                    yield return new LabeledAction("Open info window", style.UiIcons.Info, OpenInfo);

                    if (HasInspectView)
                        yield return new LabeledAction("Well view", style.DataTypeIcons.Wellpath, EnterInspectView);
                }
            }

            // The tags submenu takes its popup from the main canvas and passes it this object
            // through SetDataValuesForTagsPopup.
            IMenuRow[] GetStandardMenuOptions()
            {
                var tagsIcon = ApplicationSettings.Theme.UiStyle.UiIcons.Tags;
                return new IMenuRow[]
                {
                    new SubMenu(
                        "Tags",
                        tagsIcon,
                        UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<TagsControllerPopup>,
                        SetDataValuesForTagsPopup)
                };
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to handle a feature's properties.
        /// </summary>
        public virtual void SetProperties(Feature feature)
        {
        }

        /// <summary>
        /// layer must not be null, since its watchables are read directly. Listeners on the
        /// previous layer are removed before the new ones are added, so a moved object does not
        /// react to two layers. The closing refreshes recompute active state, zoom and cluster
        /// visibility, and both option sets for the new layer.
        /// </summary>
        public void SetLayer(SubLayer layer)
        {
            if (Layer != null)
            {
                Layer.IsEnabled.OnValueChanged -= RefreshActiveByLayer;
                Layer.IsVisibleByZoom.OnValueChanged -= RefreshCanGetVisualizerByZoom;
                if (GeoType == GeoType.Point)
                {
                    Layer.Settings.WatchableUseClusters.OnValueChanged -= RefreshCanGetVisualizerByClusters;
                }
            }

            Layer = layer;
            layer.IsEnabled.OnValueChanged += RefreshActiveByLayer;
            layer.IsVisibleByZoom.OnValueChanged += RefreshCanGetVisualizerByZoom;
            if (GeoType == GeoType.Point)
            {
                layer.Settings.WatchableUseClusters.OnValueChanged += RefreshCanGetVisualizerByClusters;
            }

            RefreshActiveByLayer();
            RefreshCanGetVisualizerByZoom();
            RefreshCanGetVisualizerByClusters();
            RefreshOptions();
            RefreshPermissionDependentOptions();
        }

        /// <summary>
        /// The key is this object's DataType, and the value is the content-type name used by the
        /// attribute-table check in RefreshOptions.
        /// </summary>
        public KeyValuePair<DataType, string> DataTypeContentKeyVal;

        /// <summary>
        /// Nothing changes when the layer's parent content has no data source. Permissions arrive
        /// through a callback, possibly after this method returns, and the callback rebuilds the
        /// list from scratch; a null permission leaves the current rows in place.
        /// </summary>
        public void RefreshPermissionDependentOptions()
        {
            var dataSource = Layer.Parent.Content?.GetDataSource();

            if (dataSource == null)
            {
                return;
            }

            dataSource.PermissionLoader.GetPermissions(permission =>
            {
                if (permission == null)
                {
                    return;
                }

                // A callback that arrives while another is still rebuilding is dropped.
                if (_isRefreshingPermissionOptions)
                {
                    return;
                }

                _isRefreshingPermissionOptions = true;

                var iconSet = LocalApplicationSettings.UiIcons;

                _permissionDependentOptions.Clear();

                // Refreshable objects are prospects, and licences whose content type is
                // ApplicationArea; only they get layer change, shape editing and the data views.
                bool isRefreshable = DataType == DataType.Prospect || (DataType == DataType.Licence && ContentType == "ApplicationArea");
                bool isRFTReadingRefreshable = DataType == DataType.RFTData;

                Func<ChangeObjectLayerPopup> getLayerChangePopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ChangeObjectLayerPopup>;
                if (isRefreshable)
                {
                    // Offered to every refreshable object whatever its write access; admin status
                    // is passed on to the popup.
                    _permissionDependentOptions.Add(new SubMenu("Change layer", iconSet.ChangeLayer, getLayerChangePopup, popup =>
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        (popup as ChangeObjectLayerPopup).InitSingle(this, permission.IsAdmin);
                    }));

                    if (permission.CanWrite)
                    {
                        _permissionDependentOptions.Add(new LabeledAction("Edit shape", iconSet.Edit, () => ToolsManager.Instance.SetPolygonMapObjectToEdit(this as AbstractPolygonMapObject)));
                        _permissionDependentOptions.Add(new LabeledAction("Import shape", iconSet.ImportPolygon, () =>
                        {
                            var popup = UiManager.Instance.Modals.GetModal<ProspectDataModal>();
                            popup.OpenAndSetCurrent(this, true);
                            popup.ImportShape();
                        }));
                    }

                    if (DataType == DataType.Prospect)
                    {
                        // Objects of the Prospect data type are cast to Prospect to reach their
                        // P10/P90 geometry state.
                        var prospect = this as Prospect;

                        // Without the extra geometry the row appears disabled, as a notice only.
                        if (!prospect.HasAdditionalGeo.Value)
                        {
                            var labeledAction = new LabeledAction("P10/P90 geo missing", iconSet.Polygon, () => { });
                            labeledAction.IsInteractable = false;
                            _permissionDependentOptions.Add(labeledAction);
                        }
                        else
                        {
                            // Showing uses mesh data already loaded when either mesh exists and
                            // fetches the geometry otherwise; hiding only asks listeners to
                            // redraw.
                            var p10p90ToggleAction = new LabeledAction(prospect.AdditionalGeoAreVisible.Value ? "Hide P10/P90" : "Show P10/P90", iconSet.Polygon, () =>
                            {
                                prospect.AdditionalGeoAreVisible.Value = !prospect.AdditionalGeoAreVisible.Value;

                                if (prospect.AdditionalGeoAreVisible.Value)
                                {
                                    if (prospect.GeoP10MeshData != null || prospect.GeoP90MeshData != null)
                                    {
                                        OnGeometryUpdated?.Invoke();
                                    }
                                    else
                                    {
                                        prospect.FetchAdditionalGeometry();
                                    }
                                }
                                else
                                {
                                    OnGeometryUpdated?.Invoke();
                                }

                                TryCallOptionsRefresh();
                            });

                            // Removes the listener left by an earlier refresh, so a stale row's
                            // label is no longer updated.
                            if (_toggleActionP10P90 != null)
                            {
                                prospect.AdditionalGeoAreVisible.OnChanged -= _toggleActionP10P90;
                            }

                            // Keeps the row's label in step when the visibility changes from
                            // elsewhere.
                            _toggleActionP10P90 = isVisible =>
                            {
                                p10p90ToggleAction.SetLabel(isVisible ? "Hide P10/P90" : "Show P10/P90");
                                TryCallOptionsRefresh();
                            };

                            prospect.AdditionalGeoAreVisible.OnChanged += _toggleActionP10P90;
                            _permissionDependentOptions.Add(p10p90ToggleAction);
                        }
                    }
                }

                if (permission.CanWrite)
                {
                    if (isRefreshable)
                    {
                        var attributeData = iconSet.Table;
                        _permissionDependentOptions.Add(new LabeledAction("View and edit data", attributeData, () => UiManager.Instance.Modals.OpenDataModal(this, true))
                        {
                            OverrideIconColor = ApplicationSettings.Theme.UiStyle.NodOrange
                        });
                    }

                    // Delete is enabled only for admins with write access on refreshable objects
                    // or RFT data.
                    var requiredAdmin = permission.IsAdmin && (isRefreshable || isRFTReadingRefreshable);
                    if (requiredAdmin)
                    {
                        _canDelete = true;
                    }
                }
                else if (isRefreshable)
                {
                    // Without write access, refreshable objects still get a read-only data view.
                    var attributeData = iconSet.Table;
                    _permissionDependentOptions.Add(new LabeledAction("View data", attributeData, () => UiManager.Instance.Modals.OpenDataModal(this, false))
                    {
                        OverrideIconColor = ApplicationSettings.Theme.UiStyle.NodOrange
                    });
                }

                // Cleared before announcing, so this rebuild does not block TryCallOptionsRefresh.
                _isRefreshingPermissionOptions = false;

                // The separator goes first to set the permission rows apart from the rows above
                // them in GetOptions; an empty list adds no separator and raises no refresh.
                if (_permissionDependentOptions.HasContent())
                {
                    _permissionDependentOptions.InsertFirst(MenuRowSpacing.SeparatorLine);
                    TryCallOptionsRefresh();
                }
            });

        }

        /// <summary>
        /// Rebuilds the rows that depend on layer and type. Example for a generic polygon: edit and
        /// cloud-save rows, the portfolio row if its type is supported, a table row if attributes
        /// exist, then shapefile export.
        /// </summary>
        public void RefreshOptions()
        {
            _isRefreshingOptions = true;
            _options.Clear();
            var iconSet = LocalApplicationSettings.UiIcons;

            // Generic polygons gain edit and cloud-save rows and become deletable.
            switch (this)
            {
                case GenericPolygonMapObject polyMapObject:
                    _options.AddRange(new[]
                    {
                        new LabeledAction("Edit shape", iconSet.Edit, () => ToolsManager.Instance.SetPolygonMapObjectToEdit(polyMapObject)),
                        new LabeledAction("Save to cloud", iconSet.SaveToCloud, polyMapObject.SaveToCloudImport)
                    });

                    _canDelete = true;
                    break;
            }

            // The portfolio view is offered only for data types that the production-profile import
            // supports.
            if (ProductionProfileImportUi.SupportedDataTypes.Contains(DataType))
            {
                var icon = LocalApplicationSettings.UiIcons.Graphs;

                _options.Add(new LabeledAction("Open in Portfolio view", icon,
                    () => PortfolioViewModal.OpenAndLoad(new[] { this })));
            }

            // The licence-data row appears only when the manager holds data for this object and
            // the object is a licence or appraisal well.
            var velvotiaManager = DataManagerFactory.GetJallatorLicenceManager();
            if (velvotiaManager.HasData(this))
            {
                var wippSprite = LocalApplicationSettings.DataTypeIcons.Velvotia;
                switch (DataType)
                {
                    case DataType.Licence:
                    case DataType.AppraisalWells:
                        {
                            _options.Add(new LabeledAction("JALLATOR BD Book", wippSprite,
                                () => VelvotiaLicenceDataModal.OpenLicenceModel(velvotiaManager.GetLicenceData(DataType, NameRef, ContentId))));
                            break;
                        }
                }
            }

            // Attribute-table rows appear only when the content manager has table attributes for
            // this type pair; AttTableState picks add or remove.
            if (ContentManager.Instance.IsTableAttributeAvailable(DataTypeContentKeyVal.Key, DataTypeContentKeyVal.Value))
            {
                switch (AttTableState)
                {
                    case AttributeTableState.Add:
                        _options.Add(new LabeledAction("Add to attribute table", iconSet.TableAdd,
                            () => MainPanels.GetPanel<DataTablePanel>().OpenDataTablePanel(this)));
                        break;
                    case AttributeTableState.Remove:
                        _options.Add(new LabeledAction("Remove from table", iconSet.TableRemove,
                            () => MainPanels.GetPanel<DataTablePanel>().DeleteRowInTableContainer(
                                new List<MapObject>() { this })));
                        break;
                }
            }

            // Geological surfaces get their settings submenu in place of the shapefile export that
            // every other subclass gets.
            switch (this)
            {
                case GeologicalSurface:
                {
                    _options.Add(new SubMenu("Surface settings",
                        iconSet.SettingsPrimary,
                        UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<SurfaceSettingsPopup>,
                        (surfacePopup) => { (surfacePopup as SurfaceSettingsPopup)?.InitSurfaceSettingPopup(this as GeologicalSurface); }));
                        break;
                }
                default:
                    _options.Add(new LabeledAction("Export as Shapefile", iconSet.Export,
                        () => ContentManager.Instance.ExportMapObjectsAsShapefileApi(new List<MapObject>() { this },
                            NameRef)));
                    break;
            }

            _isRefreshingOptions = false;
            
            TryCallOptionsRefresh();
        }

        /// <summary>
        /// Wraps each "Delete" row so that its action first opens a confirmation at dialogTarget,
        /// and the original action runs only on confirm. Rows are matched by label, and for
        /// DataType.MapObject every row is passed through as it is.
        /// </summary>
        public static IMenuRow[] GetOptionsWithDeleteDialog(IMenuRow[] options, DataType dataType, RectTransform dialogTarget)
        {
            return options.Select(o =>
            {
                if (dataType != DataType.MapObject && o is LabeledAction action && o.Label == "Delete")
                {
                    return new LabeledAction(o.Label, o.Icon, () =>
                    {
                        UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(dialogTarget, action.CallAction,
                            "Delete", "Cancel", "", 125f);
                    });
                }

                return o;
            })
            .ToArray();
        }

        /// <summary>
        /// Moves the visibility listener from the old cluster to the new one. A null argument
        /// detaches the object, and a point then counts as not visible by clusters unless
        /// clustering is off.
        /// </summary>
        public void SetClusterVisibility(ClusterVisibility clusterVisibility)
        {
            if (_clusterVisibility != null)
            {
                _clusterVisibility.IsVisible.OnValueChanged -= RefreshCanGetVisualizerByClusters;
            }

            if (clusterVisibility != null)
            {
                clusterVisibility.IsVisible.OnValueChanged += RefreshCanGetVisualizerByClusters;
            }

            _clusterVisibility = clusterVisibility;
            RefreshCanGetVisualizerByClusters();
        }

        /// <summary>
        /// Called each time the loaded data sources change; empty in the base class.
        /// </summary>
        protected virtual void CheckDependencies()
        {
        }
        #endregion

        /// <summary>
        /// Hover only sets the flag; listeners of IsHovered react to it.
        /// </summary>
        void IClickable.HoverEnter()
        {
            IsHovered.Value = true;
        }

        void IClickable.Hover()
        {
        }

        void IClickable.HoverExit()
        {
            IsHovered.Value = false;
        }

        public void LongPress()
        {
            Debug.Log("Long pressed " + NameRef);
        }

        void IClickable.Click()
        {
        }

        #region Inspector navigation
        void IClickable.DoubleClick()
        {
            OnDoubleClick();
        }

        /// <summary>
        /// Moves the camera to a 1 by 1 world rectangle at the bounding-box centre, taken on the
        /// x-z ground plane.
        /// </summary>
        void IClickable.ZoomToCommand()
        {
            var rect = new Rect(BoundingBox.CenterWorld.ToVector2xz(), Vector2.one);
            CameraManager.Instance.MoveToRect(rect);
        }
        #endregion

        /// <summary>
        /// Subclasses can replace the double-click behaviour; by default it opens the info panel.
        /// </summary>
        protected virtual void OnDoubleClick()
        {
            OpenInfo();
        }

        #region Navigation

        /// <summary>
        /// An object without valid geometry logs a message and leaves the camera where it is.
        /// </summary>
        private void ZoomTo()
        {
            if (!HasValidGeometry)
            {
                Debug.Log($"ZoomTo(): {Name} doesn't have valid geometry");
                return;
            }
            CameraManager.Instance.FocusMapObject(this);
        }

        private void OpenInfo()
        {
            InfoPanel.OpenInfoPanel(this, false);
        }

        #endregion

        #region Info View
        /// <summary>
        /// Drops the waiting callbacks; a response that arrives later finds the pending flag false
        /// and is ignored.
        /// </summary>
        public void CancelInfoPanelView()
        {
            _infoPanelDataPending = false;
            _onGotInfoPanelData = null;
        }

        /// <summary>
        /// Calls made while a request is pending join the same callback and share one search. Only
        /// the onFailed of the call that started the request is used.
        /// </summary>
        public void GetInfoPanelView(Action<IInfoPanelView> onGotInfoPanelView, Action onFailed)
        {
            _onGotInfoPanelData += onGotInfoPanelView;

            if (_infoPanelDataPending)
            {
                return;
            }

            _infoPanelDataPending = true;

            var infoPanelFilter = new SearchFilterDto(new[]
            {
                new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.InfoPanel),
                new QueryParameterDto("AND", "ReferenceContentId", "=", ContentId),
            });

            SessionManager.Instance.WebClient.Search(infoPanelFilter, (req, res) => { GotInfoPanelView(res, onFailed); });
        }

        /// <summary>
        /// Static form for callers that hold only an id. It keeps no pending state, so each call
        /// starts its own search, and only the first result is used.
        /// </summary>
        public static void GetInfoPanelView(Guid mapObjectId, Action<IInfoPanelView> onGotInfoPanelView, Action onFailed = null)
        {
            var infoPanelFilter = new SearchFilterDto(new[]
            {
                new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.InfoPanel),
                new QueryParameterDto("AND", "ReferenceContentId", "=", mapObjectId),
            });

            SessionManager.Instance.WebClient.Search(infoPanelFilter,
            (request, response) =>
            {
                if (response.IsNonNullAndSuccess())
                {
                    var infoPanelPayload = JsonConvert.DeserializeObject<GetInfoPanelFromCosmosModel>(response.DataAsText);
                    if (infoPanelPayload.result is { Length: > 0 })
                    {
                        var viewModelDto = infoPanelPayload.result.First();
                        IInfoPanelView view = new GenericInfoPanelView(new GenericInfoPanelViewModel(viewModelDto.TabsViewModel.Name, viewModelDto.TabsViewModel.DataType, viewModelDto.TabsViewModel.Tabs));
                        onGotInfoPanelView?.Invoke(view);
                    }
                    else
                    {
                        Debug.LogError($"Failed getting Info Panel data for: id: {mapObjectId}. model.result is empty");
                        onFailed?.Invoke();
                    }
                }
                else
                {
                    Debug.LogError($"Failed getting Info Panel data. {response.FormatMessage()}");
                    onFailed?.Invoke();
                }
            });
        }

        /// <summary>
        /// Pending flag and the combined callbacks; both are reset by a successful response or by
        /// CancelInfoPanelView.
        /// </summary>
        private bool _infoPanelDataPending;
        private Action<IInfoPanelView> _onGotInfoPanelData;

        /// <summary>
        /// Ignores responses that arrive after CancelInfoPanelView. On success the first result
        /// becomes a generic view, every queued callback gets it, and the queue is cleared. Parse
        /// errors are caught and reported through onFailed.
        /// </summary>
        private void GotInfoPanelView(HTTPResponse response, Action onFailed)
        {
            if (!_infoPanelDataPending)
            {
                return;
            }

            _infoPanelDataPending = false;

            if (response.IsNonNullAndSuccess())
            {
                try
                {
                    var object2View = JsonConvert.DeserializeObject<GetInfoPanelFromCosmosModel>(response.DataAsText);
                    if (object2View.result is { Length: > 0 })
                    {
                        var viewModelDto = object2View.result.First();
                        IInfoPanelView view = new GenericInfoPanelView(new GenericInfoPanelViewModel(viewModelDto.TabsViewModel.Name, viewModelDto.TabsViewModel.DataType, viewModelDto.TabsViewModel.Tabs));
                        _onGotInfoPanelData?.Invoke(view);
                        _onGotInfoPanelData = null;
                    }
                    else
                    {
                        Debug.LogError($"Failed getting Info Panel data for: {Name}, id: {ContentId}. model.result is empty");
                        onFailed?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed parsing Info Panel data for: {Name}, id: {ContentId}. Potential parsing or data issue?\n{e}");
                    onFailed?.Invoke();
                }
            }
            else
            {
                Debug.LogError($"Failed getting Info Panel data for: {Name}. {response.FormatMessage()}");
                onFailed?.Invoke();
            }
        }
        #endregion

        #region Geometry checks

        /// <summary>
        /// Checks if any vertex of the given geographic box lies inside this MapObject.
        /// </summary>
        /// <param name="latLongBox">An array of latitude and longitude coordinates that define the vertices of the bounding box.</param>
        /// <returns>True if any vertex of the box lies inside this MapObject; otherwise, false.</returns>
        public bool IntersectsGeoBox(Vector2d[] latLongBox)
        {
            // The geometry's raw positions form a single outline here, and only the box's corners
            // are tested against it.
            var geoPositions = Feature.Geometry.GetPositions().Select(p => p.ToVector2d()).ToArray();

            foreach (var point in latLongBox)
            {
                if (IsPointInPolygon(point, geoPositions))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if any part of the MapObject intersects a geographic circle defined by a center point and radius.
        /// </summary>
        /// <param name="center">Center of the geographic circle as a Vector2d.</param>
        /// <param name="radius">Radius of the circle in the same untis as the geographic coordinate system.</param>
        /// <returns>True if any part of the MapObject intersects the circle; otherwise, false.</returns>
        public bool IntersectsGeoRadius(Vector2d center, double radius)
        {
            // Tests run in this order: any vertex within radius of the centre, then the centre
            // inside the outline, then the circle touching any edge. Distances come from
            // GetGeoDistance, so radius must be in its units.
            var geoPositions = Feature.Geometry.GetPositions().Select(p => p.ToVector2d()).ToArray();

            foreach (var point in geoPositions)
            {
                if (center.GetGeoDistance(point) <= radius)
                {
                    return true;
                }
            }

            if (IsPointInPolygon(center, geoPositions))
            {
                return true;
            }

            for (int i = 0; i < geoPositions.Length; i++)
            {
                var a = geoPositions[i];
                // The modulo closes the ring by pairing the last vertex with the first.
                var b = geoPositions[(i + 1) % geoPositions.Length];
                if (CircleIntersectsEdge(center, radius, a, b))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if any part of this MapObject intersects a polygon in the transformed geographic box coordinate space.
        /// </summary>
        /// <param name="latLongPolygon">An array of latitude and longitude arrays that define the vertices of the transformed bounding box.</param>
        /// <returns>Returns true if any part of this MapObject intersects the transformed box; otherwise, false.</returns>
        public bool IntersectsGeoLasso(Vector2d[] latLongPolygon)
        {
            // Two containment passes: any object vertex inside the lasso, then any lasso vertex
            // inside the object.
            var geoPositions = Feature.Geometry.GetPositions().Select(p => p.ToVector2d()).ToArray();

            foreach (var point in geoPositions)
            {
                if (IsPointInPolygon(point, latLongPolygon))
                {
                    return true;
                }
            }

            foreach (var point in latLongPolygon)
            {
                if (IsPointInPolygon(point, geoPositions))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if a given point is inside a polygon
        /// </summary>
        /// <param name="point">The point being checked</param>
        /// <param name="polygon">An Array of points defining the polygon</param>
        /// <returns>True if the point is inside the polygon; otherwise, false</returns>
        private static bool IsPointInPolygon(Vector2d point, Vector2d[] polygon)
        {
            // Even-odd ray test: each edge that crosses a horizontal ray running from point toward
            // +x flips inside. Example: the square (0,0),(2,0),(2,2),(0,2) and point (1,1). Only
            // the edge from (2,0) to (2,2) crosses to the right, at x = 2, so inside flips once
            // and ends true.
            int j = polygon.Length - 1;
            bool inside = false;
            for (int i = 0; i < polygon.Length; i++)
            {
                // The first comparison requires the edge to straddle point.y, which also keeps the
                // divisor non-zero. The second finds the edge's x at that height and checks that
                // the point lies to its left.
                if (polygon[i].y > point.y != polygon[j].y > point.y && point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
                {
                    inside = !inside;
                }
                j = i;
            }
            return inside;
        }

        /// <summary>
        /// Projects center onto segment ab, clamps the projection to the segment, then measures the
        /// geo distance to that closest point. Example: a=(0,0), b=(2,0) and center (1,1) give t =
        /// 2/4 = 0.5, so the closest point is (1,0); center (3,1) gives t = 1.5, clamped to 1, so
        /// the closest point is b.
        /// </summary>
        private static bool CircleIntersectsEdge(Vector2d center, double radius, Vector2d a, Vector2d b)
        {
            Vector2d ab = b - a;
            double t = Vector2d.Dot(center - a, ab) / ab.sqrMagnitude;
            // The clamp keeps the closest point on the segment rather than on its extension.
            t = Mathf.Clamp01((float)t);
            Vector2d closestPoint = a + ab * t;
            return center.GetGeoDistance(closestPoint) <= radius;
        }
        #endregion

        /// <summary>
        /// Virtual so subclasses can change deletion; by default the content manager deletes this
        /// single object.
        /// </summary>
        public virtual void DeleteData()
        {
            ContentManager.Instance.DeleteContent(new[] { this });
        }

        /// <summary>
        /// The object's name fills both name fields of the identifier.
        /// </summary>
        public ContentIdentifier GetContentIdentifier()
        {
            return new ContentIdentifier(NameRef, NameRef, ContentType, DataType, ContentId);
        }

        /// <summary>
        /// Lets a MapObject be passed wherever a MapObjectIdentifier is expected, by wrapping it in
        /// a new identifier.
        /// </summary>
        public static implicit operator MapObjectIdentifier(MapObject mapObject)
        {
            return new MapObjectIdentifier(mapObject);
        }

        public override string ToString()
        {
            return NameRef;
        }

        public Action OnDestroying { get; set; }

        /// <summary>
        /// IsRemoved is set first so listeners see the removal, OnDestroying runs next, and then
        /// both listener sets are cleared. The data-source listener and the layer listeners are
        /// unhooked as well.
        /// </summary>
        public void Dispose()
        {
            IsRemoved.Value = true;
            OnDestroying?.Invoke();

            IsRemoved.RemoveAllListeners();
            OnDestroying = null;

            ContentManager.Instance.OnLoadedDataSourcesUpdated -= CheckDependencies;
            if (Layer != null)
            {
                Layer.IsEnabled.OnValueChanged -= RefreshActiveByLayer;
                Layer.IsVisibleByZoom.OnValueChanged -= RefreshCanGetVisualizerByZoom;
                if (GeoType == GeoType.Point)
                {
                    Layer.Settings.WatchableUseClusters.OnValueChanged -= RefreshCanGetVisualizerByClusters;
                }
            }

        }

        #region IComparer<MapObject>
        /// <summary>
        /// Null sorts before any object, and the same instance compares equal; otherwise
        /// CompareNames decides by name.
        /// </summary>
        public int Compare(MapObject x, MapObject y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (ReferenceEquals(null, y)) return 1;
            if (ReferenceEquals(null, x)) return -1;

            return CompareNames(x.NameRef, y.NameRef);
        }
        public int CompareTo(MapObject other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// When either identifier has no reference, the two compare as equal.
        /// </summary>
        public int Compare(IMapObjectIdentifier x, IMapObjectIdentifier y)
        {
            return x?.Reference != null && y?.Reference != null
                ? Compare(x.Reference, y.Reference)
                : 0;
        }

        public int CompareTo(IMapObjectIdentifier other)
        {
            return other?.Reference != null
                ? CompareTo(other.Reference)
                : 0;
        }

        /// <summary>
        /// Delimiters that split names into parts for CompareNames.
        /// </summary>
        private static readonly char[] SplitChars = { '/', '-', ' ' };

        /// <summary>
        /// Parts are compared left to right: two integer parts compare by value, anything else
        /// ordinally. Example: "A-9" and "A-10" split into [A,9] and [A,10], the A parts match, and
        /// 9 &lt; 10 gives -1, whereas plain ordinal order would put "A-10" first. If all shared
        /// parts match, the name with fewer parts sorts first, so "15/3" comes before "15/3-2".
        /// </summary>
        public static int CompareNames(string name1, string name2)
        {
            // Split the strings by the delimiters '/', '-' and ' '
            string[] partsA = name1.Split(SplitChars);
            string[] partsB = name2.Split(SplitChars);

            int result = 0;
            // Compare each part
            for (int i = 0; i < Mathf.Min(partsA.Length, partsB.Length); i++)
            {
                // Equal text needs no numeric parsing.
                if (partsA[i] == partsB[i])
                {
                    continue;
                }

                // If both parts are numeric, compare them numerically
                if (int.TryParse(partsA[i], out int numA) && int.TryParse(partsB[i], out int numB))
                {
                    if (numA == numB)
                    {
                        continue;
                    }

                    if (numA < numB)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                // Reached when at least one of the two parts is not an integer.
                return String.Compare(partsA[i], partsB[i], StringComparison.Ordinal);
            }
            // If all compared parts are equal, the shorter string comes first
            if (partsA.Length != partsB.Length)
            {

                if (partsA.Length < partsB.Length)
                {
                    return -1;
                }

                return 1;
            }

            // Reached only when the part counts are equal and every part matched, so the result is
            // 0.
            return result;
        }

        #endregion

        #region Attachments
        /// <summary>
        /// True when the lower-cased file name ends with any of the supported extensions.
        /// </summary>
        private bool HasApprovedDocumentExtension(string fileName)
        {
            // Check if fileName ends with any of the supported extensions
            return FileExtensionUtils.SupportedFileExtensions.Any(fileName.ToLower().EndsWith);
        }
        #endregion

        /// <summary>
        /// Hooked to OnAssignedToLayer in the constructor; layers that are not MapObjectSubLayer
        /// give order 0.
        /// </summary>
        private void AssignCreationOrder()
        {
            CreationOrder = Layer is MapObjectSubLayer custom
                ? custom.MapObjectCreationOrder
                : 0;
        }
    }
}
