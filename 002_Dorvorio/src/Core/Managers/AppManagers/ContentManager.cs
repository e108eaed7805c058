/*
 * Loads map content from data sources, keeps per-data-type bookkeeping and counts of loaded map
 * objects, and handles file attachments, exports, deletions and colour-attribute lookups for map
 * objects. Loading runs through ContentFactory, which creates content for a data source; each
 * added sublayer is then registered through MapObjectLayerAdded into the shared
 * AllLoadedMapObjects list and a DataTypeContent per DataType. Per-type change events feed the
 * summed counters and flags here, and the collection and active-object events are deferred to the
 * next frame. Upload methods share one upload target and the BrowserBridge handlers, so they run
 * one at a time. Most network work is chained callbacks on SessionManager's web client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using BestHTTP;
using CoordinateSharp;
using DotSpatial.Projections;
using EGIS.ShapeFileLib;
using GeoJSON.Net.Feature;
using Dorvorio.Core;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Search;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.IO.LAS;
using Dorvorio.Models;
using Dorvorio.Models.API;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Clusters;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.ViewModes;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Table;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Core.Managers.AppManagers
{
	/// <summary>
	/// Singleton that the rest of the app reaches through Instance; its constructor wires settings,
	/// the content root and camera reactions.
	/// </summary>
	public class ContentManager : Singleton<ContentManager>
	{
		#region Constants

		/// <summary>
		/// World units per UTM metre: 1000 m east or north becomes 1 scene unit.
		/// </summary>
		public static float UtmScaleFactor => 0.001f;
		/// <summary>
		/// Extra multiplier applied only to depth, so depth is drawn three times as tall as the
		/// plan scale.
		/// </summary>
		public static int DepthScaleFactor => 3;

		/// <summary>
		/// Scale for 3D content: x and y are 0.001, z is 0.001 × 3 = 0.003, so 1000 m of depth
		/// spans 3 units.
		/// </summary>
		public static Vector3 Content3DScale =>
			new Vector3(UtmScaleFactor, UtmScaleFactor, UtmScaleFactor * DepthScaleFactor);

		#endregion

		#region References and Events

		/// <summary>
		/// Raised by UnloadData and NotifyDataSourcesUpdated.
		/// </summary>
		public Action OnLoadedDataSourcesUpdated;

		private readonly IDataSettings _dataSettings;
		private readonly IUserSettings _userSettings;
		/// <summary>
		/// Holds, per data source id, the sublayer ids to reload next session; it is written back
		/// into the user settings after every change.
		/// </summary>
		private readonly ILoadedDataSourcesSettings _loadedDataSourcesSettings;

		/// <summary>
		/// Created at scene root in the constructor; hidden while the camera is in Wellbore view.
		/// </summary>
		private readonly GameObject _contentRoot;

		public GameObject ContentRoot => _contentRoot;

		private readonly GameObject _2dRoot;
		private readonly GameObject _3dRoot;
		private readonly GameObject _globeRoot;

		/// <summary>
		/// The only view type added to ViewTypes here, and the one Set2DViewMode restores.
		/// </summary>
		private readonly ViewMode2D _viewModeMap;

		public IContentFactory ContentFactory { get; }
		public readonly List<IViewType> ViewTypes = new List<IViewType>();

		public MapObjectContent CustomPolygonsContent { get; private set; }
		public ToolsContent RulersContent { get; private set; }

		public IViewType CurrentViewType { get; private set; }

		#endregion

		#region Variables & Properties

		/// <summary>
		/// Raised only when EnsureDataType creates a new DataTypeContent.
		/// </summary>
		public Action OnLoadedDataTypesUpdated;

		/// <summary>
		/// Per data source id, whether its data is loaded; ids absent here count as not loaded in
		/// IsDataLoaded.
		/// </summary>
		private readonly Dictionary<Guid, bool> _dataSourceStatus = new Dictionary<Guid, bool>();
		/// <summary>
		/// One DataTypeContent per DataType, created on demand by EnsureDataType and never removed
		/// in this class.
		/// </summary>
		private readonly Dictionary<DataType, DataTypeContent> _dataTypeContent = new Dictionary<DataType, DataTypeContent>();

		public IEnumerable<DataType> LoadedDataTypes => _dataTypeContent.Keys;
		/// <summary>
		/// Data types whose content currently reports HasMapObjects, so a type whose layers are all
		/// empty is left out.
		/// </summary>
		public IEnumerable<DataType> LoadedNonEmptyDataTypes => _dataTypeContent
			.Where((p) => p.Value.HasMapObjects)
			.Select(p => p.Key);
		public IEnumerable<DataTypeContent> AllDataTypeContents => _dataTypeContent.Values;

		/// <summary>
		/// Every map object of every registered sublayer; it is kept in step by the handlers that
		/// MapObjectLayerAdded attaches to each layer.
		/// </summary>
		public readonly WatchableList<IMapObjectIdentifier> AllLoadedMapObjects = new WatchableList<IMapObjectIdentifier>();

		public Action OnMapObjectCollectionChanged { get; set; }
		public Action OnAnyDataTypeContentHasMapObjectsChanged;

		/// <summary>
		/// Sum of MapObjectCount over all data types, recomputed whenever any type's collection
		/// changes.
		/// </summary>
		public readonly IntWatchable TotalMapObjectCount = new IntWatchable();

		public readonly IntWatchable ActiveMapObjectCount = new IntWatchable();

		/// <summary>
		/// True while any data type reports IsBeingFiltered.
		/// </summary>
		public readonly BoolWatchable AnyMapObjectFiltered = new BoolWatchable();
		/// <summary>
		/// True while any data type has a custom IsActive override; ResetAllCustomVisibility sets
		/// it back to false.
		/// </summary>
		public readonly BoolWatchable HasOverriddenIsActive = new BoolWatchable(false);

		public Action OnActiveMapObjectsChanged { get; set; }
		public ClusterRenderer ClusterRenderer;

		private readonly bool _isInitialized;

		#endregion


		#region Initialize

		public ContentManager()
		{
			// Settings, the content root and the view type are set in this order before the camera
			// subscription, which uses _contentRoot.
			if (_isInitialized) return;
			_userSettings = ApplicationSettings.UserSettings;
			_dataSettings = ApplicationSettings.DataSettings;
			_contentRoot = MakeMainRoot("ContentRoot");
			// The list exists before the table-attribute request starts, so the response handler
			// always has a list to fill.
			TableAttributes = new List<TableAttributesContent>();
			GetTableAttributeFromCloud();
			// Falls back to an empty settings object when the user settings are missing or hold
			// none.
			_loadedDataSourcesSettings = _userSettings?.LoadedDataSourcesSettings ?? new LoadedDataSourcesSettings();
			_viewModeMap = new ViewMode2D();
			ViewTypes.Add(_viewModeMap);
			CurrentViewType = _viewModeMap;

			// The subscription is made once the camera manager exists, whenever that happens.
			CameraManager.OnInitialized(() =>
			{
				CameraManager.Instance.CurrentViewType.OnChanged += viewMode =>
				{
					// Outside Map view each main layer container is moved back to the origin.
					if (viewMode != ViewType.Map)
					{
						foreach (var layerContainer in LayerManager.Instance.MainLayerTransforms.Values)
						{
							layerContainer.position = Vector3.zero;
						}
					}

					_contentRoot.gameObject.SetActive(viewMode != ViewType.Wellbore);
				};
			});

			ContentFactory = new ContentFactory();
			DataManagerFactory.GetJallatorLicenceManager();
			_isInitialized = true;
		}

		/// <summary>
		/// New GameObject at the scene root with zero local position and unit scale.
		/// </summary>
		private GameObject MakeMainRoot(string name)
		{
			return new GameObject(name)
			{
				transform =
					{
						localPosition = Vector3.zero,
						localScale = Vector3.one
					}
			};
		}

		/// <summary>
		/// Restores the previous session's data and sets up the fixed custom-polygon and ruler
		/// contents.
		/// </summary>
		public void LoadAndDrawLastUsedData()
		{
			// The handler is attached before the request so the data-source response reaches
			// CheckIfPreviouslyLoaded.
			DataManager.Instance.OnDataSourcesUpdated += CheckIfPreviouslyLoaded;
			DataManager.Instance.GetDataSources();
			CustomPolygonsContent = new MapObjectContent("Custom polygons");
			// A single "Polygons" sublayer with DataType.NotSet holds drawn polygons.
			CustomPolygonsContent.OverrideCreateSubLayer("Polygons", DataType.NotSet);
			CustomPolygonsContent.Layer.Settings.LayerName = "Custom polygons";
			RulersContent = new ToolsContent("Rulers");
			// Tool loading is deferred by one frame through the input handler.
			InputHandler.Instance.CallNextFrame(() => ToolsManager.Instance.LoadTools(_dataSettings), 1);
		}

		#endregion

		#region Overriding

		/// <summary>
		/// Clears every map object's custom IsActive override and then drops the summary flag.
		/// </summary>
		public void ResetAllCustomVisibility()
		{
			foreach (var mapObject in AllLoadedMapObjects)
			{
				// Objects without a Reference, or already at None, are skipped.
				if (mapObject.Reference != null && mapObject.Reference.IsActiveOverrideState.Value != MapObject.OverrideStateType.None)
					mapObject.Reference.RefreshOverrideState(MapObject.OverrideStateType.None);
			}

			HasOverriddenIsActive.Value = false;
		}

		#endregion

		#region DataManager

		/// <summary>
		/// Reloads the sublayers saved last session for each returned data source whose ContentId
		/// matches a saved id.
		/// </summary>
		private void CheckIfPreviouslyLoaded(IEnumerable<DataSource> sources)
		{
			var lastLoadedDataSettings = _userSettings.LoadedDataSourcesSettings;
			if (lastLoadedDataSettings != null && lastLoadedDataSettings.LoadedDataSources != null)
			{
				var lastLoadedData = lastLoadedDataSettings.LoadedDataSources;
				foreach (var id in lastLoadedData.Keys)
				{
					foreach (var dataSource in sources)
					{
						if (id.Equals(dataSource.ContentId))
						{
							var layerIds = lastLoadedData[id];
							// Only sublayers that were saved and still have objects are loaded;
							// for example, with saved ids {A, B} where B now has 0 objects, only A
							// is loaded, and a source with no such sublayers is not loaded at all.
							var sublayers = dataSource.SubLayers
								.Where(x => x.NumberOfObjects > 0 && layerIds.Contains(x.ContentId)).ToList();
							if (sublayers.Count > 0)
							{
								LoadAndDrawData(dataSource, sublayers);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the sublayers through the source's content (created if needed), marks the source
		/// loaded and records the sublayers for the next session.
		/// </summary>
		public void LoadAndDrawData(IEditableDataSource source, IEnumerable<IEditableSublayer> layers)
		{
			ContentFactory.EnsureContent(source).LoadData(layers);
			_dataSourceStatus[source.ContentId] = true;
			UpdateDataSourceModalSettings(source, layers);
		}

		private void UpdateDataSourceModalSettings(IEditableDataSource source, IEnumerable<IEditableSublayer> addedLayers)
		{
			// The ids saved are the union of the newly added sublayers and the source's already
			// loaded sublayers, so loading more never drops earlier ones.
			var newLoadedLayerIds = addedLayers.Union(source.LoadedSubLayers).Select(x => x.ContentId).ToList();

			// An existing entry is replaced with the full union rather than merged a second time.
			if (_loadedDataSourcesSettings.LoadedDataSources.ContainsKey(source.ContentId))
			{
				_loadedDataSourcesSettings.LoadedDataSources[source.ContentId] = newLoadedLayerIds;
			}
			else
			{
				_loadedDataSourcesSettings.LoadedDataSources.Add(source.ContentId, newLoadedLayerIds);
			}

			// The settings object is assigned back so the user settings hold the updated map.
			_userSettings.LoadedDataSourcesSettings = _loadedDataSourcesSettings;
		}

		public void NotifyDataSourcesUpdated()
		{
			OnLoadedDataSourcesUpdated?.Invoke();
		}

		/// <summary>
		/// Unloads one source and forgets it in the saved session; an unknown id changes nothing
		/// and raises no event.
		/// </summary>
		public void UnloadData(Guid dataSourceId)
		{
			var content = ContentFactory.GetContent(dataSourceId);
			if (content == null) return;
			content.UnloadData();
			_dataSourceStatus[dataSourceId] = false;
			_loadedDataSourcesSettings.LoadedDataSources.Remove(dataSourceId);
			_userSettings.LoadedDataSourcesSettings = _loadedDataSourcesSettings;
			OnLoadedDataSourcesUpdated?.Invoke();
		}
		
		#endregion

		#region Content

		/// <summary>
		/// Lookup without creating; returns false for a type that EnsureDataType has never seen.
		/// </summary>
		public bool TryGetDataTypeContent(DataType dataType, out DataTypeContent dataTypeContent)
		{
			return _dataTypeContent.TryGetValue(dataType, out dataTypeContent);
		}

		/// <summary>
		/// Returns the content for a data type, creating it on first use and wiring its events into
		/// the counters and flags here.
		/// </summary>
		public DataTypeContent EnsureDataType(DataType dataType)
		{
			if (!_dataTypeContent.TryGetValue(dataType, out var content))
			{
				content = new DataTypeContent(dataType);
				// Each handler is attached once, when the content is created, so counts are never
				// double-subscribed.
				content.OnMapObjectCollectionChanged += RefreshMapObjectCount;
				content.OnActiveMapObjectsChanged += RefreshActiveMapObjectCount;
				content.IsBeingFiltered.OnValueChanged += RefreshAnyMapObjectFiltered;

				// Besides the immediate recount, the public collection and active-object events
				// are scheduled for the next frame.
				content.OnMapObjectCollectionChanged += DirtyMapObjectCollection;
				content.OnActiveMapObjectsChanged += DirtyActiveMapObjects;

				content.IsBeingCustomOverridden.OnValueChanged += RefreshHasOverriddenIsActive;
				content.HasMapObjects.OnValueChanged += () => OnAnyDataTypeContentHasMapObjectsChanged?.Invoke();

				_dataTypeContent.Add(dataType, content);
				OnLoadedDataTypesUpdated?.Invoke();
			}

			return content;
		}

		/// <summary>
		/// Registers a sublayer with its data type and mirrors its map objects into
		/// AllLoadedMapObjects until the layer is overridden inactive or deleted.
		/// </summary>
		public void MapObjectLayerAdded(MapObjectSubLayer layer)
		{
			var dataTypeContent = EnsureDataType(layer.DataType);
			dataTypeContent.AddLayer(layer);

			// Later additions and removals on the layer flow into the shared list through these
			// method-group handlers.
			layer.OnMapObjectsAdded += AllLoadedMapObjects.AddRange;
			layer.OnMapObjectsRemoved += AllLoadedMapObjects.RemoveRange;

			// Objects already in the layer are added now, because the handlers only see later
			// changes.
			AllLoadedMapObjects.AddRange(layer.MapObjects);

			// Undoes the registration: the same method groups are removed, which works because
			// delegates to the same method and target compare equal.
			void CleanUpLayer()
			{
				layer.OnMapObjectsAdded -= AllLoadedMapObjects.AddRange;
				layer.OnMapObjectsRemoved -= AllLoadedMapObjects.RemoveRange;

				AllLoadedMapObjects.RemoveRange(layer.MapObjects);
			}

			// Both events run the same cleanup.
			layer.OnOverrideInactive += CleanUpLayer;
			layer.OnDeleting += CleanUpLayer;
		}

		private void DirtyMapObjectCollection()
		{
			// The event is raised on the next frame through a call keyed by the event's name.
			InputHandler.Instance.CallNextFrameId(nameof(OnMapObjectCollectionChanged), () => OnMapObjectCollectionChanged?.Invoke());
		}
		private void DirtyActiveMapObjects()
		{
			InputHandler.Instance.CallNextFrameId(nameof(OnActiveMapObjectsChanged), () => OnActiveMapObjectsChanged?.Invoke());
		}

		private void RefreshMapObjectCount()
		{
			// Recomputed from all data types, not adjusted by a delta: with 10 and 5 objects in
			// two types the total is 15.
			TotalMapObjectCount.Value = AllDataTypeContents.Select(c => c.MapObjectCount).Sum();
		}

		private void RefreshActiveMapObjectCount()
		{
			ActiveMapObjectCount.Value = AllDataTypeContents.Select(c => c.ActiveMapObjectCount).Sum();
		}

		private void RefreshAnyMapObjectFiltered()
		{
			// A type's IsBeingFiltered watchable is used directly as a boolean here.
			AnyMapObjectFiltered.Value = AllDataTypeContents.Any(c => c.IsBeingFiltered);
		}

		private void RefreshHasOverriddenIsActive()
		{
			HasOverriddenIsActive.Value = _dataTypeContent.Values.Any(c => c.IsBeingCustomOverridden);
		}

		/// <summary>
		/// Moves map objects to another sublayer; the target layer is resolved once and ids that
		/// match no map object are skipped.
		/// </summary>
		public void SetMapObjectLayer(IEnumerable<Guid> mapObjectIds, IEditableSublayer newLayer)
		{
			var layer = ContentFactory.GetMapObjectSubLayerFromId(newLayer.ContentId);
			foreach (var mapObjectId in mapObjectIds)
			{
				var mapObject = ContentFactory.FindMapObject(mapObjectId);
				mapObject?.SetLayer(layer);
			}
		}

		#endregion

		#region Upload / Attachments

		private BrowserBridge _browserBridge;

		/// <summary>
		/// Looked up in the scene on first use and cached afterwards.
		/// </summary>
		private BrowserBridge BrowserBridge =>
			_browserBridge ??= UnityEngine.Object.FindObjectOfType<BrowserBridge>();

		/// <summary>
		/// The map object an upload is running for; replacing it calls FinishUpload on the previous
		/// one.
		/// </summary>
		private MapObject _uploadTarget;
		/// <summary>
		/// The current import handler, kept so the next upload or Reset can detach it from
		/// BrowserBridge.
		/// </summary>
		private Action<byte[], string> _onFileImported;

		/// <summary>
		/// Expected and received file counts for a browser selection; Reset runs when they match.
		/// </summary>
		private int _numberOfFilesToLoad;
		private int _numberOfFilesLoaded;

		public Action OnAttachedFileToMapObject;
		
		private void GetTableAttributeFromCloud()
		{
			// Requests every stored item of type "TableAttributes"; GotTableAttributes handles the
			// reply.
			SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("TableAttributes", GotTableAttributes);
		}

		/// <summary>
		/// Rebuilds TableAttributes from the reply and reports success or failure through
		/// OnGotTableAttribute.
		/// </summary>
		private void GotTableAttributes(HTTPRequest req, HTTPResponse res)
		{
			if (res.IsNonNullAndSuccess())
			{
				var tableContent = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
				var resultString = tableContent.result.ToString();
				var tableAttributes = JsonConvert.DeserializeObject<List<TableAttributesContent>>(resultString);
				// The list is cleared only when the reply holds entries, so an empty or failed
				// reply leaves the previous attributes in place.
				if (tableAttributes != null && tableAttributes.Any())
				{
					TableAttributes.Clear();
					foreach (var attribute in tableAttributes)
					{
						// Entries of this content type are left out entirely.
						if (attribute.TableContentType != "NpdInactiveLicence")
						{
							// "Prospect" entries are stored under the "NpdProspect" content type.
							if (attribute.TableContentType == "Prospect")
								attribute.TableContentType = "NpdProspect";
						
							// checking for wells and removing the attribute from available columns in case of NpdWellbore
							if (attribute.TableContentType == "NpdWellbore")
							{
								foreach (var attrGroup in attribute.Attributes)
								{
									foreach (var col in attrGroup.Columns)
									{
										if (col == "EntryDateGis")
										{
											// Leaving the loop right after Remove is needed,
											// because a List cannot continue a foreach after it
											// has been changed; only the first match in each group
											// is removed.
											attrGroup.Columns.Remove(col);
											break;
										}
									}
								}
							}
							TableAttributes.Add(attribute);
						}
					}

					OnGotTableAttribute?.Invoke(true);
				}
				else
				{
					Debug.LogError("No Table attributes available");
					OnGotTableAttribute?.Invoke(false);
				}
			}
			else
			{
				Debug.LogError(res.FormatMessage());
				OnGotTableAttribute?.Invoke(false);
			}
		}

		/// <summary>
		/// Matches on the DataType's enum name and the exact content type string.
		/// </summary>
		public bool IsTableAttributeAvailable(DataType dataType, string contentType)
		{
			return TableAttributes.Any(x => x.TableDataType == dataType.ToString() && x.TableContentType == contentType);
		}

		/// <summary>
		/// Starts an image upload for a map object: counters are reset, the map object becomes the
		/// upload target and both the browser path and the file-picker path are wired.
		/// </summary>
		public void UploadImage(MapObject mapObject, Action onCancel)
		{
			_numberOfFilesLoaded = 0;
			_numberOfFilesToLoad = 0;
			SetUploadTarget(mapObject);
			mapObject.IsUploadingImage.Value = true;
			BrowserBridge.OnGotNumberOfFiles += SetNumberOfFiles;
			// Each call replaces the previous upload's OnFileImported handler, and Reset removes it,
			// so an import is handled once, for the latest upload target.
			BrowserBridge.OnFileImported -= _onFileImported;
			BrowserBridge.OnFileImported += _onFileImported = (fileData, fileName) =>
				OnSelectedFileWebGl(fileData, fileName, _tag, _source, mapObject);
			// On platforms with a file picker the chosen path goes through OnSelectedFile; the
			// BrowserBridge handler above covers browser imports.
			UploadManager.Instance.FindImageToUpload((cancelled, path) =>
				OnSelectedFile(cancelled, path, _tag, _source, onCancel, null, mapObject));
		}

		/// <summary>
		/// Creates a document-reference content, uploads the file to it and maps the upload to the
		/// selected item, passing the final response to callback.
		/// </summary>
		public void UploadFileViaImportModal(string filePath, CosmosItem mapObjectSelected, Action<HTTPRequest, HTTPResponse> callback)
		{
			// A fresh id names the new content, and the upload and the mapping both use it.
			var attachmentContentId = Guid.NewGuid();
			SessionManager.Instance.WebClient.CreateContent(attachmentContentId, ContentTypeConstants.DocRef, (a, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					SessionManager.Instance.WebClient.Upload(attachmentContentId, filePath, (req, b) =>
					{
						if (b.IsSuccess)
						{
							var uploadModel = JsonConvert.DeserializeObject<CreateUploadResponseModel>(b.DataAsText);
							// The upload response's result is the stored file location that is
							// passed to the mapping call.
							var uploadUrl = uploadModel.result;
					
							SessionManager.Instance.WebClient.CreateAndUploadFileToContentMapping(attachmentContentId, mapObjectSelected.ContentType, mapObjectSelected.ContentId.ToGuid(),
								mapObjectSelected.DataType.ToString(), mapObjectSelected.Name, Path.GetFileName(filePath),
								uploadUrl, _tag, _source, (request, response) =>
								{
									callback?.Invoke(request, response);
								});
						}
						else
						{
							// If the upload fails the just-created content is deleted again;
							// callback is not invoked on this path or when creating the content
							// fails.
							SessionManager.Instance.WebClient.DeleteContent(attachmentContentId,
								(_, res2) =>
								{
									if (res2.IsSuccess)
									{
										Pres.Utils.PlatformSpecificCodeSwitcher.Log($"Deleted Content with Id: {attachmentContentId} since upload failed.");
									}
								});
							Debug.LogError("Failed to upload file to blob " + b.FormatMessage());
						}
					});
				}
				else
				{
					Debug.LogError("Failed creating content. " + res.FormatMessage());
				}
			});
		}

		/// <summary>
		/// Uploads a file given by path for the requested section of a map object, setting that
		/// section's uploading flag first.
		/// </summary>
		public void UploadFileViaDeeplink(FileSection fileSection, MapObject mapObject, string path)
		{
			_numberOfFilesLoaded = 0;
			_numberOfFilesToLoad = 0;
			SetUploadTarget(mapObject);
			switch (fileSection)
			{
				case FileSection.Document:
					mapObject.IsUploadingDocument.Value = true;
					break;
				case FileSection.DataFile:
					mapObject.IsUploadingData.Value = true;
					break;
				case FileSection.Image:
					mapObject.IsUploadingImage.Value = true;
					break;
				// An unknown section throws before any handler is attached or request is made.
				default: throw new ArgumentOutOfRangeException(nameof(fileSection), fileSection, null);
			}

			BrowserBridge.OnGotNumberOfFiles += SetNumberOfFiles;
			BrowserBridge.OnFileImported -= _onFileImported;
			BrowserBridge.OnFileImported += _onFileImported = (fileData, a) =>
				OnSelectedFileWebGl(fileData, a, _tag, _source, mapObject);

			// The uploaded file keeps the file's own name, passed through
			// UploadManager.GetUniqueName.
			var fileName = UploadManager.GetUniqueName(Path.GetFileName(path));
			if (_tag.Equals("cpi") && !CanParseSelectedCpi(path)) return;
			var newFileId = Guid.NewGuid();
			SessionManager.Instance.WebClient.CreateContent(newFileId, ContentTypeConstants.DocRef, (request, response) =>
			{
				if (response.IsNonNullAndSuccess())
				{
					SessionManager.Instance.WebClient.Upload(newFileId, path, (req, res) =>
						OnMediaUploadedComplete(req, res, newFileId, fileName, _tag, _source, mapObject));
				}
				else
				{
					Debug.LogError("Failed creating content. " + response.FormatMessage());
				}
			});
		}

		/// <summary>
		/// Same set-up as UploadFileViaDeeplink, but the file comes from the picker filtered to
		/// supportedFileTypes, and its name is made unique against existingNames.
		/// </summary>
		public void UploadFile(MapObject mapObject, FileSection fileSection, string[] supportedFileTypes, string[] existingNames)
		{
			_numberOfFilesLoaded = 0;
			_numberOfFilesToLoad = 0;
			SetUploadTarget(mapObject);
			switch (fileSection)
			{
				case FileSection.Document:
					mapObject.IsUploadingDocument.Value = true;
					break;
				case FileSection.DataFile:
					mapObject.IsUploadingData.Value = true;
					break;
				case FileSection.Image:
					mapObject.IsUploadingImage.Value = true;
					break;
				default: throw new ArgumentOutOfRangeException(nameof(fileSection), fileSection, null);
			}

			BrowserBridge.OnGotNumberOfFiles += SetNumberOfFiles;
			BrowserBridge.OnFileImported -= _onFileImported;
			BrowserBridge.OnFileImported += _onFileImported = (fileData, fileName) =>
				OnSelectedFileWebGl(fileData, fileName, _tag, _source, mapObject);
			UploadManager.Instance.FindFileToUpload(supportedFileTypes,
				(cancelled, path) => OnSelectedFile(cancelled, path, _tag, _source, null, existingNames, mapObject));
		}

		/// <summary>
		/// Attaches a URL or path that needs no upload: a content is created and mapped straight to
		/// path.
		/// </summary>
		public void CreateAndUploadDocumentReferenceFromUrlOrPath(string path, string fileName, MapObject mapObject, FileSection fileSection)
		{
			SetUploadTarget(mapObject);
			switch (fileSection)
			{
				case FileSection.Document:
					mapObject.IsUploadingDocument.Value = true;
					break;
				case FileSection.DataFile:
					mapObject.IsUploadingData.Value = true;
					break;
				case FileSection.Image:
					mapObject.IsUploadingImage.Value = true;
					break;
				default: throw new ArgumentOutOfRangeException(nameof(fileSection), fileSection, null);
			}

			var id = Guid.NewGuid();
			// Created with content type "DocumentReference".
			SessionManager.Instance.WebClient.CreateContent(id, "DocumentReference", (request, response) =>
			{
				if (response.IsNonNullAndSuccess())
				{
					SessionManager.Instance.WebClient.CreateAndUploadFileToContentMapping(id, mapObject.ContentType, mapObject.ContentId, mapObject.DataType.ToString(), mapObject.Name.Value,
						fileName, path, _tag, _source, (req2, res2) => FinishAttachment(mapObject, res2.IsNonNullAndSuccess(), fileName));
				}
				else
				{
					Debug.LogError("Failed CreateAndUploadDocumentReferenceFromUrlOrPath. " + path);
					// On failure the target is cleared, which calls FinishUpload on the map
					// object.
					ClearUploadTarget();
				}
			});
		}

		/// <summary>
		/// Like the other uploads, but under the "cpi" tag, which makes each selected file pass a
		/// CPI parse check before anything is created.
		/// </summary>
		public void UploadCpiLog(MapObject mapObject, Action onCancel, string[] existingNames)
		{
			_numberOfFilesLoaded = 0;
			_numberOfFilesToLoad = 0;
			SetUploadTarget(mapObject);
			var tag = "cpi";

			BrowserBridge.OnGotNumberOfFiles += SetNumberOfFiles;
			BrowserBridge.OnFileImported -= _onFileImported;
			BrowserBridge.OnFileImported += _onFileImported = (fileData, fileName) =>
				OnSelectedFileWebGl(fileData, UploadManager.GetUniqueName(fileName, existingNames), tag, _source,
					mapObject);
			UploadManager.Instance.FindCpiLogToUpload((cancelled, path) =>
				OnSelectedFile(cancelled, path, tag, _source, onCancel, existingNames, mapObject));
		}

		/// <summary>
		/// Receives from the browser how many files the user selected.
		/// </summary>
		private void SetNumberOfFiles(int obj)
		{
			_numberOfFilesToLoad = obj;
		}

		/// <summary>
		/// Read from the session when this manager is constructed, since field initializers run
		/// before the constructor body.
		/// </summary>
		private readonly string _source = SessionManager.Instance.CurrentUserTenantName;
		/// <summary>
		/// Empty, so the "cpi" checks in paths that pass _tag do not apply there; UploadCpiLog
		/// passes its own tag.
		/// </summary>
		private readonly string _tag = "";

		/// <summary>
		/// Continues a picker upload: cancel clears the target and calls onCancel; otherwise the
		/// file is checked, a content created, the file uploaded and then mapped.
		/// </summary>
		private void OnSelectedFile(bool canceled, string path, string tag, string source, [CanBeNull] Action onCancel, [CanBeNull] string[] existingFileNames,
			MapObject mapObject)
		{
			if (canceled)
			{
				ClearUploadTarget();
				onCancel?.Invoke();
				return;
			}

			// Name collisions with existingFileNames are resolved before upload; null means
			// nothing to compare against.
			var fileName = UploadManager.GetUniqueName(Path.GetFileName(path), existingFileNames);

			// A CPI file that does not parse ends the upload with onCancel, and no content is
			// created.
			if (tag.Equals("cpi") && !CanParseSelectedCpi(path))
			{
				onCancel?.Invoke();
				return;
			}

			var newFileId = Guid.NewGuid();
			SessionManager.Instance.WebClient.CreateContent(newFileId, ContentTypeConstants.DocRef, (request, response) =>
			{
				if (response.IsNonNullAndSuccess())
				{
					SessionManager.Instance.WebClient.Upload(newFileId, path, (req, res) =>
						OnMediaUploadedComplete(req, res, newFileId, fileName, tag, source, mapObject));
				}
				else
				{
					Debug.LogError("Failed creating content. " + response.FormatMessage());
				}
			});
		}

		/// <summary>
		/// Handles one browser-imported file; the counter is increased first so the last file of a
		/// selection can end the batch.
		/// </summary>
		private void OnSelectedFileWebGl(byte[] fileData, string filename, string tag, string source, MapObject mapObject)
		{
			_numberOfFilesLoaded++;

			if (tag.Equals("cpi") && !CanParseSelectedCpi(fileData))
			{
				// A failed CPI check resets the batch, which detaches both BrowserBridge handlers
				// and clears the upload target.
				Reset();
				return;
			}

			var newFileId = Guid.NewGuid();
			SessionManager.Instance.WebClient.CreateContent(newFileId, ContentTypeConstants.DocRef, (request, response) =>
			{
				if (response.IsNonNullAndSuccess())
				{
					SessionManager.Instance.WebClient.Upload(newFileId, fileData, filename, (res, req) =>
						OnMediaUploadedComplete(res, req, newFileId, filename, tag, source, mapObject));
				}
			});

			// With 3 selected files, Reset runs after the third arrives; the requests already
			// started keep running.
			if (_numberOfFilesLoaded == _numberOfFilesToLoad) Reset();
		}

		/// <summary>
		/// Treats the file as a valid CPI log if it can be read from disk and built into a
		/// CpiLogRaw; any exception means false.
		/// </summary>
		private bool CanParseSelectedCpi(string path)
		{
			try
			{
				var lasLog = new LogIoDev();
				var log = lasLog.LoadFromDisk(path);
				var wellName = log.WellboreName;
				new CpiLogRaw(Path.GetFileName(path), wellName, log.NullValues, log.Units, log.Values, log.DepthUnitSystem);
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Same check for browser bytes: they are decoded as UTF-8 and parsed by the well log
		/// manager.
		/// </summary>
		private bool CanParseSelectedCpi(byte[] bytes)
		{
			try
			{
				var logManager = DataManagerFactory.GetWellLogManager();
				var text = System.Text.Encoding.UTF8.GetString(bytes);
				logManager.LoadCpiRawLogFromText(text);
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// The mapping goes to the mapObject the upload was started for, even if the upload target
		/// has been cleared or changed in the meantime.
		/// </summary>
		private void OnMediaUploadedComplete(HTTPRequest req, HTTPResponse res, Guid newFileId, string fileName, string tag, string source, MapObject mapObject)
		{
			// On success the upload response gives the file location to map; otherwise the created
			// content is deleted and the target cleared.
			if (res.IsSuccess)
			{
				var uploadModel = JsonConvert.DeserializeObject<CreateUploadResponseModel>(res.DataAsText);
				var uploadUrl = uploadModel.result;
				SessionManager.Instance.WebClient.CreateAndUploadFileToContentMapping(newFileId, mapObject.ContentType, mapObject.ContentId,
					mapObject.DataType.ToString(), mapObject.Name.Value,
					fileName, uploadUrl, tag, source, (req2, res2) => FinishAttachment(mapObject, res2.IsNonNullAndSuccess(), fileName));
			}
			else
			{
				SessionManager.Instance.WebClient.DeleteContent(newFileId,
					(req2, res2) =>
					{
						if (res2.IsSuccess)
						{
							Pres.Utils.PlatformSpecificCodeSwitcher.Log($"Deleted Content with Id: {newFileId} since upload failed.");
						}
					});
				ClearUploadTarget();
			}
		}

		private void BrowserBridgeOnOnFileImported(byte[] fileContent, string fileName)
		{
			OnSelectedFileWebGl(fileContent, fileName, string.Empty, string.Empty, null);
		}

		/// <summary>
		/// Shows a popup naming the map object and file for either outcome, raises
		/// OnAttachedFileToMapObject and clears the upload target.
		/// </summary>
		private void FinishAttachment(MapObject mapObject, bool attachSuccess, string fileName)
		{
			UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
				attachSuccess ? $"Attached file to {mapObject}:\n{fileName}" : $"Failed to attach file to {mapObject}:\n{fileName}",
				MainCanvasUtility.ActionType.None);

			OnAttachedFileToMapObject?.Invoke();
			ClearUploadTarget();
		}

		private void ClearUploadTarget()
		{
			SetUploadTarget(null);
		}

		/// <summary>
		/// The previous target is always finished before the new one is stored, including when the
		/// new one is null.
		/// </summary>
		private void SetUploadTarget(MapObject mapObject)
		{
			if (_uploadTarget != null)
			{
				_uploadTarget.FinishUpload();
				Debug.Log($"Finished uploading for: {_uploadTarget}");
			}

			_uploadTarget = mapObject;
		}

		/// <summary>
		/// Ends a browser selection: zeroes the counters, detaches both BrowserBridge handlers and
		/// clears the upload target.
		/// </summary>
		private void Reset()
		{
			_numberOfFilesLoaded = 0;
			_numberOfFilesToLoad = 0;
			BrowserBridge.OnGotNumberOfFiles -= SetNumberOfFiles;
			BrowserBridge.OnFileImported -= _onFileImported;
			ClearUploadTarget();
		}

		#endregion

		#region Exporting

		/// <summary>
		/// Asks the server for a shapefile download URL for the given map objects, opens it and
		/// shows a popup whose action opens the downloads folder.
		/// </summary>
		public void ExportMapObjectsAsShapefileApi(List<MapObject> mapObjects, string fileName)
		{
			Pres.Utils.PlatformSpecificCodeSwitcher.Log("ExportSingleContentApi");
			SessionManager.Instance.WebClient.GetShapefileDownloadUrl(mapObjects.Select(x => x.ContentId).ToList(), fileName,
				(req, res) =>
				{
					Pres.Utils.PlatformSpecificCodeSwitcher.Log($"ExportMapObjectApi GetContent HTTPResponse success: {res?.IsSuccess}\n{res?.DataAsText}");
					// The name is replaced with a message phrase: with one map object its name is
					// used, with several a generic phrase.
					fileName = mapObjects.Count > 1 ? "Multiple shape files were" : $"{mapObjects[0].Name} was";
					if (res != null && res.IsSuccess)
					{
						try
						{
							// Parsing the URL and showing the popup sit in the try, so a bad reply
							// shows the failure popup instead.
							var downloadUrlInfo = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res.DataAsText);
							Pres.Utils.PlatformSpecificCodeSwitcher.OpenUrl(downloadUrlInfo.result);
							var directoryPath = Pres.Utils.PlatformSpecificCodeSwitcher.GetDownloadsPath();
							UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} exported successfully", MainCanvasUtility.ActionType.OpenFolder,
								() =>
								{
									// The popup action starts a shell "open" on the downloads
									// folder path.
									var veryBadCode = new ProcessStartInfo
									{
										FileName = directoryPath,
										UseShellExecute = true,
										Verb = "open"
									};
									Process.Start(veryBadCode);
								});
						}
						catch (Exception e)
						{
							UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} export failed", MainCanvasUtility.ActionType.Error);
							Pres.Utils.PlatformSpecificCodeSwitcher.Log(e.Message);
						}
					}
					else
					{
						UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} export failed", MainCanvasUtility.ActionType.Error);
						Debug.LogError("ExportMapObjectApi failed with status: " + res.FormatMessage());
					}
				});
		}

		/// <summary>
		/// Same flow as the shapefile export, using the GeoJSON download URL request.
		/// </summary>
		public void ExportMapObjectsAsGeoJsonFileApi(List<MapObject> mapObjects, string fileName)
		{
			Pres.Utils.PlatformSpecificCodeSwitcher.Log("ExportSingleContentApi");
			SessionManager.Instance.WebClient.GetGeoJsonDownloadUrl(mapObjects.Select(x => x.ContentId).ToList(), fileName,
				(req, res) =>
				{
					Pres.Utils.PlatformSpecificCodeSwitcher.Log($"ExportMapObjectApi GetContent HTTPResponse success: {res?.IsSuccess}\n{res?.DataAsText}");
					fileName = mapObjects.Count > 1 ? "Multiple shape files were" : $"{mapObjects[0].Name} was";
					if (res != null && res.IsSuccess)
					{
						try
						{
							var downloadUrlInfo = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res.DataAsText);
							Pres.Utils.PlatformSpecificCodeSwitcher.OpenUrl(downloadUrlInfo.result);
							var directoryPath = Pres.Utils.PlatformSpecificCodeSwitcher.GetDownloadsPath();
							UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} exported successfully", MainCanvasUtility.ActionType.OpenFolder,
								() =>
								{
									var veryBadCode = new ProcessStartInfo
									{
										FileName = directoryPath,
										UseShellExecute = true,
										Verb = "open"
									};
									Process.Start(veryBadCode);
								});
						}
						catch (Exception e)
						{
							UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} export failed", MainCanvasUtility.ActionType.Error);
							Pres.Utils.PlatformSpecificCodeSwitcher.Log(e.Message);
						}
					}
					else
					{
						UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($" {fileName} export failed", MainCanvasUtility.ActionType.Error);
						Debug.LogError("ExportMapObjectApi failed with status: " + res.FormatMessage());
					}
				});
		}

		/// <summary>
		/// Fetches the content's file list, downloads each file named rawdata.json
		/// (case-insensitively) and saves it as "&lt;map object name&gt;.geojson".
		/// </summary>
		public void ExportSingleContentFileBrowser(MapObject mapObject)
		{
			Pres.Utils.PlatformSpecificCodeSwitcher.Log("ExportSingleContentFileBrowser");
			SessionManager.Instance.WebClient.GetContent(mapObject.ContentId, (req, res) =>
			{
				Pres.Utils.PlatformSpecificCodeSwitcher.Log($"ExportSingleContentFileBrowser GetContent HTTPResponse success: {res?.IsSuccess}\n{res?.DataAsText}");
				if (res.IsNonNullAndSuccess())
				{
					Pres.Utils.PlatformSpecificCodeSwitcher.Log("ExportSingleContentFileBrowser pre GetSingleContentModel");
					var content = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);
					Pres.Utils.PlatformSpecificCodeSwitcher.Log("ExportSingleContentFileBrowser GetSingleContentModel success");
					if (content.success)
					{
						foreach (var file in content.result.files)
						{
							if (file.fileName.ToLower().Equals("rawdata.json"))
							{
								var url = file.url;
								SessionManager.Instance.WebClient.GetContentFromUrl(url, (req2, res2) =>
								{
									Pres.Utils.PlatformSpecificCodeSwitcher.Log($"ExportSingleContentFileBrowser GetContentFromUrl");
									if (res2.IsNonNullAndSuccess())
									{
										var jsonObj = JsonConvert.DeserializeObject<JObject>(res2.DataAsText);
										Pres.Utils.PlatformSpecificCodeSwitcher.Log($"ExportSingleContentFileBrowser JsonConvert.DeserializeObject\n{jsonObj}");
										Pres.Utils.PlatformSpecificCodeSwitcher.SaveJsonFileToDisk($"{mapObject.Name}.geojson", jsonObj);
									}
								});
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Finds the data-source sublayer with the layer's ContentId, fetches its listed items in
		/// one request and saves them as one "&lt;layer name&gt;.geojson" feature collection.
		/// </summary>
		public void ExportLayerFileBrowser(Pres.Layers.SubLayer layer)
		{
			IEditableSublayer sl = null;
			foreach (var dataSource in DataManager.Instance.DataSources)
			{
				foreach (var sublayer in dataSource.SubLayers)
				{
					// The search does not stop at a match, so the last matching sublayer is used.
					if (sublayer.ContentId.Equals(layer.ContentId))
					{
						sl = sublayer;
					}
				}
			}

			// Nothing happens when no data source holds the sublayer.
			if (sl == null) return;

			SessionManager.Instance.WebClient.GetListCosmosItems(sl.LayerContent, (req, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var items = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
					var mapObjects = JsonConvert.DeserializeObject<Feature[]>(items.result.ToString());
					var fc = new FeatureCollection(mapObjects.ToList());
					Pres.Utils.PlatformSpecificCodeSwitcher.SaveJsonFileToDisk(layer.Name + ".geojson", fc);
				}
			});
		}

		/// <summary>
		/// Carries each downloaded feature, or null for a failed one, to TryExport during a full
		/// layer export.
		/// </summary>
		private event Action<Feature> OnGotFeature;
		private int _numberOfObjectsToExport;
		private int _numberOfObjectsDownloaded;
		private List<Feature> _exportObjects;
		private string _exportName;
		private Guid _exportMapObjectId;
		private DataType _exportMapObjectDataType;

		/// <summary>
		/// Full export: downloads every object of the sublayer one by one and writes the file once
		/// all requests finish.
		/// </summary>
		public void ExportLayerFullFileBrowser(Pres.Layers.SubLayer layer)
		{
			// Export state is reset here, so only one full export runs at a time.
			_numberOfObjectsToExport = 0;
			_numberOfObjectsDownloaded = 0;
			_exportObjects = new List<Feature>();
			_exportName = layer.Name;
			IEditableSublayer sl = null;
			foreach (var dataSource in DataManager.Instance.DataSources)
			{
				foreach (var sublayer in dataSource.SubLayers)
				{
					if (sublayer.ContentId.Equals(layer.ContentId))
					{
						sl = sublayer;
					}
				}
			}

			if (sl == null) return;
			// The expected count is the number of content ids listed; with none, no request is
			// made and no file is written.
			_numberOfObjectsToExport = sl.LayerContent.Count;
			// Detached again in TryExport once the file is written.
			OnGotFeature += TryExport;
			foreach (var id in sl.LayerContent)
			{
				GetFeature(id);
			}
		}

		/// <summary>
		/// Collects each feature that arrived (null for one that failed) and writes the file once
		/// every object's request has finished.
		/// </summary>
		private void TryExport(Feature f)
		{
			if (f != null) _exportObjects.Add(f);
			// Runs on every arrival; for 4 objects the file is written on the fourth, whichever
			// order they come in.
			if (_numberOfObjectsDownloaded.Equals(_numberOfObjectsToExport))
			{
				var name = _exportName + ".geojson";
				var fc = new FeatureCollection(_exportObjects);
				Pres.Utils.PlatformSpecificCodeSwitcher.SaveJsonFileToDisk(name, fc);
				OnGotFeature -= TryExport;
			}
		}

		/// <summary>
		/// Gets the raw-data download URL for one object, then the feature itself, counting it as
		/// done on any outcome.
		/// </summary>
		private void GetFeature(Guid contentId)
		{
			SessionManager.Instance.WebClient.GetDownloadUrl(
				contentId,
				FileNameConstants.RawDataFileName,
				(_, getDownloadUrlRes) =>
				{
					if (getDownloadUrlRes.IsNonNullAndSuccess())
					{
						var url = JsonConvert.DeserializeObject<GetDownloadUrlModel>(getDownloadUrlRes.DataAsText).result;

						SessionManager.Instance.WebClient.GetContentFromUrl(url, (req2, res2) =>
						{
							// Counted once the feature has arrived or failed, so the file waits for the last one.
							_numberOfObjectsDownloaded++;
							OnGotFeature?.Invoke(res2.IsNonNullAndSuccess() ? JsonConvert.DeserializeObject<Feature>(res2.DataAsText) : null);
						});
					}
					else
					{
						// A failed URL request still counts, so the export does not wait forever
						// for this object.
						_numberOfObjectsDownloaded++;
						OnGotFeature?.Invoke(null);
					}
				});
		}

		/// <summary>
		/// Opens the URL of each rawdata.json file in the content's file list.
		/// </summary>
		public void ExportContent(MapObject mapObject)
		{
			SessionManager.Instance.WebClient.GetContent(mapObject.ContentId, (req, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var content = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);
					if (content.success)
					{
						foreach (var file in content.result.files)
						{
							if (file.fileName.ToLower().Equals("rawdata.json"))
							{
								Pres.Utils.PlatformSpecificCodeSwitcher.OpenUrl(file.url);
							}
						}
					}
				}
			});
		}

		#endregion

		#region Deleting MapObjects

		/// <summary>
		/// Deletes map objects on the server and from their sublayers, then removes them from
		/// search.
		/// </summary>
		public void DeleteContent(IEnumerable<MapObject> mapObjectsToDelete)
		{
			// Materialized once, because the sequence is read several times below.
			var mapObjects = mapObjectsToDelete as MapObject[] ?? mapObjectsToDelete.ToArray();
			var prospectMapObjectIdsToDelete = mapObjects
				.Where(x => x.DataType.Equals(DataType.Prospect))
				.Select(x => x.ContentId)
				.ToList();

			// Only licences with content type "ApplicationArea" go to the application manager.
			var applicationAreaMapObjectIdsToDelete = mapObjects
				.Where(x => x.DataType.Equals(DataType.Licence) && x.ContentType == "ApplicationArea")
				.Select(x => x.ContentId)
				.ToList();

			// Both manager deletions are started without handling their results.
			if (prospectMapObjectIdsToDelete.Count > 0)
				DataManagerFactory.GetProspectManager().DeleteMultiple(prospectMapObjectIdsToDelete, (success, message) => { });

			if (applicationAreaMapObjectIdsToDelete.Count > 0)
				DataManagerFactory.GetApplicationManager().DeleteMultiple(applicationAreaMapObjectIdsToDelete, (success, message) => { });

			// Ids are grouped by their sublayer so each sublayer removes its ids in one call; ids
			// without a sublayer are dropped here.
			var idLayerDict = mapObjects
				.Select(mo => new { ContentId = mo.ContentId, Sublayer = ContentFactory.GetSubLayerForContentId(mo.ContentId) })
				.Where(x => x.Sublayer != null).GroupBy(x => x.Sublayer, x => x.ContentId);

			foreach (var grouping in idLayerDict)
			{
				var sublayerItems = grouping.Key;
				var idsToDelete = grouping.ToList();
				if (idsToDelete.Count > 0)
				{
					try
					{
						// A failure is logged per sublayer, so the other sublayers still get their
						// removals.
						sublayerItems.RemoveContent(idsToDelete);
					}
					catch (Exception e)
					{
						Debug.LogError("Failed to remove content list from sublayer " + sublayerItems.Name + ". Error: " + e.Message);
					}
				}
			}

			if (mapObjects.Length != 0)
				SearchManager.GetManager().RemoveKeys(mapObjects.ToList());
		}

		/// <summary>
		/// Looks up the map object and removes and deletes it through its layer, which must be a
		/// MapObjectSubLayer.
		/// </summary>
		public void DeleteMapObjectFromId(Guid id)
		{
			var mapObject = ContentFactory.FindMapObject(id);
			var layer = mapObject.Layer;
			((MapObjectSubLayer)layer).RemoveAndDeleteMapObjects(new[] { mapObject });
		}

		private void DeleteMapObject(MapObject mapObject)
		{
			mapObject.IsRemoved.Value = true;
		}

		/// <summary>
		/// Creates the cluster renderer from the prefab beside the cluster controller in the main
		/// canvas.
		/// </summary>
		public void InitClusters()
		{
			var pc = UnityEngine.Object.FindObjectOfType<PrefabContainer>();
			ClusterRenderer = UnityEngine.Object.Instantiate(pc.ModelContainer.ClusterPrefab, UiManager.Instance.Canvases.MainCanvas.ClusterController.transform.parent)
				.Init();
			ClusterRenderer.gameObject.name = "ClusterManager";
			// Placed second among its siblings, which sets its drawing order in the canvas.
			ClusterRenderer.transform.SetSiblingIndex(1);
		}

		#endregion

		/// <summary>
		/// Pushes new features into already loaded content, or loads the layer when its source has
		/// no content yet.
		/// </summary>
		public void RefreshAndDrawFeatures(IEnumerable<Feature> features, IEditableDataSource dataSource, IEditableSublayer layer)
		{
			if (ContentFactory.TryGetContent(dataSource.ContentId, out IContent content))
			{
				// A sublayer missing from the loaded main layer is attached first, so the features
				// have a layer to go into.
				if (!content.Layer.ChildLayers.Any(x => x.ContentId.Equals(layer.ContentId)))
				{
					(content.Layer as MapObjectMainLayer).AddSubLayer(layer as DataLayer.SubLayer);
				}

				(content as AbstractContent).CreateOrUpdate(features, layer, true);
			}
			else
			{
				// Auto-loads only small layers: 50 objects loads, 51 does not.
				if (layer.NumberOfObjects <= _autoLoadMaxContent)
				{
					LoadAndDrawData(dataSource, new[] { layer });
				}
			}
		}

		/// <summary>
		/// Replaces each object's colour attributes with a single "&lt;layer name&gt; theme" entry
		/// set to "default" and makes it the active attribute.
		/// </summary>
		public void SetDefaultColor(IEnumerable<MapObject> content)
		{
			foreach (var mapObject in content)
			{
				mapObject.ColorableAttributeDict.Clear();
				mapObject.ColorableAttributeDict.Add(mapObject.Layer.Name + " theme", "default");
				mapObject.ActiveAttribute.Value = mapObject.ColorableAttributeDict.Keys.FirstOrDefault();
			}
		}

		/// <summary>
		/// Picks the requested keys out of a search record; array values become lists of lowercase
		/// strings and other values become their strings.
		/// </summary>
		private Dictionary<string, object> GetAttributeValue(Dictionary<string, object> attributeValues, IEnumerable<string> presetColorAttribute)
		{
			var attributeValueDictionary = new Dictionary<string, object>();
			// Null inputs are logged and give an empty dictionary.
			if (attributeValues == null)
			{
				Debug.LogError("Attribute values are null in GetAttributeValue function.");
				return attributeValueDictionary;
			}

			if (presetColorAttribute == null)
			{
				Debug.LogError("PresetColorAttribute is null in GetAttributeValue function.");
				return attributeValueDictionary;
			}

			foreach (var attrValueKey in presetColorAttribute)
			{
				// Requested keys missing from the record are skipped.
				if (attributeValues.ContainsKey(attrValueKey))
				{
					try
					{
						if (attributeValues[attrValueKey] is JArray jArrayAttr)
						{
							var mapList = new List<string>();
							foreach (var token in jArrayAttr)
							{
								// Objects have child tokens and contribute their first property's
								// value; plain values contribute themselves: [{"n":"Oil"},"Gas"]
								// becomes ["oil","gas"].
								if (token.Any())
								{
									var valueDict = token.ToObject<Dictionary<string, string>>();
									if (valueDict != null)
									{
										var value = valueDict.First().Value;
										mapList.Add(value.ToLower());
									}
								}
								else
								{
									mapList.Add(token.ToString().ToLower());
								}
							}

							attributeValueDictionary.Add(attrValueKey, mapList);
						}
						else
						{
							attributeValueDictionary.Add(attrValueKey, attributeValues[attrValueKey].ToString());
						}
					}
					catch (Exception e)
					{
						// The error is logged with the value's type and then rethrown to the
						// caller.
						Debug.LogError("Error in parsing attribute values" + e.Message + " " + attributeValues[attrValueKey].GetType());
						throw;
					}
				}
			}

			return attributeValueDictionary;
		}

		#region Colors

		private readonly int _autoLoadMaxContent = 50;
		/// <summary>
		/// Failure counts per request object, so a resent request finds its own count.
		/// </summary>
		private readonly Dictionary<HTTPRequest, int> _retryRequests = new Dictionary<HTTPRequest, int>();
		private const int MaxRetries = 3;
		public Action<bool> OnGotTableAttribute { get; set; }
		public Action OnGotColorAttribute { get; set; }
		public List<TableAttributesContent> TableAttributes { get; }

		/// <summary>
		/// Fetches filter values for the requested attributes of every object in a layer and stores
		/// them as colourable attributes on the matching map objects.
		/// </summary>
		public void GetColorAttributeValues(MapObjectSubLayer layer, string[] attributeValue)
		{
			var dataType = layer.DataType;
			var contentType = layer.ContentType;
			// The first map object's content type, when there is one, is used in place of the
			// layer's.
			var contentFromObject = layer.MapObjects.FirstOrDefault();
			if (contentFromObject != null)
				contentType = contentFromObject.ContentType;

			// Each attribute is requested as "FilterValues.<name>", plus ReferenceContentId to
			// match records to map objects.
			var attrValues = attributeValue.Select(item => "FilterValues." + item).ToList();
			attrValues.Add("ReferenceContentId");

			var queryParameters = new[]
			{
				new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.FilterData),
				new QueryParameterDto("AND", "ReferenceDataType", "=", dataType.ToString()),
				new QueryParameterDto("AND", "ReferenceContentType", "=", contentType)
			};
			var filter = new SearchFilterDto(attrValues, queryParameters);
			SessionManager.Instance.WebClient.Search(filter, (req, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var jsonObj = JsonConvert.DeserializeObject<JObject>(res.DataAsText);
					var results = jsonObj?.GetValue("result")?.Values<JObject>().ToList();
					if (results != null)
						foreach (var featureForColor in results)
						{
							var atvalueDict = featureForColor.ToObject<Dictionary<string, object>>();
							var attributeValueDictionary = GetAttributeValue(atvalueDict, attributeValue);
							var guid = Guid.Parse(featureForColor["ReferenceContentId"]?.ToString() ?? string.Empty);
							if (layer.FindById(guid) is MapObject mapObject)
							{
								foreach (var value in attributeValueDictionary)
								{
									// TryAdd keeps any value an object already has for that key.
									mapObject.ColorableAttributeDict.TryAdd(value.Key, attributeValueDictionary[value.Key]);
								}

								if (mapObject.DataType == DataType.Discovery)
								{
									UpdateDiscoveryActiveStatus(mapObject);
								}

								// The first requested attribute becomes each matched object's
								// active attribute.
								mapObject.ActiveAttribute.Value = attributeValue.First();
								// OnGotColorAttribute fires once, on the first matched object; the
								// flag is never reset in this class.
								if (!_gotAttributeValues)
								{
									_gotAttributeValues = true;
									OnGotColorAttribute?.Invoke();
								}
							}
						}
				}
				else
				{
					// First failure adds the request at 0 and resends; each later failure resends
					// while the stored count is at most 3, so counts go 0, 1, 2, 3 and a fifth
					// failure stops.
					if (!_retryRequests.TryGetValue(req, out var retries))
					{
						_retryRequests.Add(req, 0);
						Retry(req);
					}
					else
					{
						if (retries <= MaxRetries) Retry(req);
					}

					void Retry(HTTPRequest request)
					{
						// Reads the count for the log and then increments the stored value.
						var count = _retryRequests[request]++;
						Debug.LogError($"Failed getting PresetColorAttribute for: {dataType}. Retries: {count}");
						request.Send();
					}
				}
			});
		}

		private bool _gotAttributeValues;


		/// <summary>
		/// A discovery whose "Activity Status" is "Included in other discovery" takes the status of
		/// the Field-type object named by its FieldName property.
		/// </summary>
		private void UpdateDiscoveryActiveStatus(MapObject mapObject)
		{
			if (!mapObject.ColorableAttributeDict.ContainsKey("Activity Status")) return;

			if (!"Included in other discovery".Equals(mapObject.ColorableAttributeDict["Activity Status"])) return;

			// Uses the first sublayer with DataType.Field; each missing piece below returns
			// without change.
			var discoveryLayer = LayerManager.Instance.SubLayers.FirstOrDefault(x => x.DataType == DataType.Field) as MapObjectSubLayer;
			if (discoveryLayer == null) return;

			if (!mapObject.Feature.Properties.ContainsKey("FieldName")) return;
			var discoveryField = discoveryLayer.FindByName(mapObject.Feature.Properties["FieldName"].ToString());
			if (discoveryField == null || !discoveryField.ColorableAttributeDict.ContainsKey("Activity Status")) return;

			mapObject.ColorableAttributeDict["Activity Status"] = discoveryField.ColorableAttributeDict["Activity Status"];
		}

		/// <summary>
		/// Refreshes the colourable attributes of one map object and reapplies the layer's active
		/// attribute.
		/// </summary>
		public void GetColorAttrValForSingleMapObject(MapObjectSubLayer layer, MapObject mapObject)
		{
			//get all the colorableattributes (filtervalues) for a single mapobject
			var attributeValue = layer.ColorableAttribute.AttributeWithPresetColor.Where(x => x != layer.Name + " theme").ToArray();
			var attrValues = attributeValue.Select(item => "FilterValues." + item).ToList();

			attrValues.Add("ReferenceContentId");

			// The query covers all filter records of the object's data and content type; the match
			// to this object happens in the loop below.
			var queryParameters = new[]
			{
				new QueryParameterDto("AND", "ContentType", "=", "FilterData"),
				new QueryParameterDto("AND", "ReferenceDataType", "=", mapObject.DataType.ToString()),
				new QueryParameterDto("AND", "ReferenceContentType", "=", mapObject.ContentType)
			};
			var filter = new SearchFilterDto(attrValues, queryParameters);
			var str = JsonConvert.SerializeObject(filter);

			SessionManager.Instance.WebClient.Search(filter, (req, res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					var jsonObj = JsonConvert.DeserializeObject<JObject>(res.DataAsText);
					var results = jsonObj?.GetValue("result")?.Values<JObject>().ToList();
					if (results != null)
						foreach (var attrVal in results)
						{
							try
							{
								var val = Guid.Parse(attrVal["ReferenceContentId"]?.ToString() ?? string.Empty);
								// Records for other objects are skipped by comparing
								// ReferenceContentId.
								if (!val.Equals(mapObject.ContentId)) continue;
							}
							catch (Exception e)
							{
								Console.WriteLine(e);
								throw;
							}

							var atvalueDict = attrVal.ToObject<Dictionary<string, object>>();
							var attributeValueDictionary = GetAttributeValue(atvalueDict, attributeValue);
							// The object's attributes are replaced with those picked from its
							// record.
							mapObject.ColorableAttributeDict.Clear();
							mapObject.ColorableAttributeDict = attributeValueDictionary;

							if (mapObject.DataType == DataType.Discovery)
							{
								UpdateDiscoveryActiveStatus(mapObject);
							}

							// A default theme entry is added, keyed by the lowercase layer name
							// followed by "theme".
							mapObject.ColorableAttributeDict.Add(mapObject.Layer.Name.ToLower() + "theme", "default");
							// When the active attribute already has the layer's value,
							// OnValueChanged is invoked directly so listeners rerun with the new
							// values.
							if (mapObject.ActiveAttribute.Value == layer.ColorableAttribute.ActiveAttribute.ValueName)
							{
								mapObject.ActiveAttribute.OnValueChanged?.Invoke();
							}
							else
							{
								mapObject.ActiveAttribute.Value = layer.ColorableAttribute.ActiveAttribute.ValueName;
							}

							OnGotColorAttribute?.Invoke();
						}
				}
				else
				{
					Debug.LogError("Error: " + res.FormatMessage());
					// A failed request is sent again by calling this method anew.
					GetColorAttrValForSingleMapObject(layer, mapObject);
				}
			});
		}

		#endregion

		#region View

		public void Set2DViewMode()
		{
			CurrentViewType = _viewModeMap;
		}

		/// <summary>
		/// With no view type, GetAtPoint returns the empty collection.
		/// </summary>
		public void SetCustomViewMode()
		{
			CurrentViewType = null;
		}
		
		public IEnumerable<MapObject> GetAtPoint(Vector2 screenPosition)
		{
			return CurrentViewType?.ScreenPointSelect(screenPosition) ?? MapObject.EmptyCollection;
		}

		#endregion

		#region Utils

		public void CheckFilterStatus()
		{
			bool isFiltering = false;
			AnyMapObjectFiltered.Value = isFiltering;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a data type EnsureDataType has not created.
		/// </summary>
		public MapObject FindMapObject(DataType dataType, string name)
		{
			return _dataTypeContent[dataType].FindByName(name);
		}

		public MapObject FindMapObject(Guid contentId)
		{
			return ContentFactory.FindMapObject(contentId);
		}

		/// <summary>
		/// False for sources never loaded and for sources since unloaded.
		/// </summary>
		public bool IsDataLoaded(Guid dataSource)
		{
			if (!_dataSourceStatus.ContainsKey(dataSource)) return false;
			return _dataSourceStatus[dataSource];
		}

		#endregion
	}
}
