/*
 * Presents one wellbore in the well view: it draws the path as a pooled tube, builds lists of
 * plottable sources from the well's LANMEDEX logs and metadata, and turns a chosen source into
 * graph, tooltip or pie-chart models. The constructor starts the path, CPI, cuttings-photo,
 * metadata and LANMEDEX loads. Each completion calls TryDirtyPlotSources, which schedules a full
 * rebuild of the source lists for the next frame once neither collection is loading, and then
 * raises OnPlotSourcesChanged. Path points are shifted so the wellhead sits at x = y = 0.
 * MdUtmPoints keeps that geometry, while RenderedUtmPoints is what the tube draws; welltop and CPI
 * sub-tubes are cut from RenderedUtmPoints by depth. Several caches are static and shared by every
 * viewer, so collections returned from them are overwritten by the next call, and Dispose returns
 * the tube to its pool and detaches the loading listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using UnityEngine;
using LogType = Dorvorio.Models.WellLogs.LogType;
using CuttingsRgb = Dorvorio.Pres.MapObjects.WellboreData.CuttingsRgb;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
	public partial class WellpathViewer : IDisposable
	{
		/// <summary>
		/// The wellbore this viewer shows; the metadata, LANMEDEX, path and CPI properties below
		/// read through it on every access, so they follow whatever the wellbore currently holds.
		/// </summary>
		public readonly Wellbore Wellbore;
		public bool HasVisibleXrfGraph;
		/// <summary>
		/// Disposed in Dispose when set; the null-conditional call there tolerates it never being
		/// assigned.
		/// </summary>
		private ImageCollectionLoader _corePhotosLoader;

		public WellMetadataCollection Metadata
		{
			get
			{
				return Wellbore.WellMetadataCollection;
			}
		}

		public LanmedexDataCollection LanmedexData
		{
			get
			{
				return Wellbore.LanmedexData;
			}
		}

		public Wellpath Wellpath
		{
			get
			{
				return Wellbore.Wellpath;
			}
		}

		public CpiLog CpiLog
		{
			get
			{
				return Wellbore.CpiLog;
			}
		}

		public bool HasTrajectory
		{
			get
			{
				return Wellpath.HasTrajectoryData;
			}
		}
		/// <summary>
		/// Null-safe through both CpiLog and LogContent: either being null, or HasData being null,
		/// gives false.
		/// </summary>
		public bool HasCpi
		{
			get
			{
				bool? hasData = this.CpiLog?.LogContent?.HasData;
				return hasData.GetValueOrDefault();
			}
		}
		
		/// <summary>
		/// Only LogContent may be null here, giving false; CpiLog itself is dereferenced directly,
		/// so it must be non-null when this is read.
		/// </summary>
		public bool HasCoal
		{
			get
			{
				return this.CpiLog.LogContent?.HasCoal ?? false;
			}
		}

		/// <summary>
		/// The source lists are filled only by RefreshPlotSources, so this stays false until the
		/// first deferred rebuild has run, even when the data is already loaded.
		/// </summary>
		public bool HasPlottableData
		{
			get
			{
				return HasPlottableLanmedexData || HasPlottableMetaData;
			}
		}

		public bool HasPlottableLanmedexData
		{
			get
			{
				return this._lanmedexPlotSources.Count > 0;
			}
		}

		public bool HasPlottableMetaData
		{
			get
			{
				return this._metaDataSources.Count > 0;
			}
		}

		/// <summary>
		/// Reads the current value of the LANMEDEX loading watchable; TryDirtyPlotSources and
		/// RefreshIsLoading use it to decide whether a rebuild may run.
		/// </summary>
		private bool LanmedexDataLoading
		{
			get
			{
				return this.LanmedexData.IsLoading.Value;
			}
		}

		private bool MetadataLoading
		{
			get
			{
				return this.Metadata.IsLoading.Value;
			}
		}

		/// <summary>
		/// Becomes true once GetPhotoStrip has delivered a strip to the wellbore;
		/// UpdateCuttingsStripLabel does nothing until then.
		/// </summary>
		public bool HasCuttingsPhotoStrip
		{
			get
			{
				return this.Wellbore.CuttingsPhotos.CuttingsImageStrip != null;
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy. RefreshPlotSources clears and refills it in
		/// place, so anything holding the enumerable sees each rebuild, and enumerating it during a
		/// rebuild would see a partial list.
		/// </summary>
		public IEnumerable<PlotSource> LanmedexPlotSources
		{
			get
			{
				return this._lanmedexPlotSources;
			}
		}

		public IEnumerable<PlotSource> MetaDataSources
		{
			get
			{
				return this._metaDataSources;
			}
		}

		/// <summary>
		/// True once AddWelltopSources has found at least one metadata source that passes
		/// IsValidWelltopSource.
		/// </summary>
		public bool HasWelltopSources
		{
			get
			{
				return this._welltopSources.Count > 0;
			}
		}

		public IEnumerable<PlotSource> WelltopSources
		{
			get
			{
				return this._welltopSources;
			}
		}

		/// <summary>
		/// Lazily creates one static pool shared by every viewer. Create makes a new GameObject
		/// carrying a TubeObject, get reactivates it, and return deactivates it, clears its
		/// sub-tubes and removes its hover listeners, so a tube reused for another well carries
		/// none of the previous well's state.
		/// </summary>
		private static Pool<TubeObject> VisualizerPool
		{
			get
			{
				return WellpathViewer._visualizerPool ?? (WellpathViewer._visualizerPool = new Pool<TubeObject>(() =>
				{
					TubeObject tube = new GameObject("Wellpath visualizer").AddComponent<TubeObject>();
					tube.AddPositionToSubTubes = true;
					tube.ResetWorldPositionSubTubes = true;
					return tube;
				}, delegate(TubeObject t)
				{
					t.gameObject.SetActive(true);
				}, delegate(TubeObject t)
				{
					t.gameObject.SetActive(false);
					t.ClearSubTubes(false);
					t.IsHovered.RemoveAllListeners();
				}));
			}
		}

		/// <summary>
		/// Looked up again on every access through the main canvas popups container, using the well
		/// navigation UI's popup parent.
		/// </summary>
		private ImagePreviewPopup ImagePreviewPopup
		{
			get
			{
				return AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ImagePreviewPopup>(this.WellNav.UiController.PopupParent);
			}
		}

		/// <summary>
		/// Must run before any viewer is constructed: the constructor calls the label constructor
		/// for its pointer label, and UpdateLabel takes labels from this pool.
		/// </summary>
		public static void SetReferences(Pool<WellpathLabel> labelPool, Func<WellpathLabel> labelConstructor)
		{
			WellpathViewer._labelPool = labelPool;
			WellpathViewer._pointerLabelConstructor = labelConstructor;
		}

		public WellpathTaskbarItem UiItem { get; private set; }

		/// <summary>
		/// X position for the next bar graph: the right edge of the last graph in GraphsForOffset
		/// plus GraphSpacing. With no graphs it is just GraphSpacing. Example: a last graph at x 10
		/// with width 120 gives 10 + 120 + 5 = 135.
		/// </summary>
		public float GraphOffset()
		{
			BarPlotGraph barPlotGraph = this.GraphsForOffset.LastOrDefault<BarPlotGraph>();
			return (barPlotGraph != null) ? (barPlotGraph.AnchoredPositionX + barPlotGraph.RectTr.Width() + GraphSpacing) : GraphSpacing;
		}

		/// <summary>
		/// Starts with TVD only; OnWellpathDataLoaded adds MD once the path has data.
		/// </summary>
		public IEnumerable<DepthScale> AvailableDepthScales
		{
			get
			{
				return this._availableDepthScales;
			}
		}

		/// <summary>
		/// Path points relative to OrigoOffsetUtm with repeated points removed; this is the
		/// measured geometry that SetPathDepthMd blends toward.
		/// </summary>
		public Vector3[] MdUtmPoints { get; private set; }

		/// <summary>
		/// Same length as MdUtmPoints but a separate array. This is what the tube, the sub-tubes,
		/// the labels and the pointer lookup use, and SetPathDepthMd overwrites its elements in
		/// place.
		/// </summary>
		public Vector3[] RenderedUtmPoints { get; private set; }

		/// <summary>
		/// First path point with z set to 0. Subtracting it moves the wellhead to x = y = 0 while
		/// leaving depths unchanged. First throws on an empty point list, so callers check
		/// Wellpath.HasData before reading it.
		/// </summary>
		private Vector3 OrigoOffsetUtm
		{
			get
			{
				return this.Wellpath.Points.First<Vector3>().SetZ(0f);
			}
		}

		/// <summary>
		/// The tube's world position, which OnCameraUpdated and SetFlatOn move; labels add its y to
		/// their world position.
		/// </summary>
		public Vector3 OrigoOffsetWorld
		{
			get
			{
				return this._visualizer.transform.position;
			}
		}

		/// <summary>
		/// Flattening offset set by SetFlatOn from a welltop depth; 0 until then. Pointer and
		/// screen depth conversions subtract it.
		/// </summary>
		public float DepthOffsetUtm { get; private set; }

		public float DepthOffsetWorld { get; private set; }

		/// <summary>
		/// UTM depth range shown between the top and the bottom of the screen, written by
		/// RefreshVisibleDepthRange and used by UpdateLabel to skip off-screen labels.
		/// </summary>
		public FloatRange VisibleDepthRangeUtm { get; private set; }

		/// <summary>
		/// z of the first and last MdUtmPoints, so From is the top of the path and To its bottom.
		/// </summary>
		public FloatRange UtmDepthRange { get; private set; }

		/// <summary>
		/// Absolute values of both ends, for comparison with positive log depth ranges. Example:
		/// -100 to -2500 becomes 100 to 2500.
		/// </summary>
		public FloatRange UtmDepthRangeAbs
		{
			get
			{
				return new FloatRange(Mathf.Abs(this.UtmDepthRange.From), Mathf.Abs(this.UtmDepthRange.To));
			}
		}

		/// <summary>
		/// Set only by SetFlatOn, from the flattened top down to the flattened bottom of the path
		/// in world units.
		/// </summary>
		public FloatRange WorldRangeY { get; private set; }
		/// <summary>
		/// Resolved from CameraManager on first use and then kept for the life of the viewer.
		/// </summary>
		private WellpathNavigationHandler WellNav
		{
			get
			{
				return this._wellNav ?? (this._wellNav = CameraManager.Instance.WellpathCamera);
			}
		}

		public WellpathViewer(Wellbore wellbore, WellViewLabel label)
		{
			this.Wellbore = wellbore;
			this.Label = label;
			this.IsHovered.RemoveAllListeners();
			// The viewer counts as hovered when either its label or its tube is hovered; both feed
			// RefreshIsHovered.
			label.IsHovered.OnValueChanged = (Action)Delegate.Combine(label.IsHovered.OnValueChanged, new Action(this.RefreshIsHovered));
			// Every change of the pending-rebuild flag recomputes IsLoading, so clearing it after
			// a rebuild can end the loading state.
			this.HasPendingSourceUpdate.OnValueChanged = (Action)Delegate.Combine(this.HasPendingSourceUpdate.OnValueChanged, new Action(this.RefreshIsLoading));
			// Taken from the shared pool and handed back in Dispose; it is renamed after the well
			// for easier identification in the scene.
			this._visualizer = WellpathViewer.VisualizerPool.Get();
			this._visualizer.name = (string)wellbore.Name;
			this._visualizer.IsHovered.OnValueChanged = (Action)Delegate.Combine(this._visualizer.IsHovered.OnValueChanged, new Action(this.RefreshIsHovered));
			// Keeps the path radius in step with the camera's field of view on every zoom change.
			CameraManager.Instance.OnZoomChanged += this.RefreshWellpathThickness;
			this.OnPlotSourcesChanged += this.RefreshIsLoading;
			// Uses whatever path points exist right now. If the path has not loaded yet this logs
			// an error and returns, and OnWellpathDataLoaded repeats the same geometry setup when
			// loading finishes.
			this.RefreshWellpathData(true);
			// The path, CPI and photo-strip callbacks each end in TryDirtyPlotSources, so any of
			// them arriving can lead to a rebuild of the source lists.
			this.Wellpath.LoadData(new Action<Wellpath>(this.OnWellpathDataLoaded));
			wellbore.CpiLog.GetData(new Action<CpiLog>(this.CpiLoaded));
			wellbore.CuttingsPhotos.GetPhotoStrip(new Action<CuttingsImageStrip>(this.CuttingsPhotoStripLoaded));
			// Metadata completion calls TryDirtyPlotSources, and so does every later change of the
			// metadata loading flag, so a rebuild follows each time metadata stops loading.
			this.Metadata.Load(new Action(this.TryDirtyPlotSources), true);
			this.Metadata.IsLoading.OnValueChanged = (Action)Delegate.Combine(this.Metadata.IsLoading.OnValueChanged, new Action(this.TryDirtyPlotSources));
			// The LANMEDEX collection is watched the same way: when its loading flag changes the
			// sources are dirtied, and when its download progress changes the blended progress is
			// refreshed.
			this.LanmedexData.Load();
			this.LanmedexData.IsLoading.OnValueChanged = (Action)Delegate.Combine(this.LanmedexData.IsLoading.OnValueChanged, new Action(this.TryDirtyPlotSources));
			this.LanmedexData.DownloadProgress.OnValueChanged = (Action)Delegate.Combine(this.LanmedexData.DownloadProgress.OnValueChanged, new Action(this.RefreshIsLoading));
			// Runs once so IsLoading and DownloadProgress reflect the loads just started, before
			// any of their watchables change.
			this.RefreshIsLoading();
			this.TryDirtyPlotSources();
			// Requires SetReferences to have supplied the label constructor.
			this._pointerLabel = WellpathViewer._pointerLabelConstructor();
			this.Label.Init(this);
			// Runs last because it styles the tube, the well label and the pointer label, all of
			// which exist only from this point on.
			this.SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		private void RefreshIsHovered()
		{
			// OR of the two hover sources, so moving from the label onto the tube keeps the viewer
			// hovered.
			this.IsHovered.Value = (this.Label.IsHovered || this._visualizer.IsHovered);
		}

		private void RefreshIsLoading()
		{
			// Load percentage is a 50/50 blend: metadata counts as a flat 50 once it stops
			// loading, and LANMEDEX download progress contributes half its own percent. Example:
			// metadata done and LANMEDEX at 40% gives 50 + 20 = 70.
			int GetLoadPercentage()
			{
				int percentage = 0;
				float weight = 0.5f;
				if (!this.MetadataLoading)
				{
					percentage += (int)(100f * weight);
				}
				LoadingProgress lanmedexProgress = this.LanmedexData.DownloadProgress.Value;
				percentage += (int)(lanmedexProgress.Percent * weight);
				return percentage;
			}

			this.DownloadProgress.Value = new LoadingProgress(100, GetLoadPercentage());
			// Loading lasts while a rebuild is pending or either collection is still loading; the
			// percentage above only describes download progress.
			this.IsLoading.Value = (this.HasPendingSourceUpdate || this.LanmedexDataLoading || this.MetadataLoading);
		}

		/// <summary>
		/// Stores the horizontal position as a ratio that OnCameraUpdated maps onto the visible
		/// width, then rebuilds the welltop and CPI sub-tubes.
		/// </summary>
		public void UpdatePosition(float positionX)
		{
			this._ratioPosition = positionX;
			this.RegenerateAllSubTubes();
		}

		/// <summary>
		/// Delay in seconds before a non-instant RefreshWellpathData runs its update.
		/// </summary>
		private float UpdateDataDelay
		{
			get
			{
				return 1f;
			}
		}

		/// <summary>
		/// Marks sources as pending even while data is still loading, so IsLoading stays true; the
		/// actual rebuild is deferred until both metadata and LANMEDEX data have finished.
		/// </summary>
		private void TryDirtyPlotSources()
		{
			this.HasPendingSourceUpdate.Value = true;
			if (this.MetadataLoading || this.LanmedexDataLoading)
			{
				return;
			}
			// Scheduled for the next frame under an id built from the well's name; the metadata
			// and LANMEDEX checks above must both pass first.
			InputHandler.Instance.CallNextFrameId(this.Wellbore.Name + "_DirtyPlotSources", new Action(this.RefreshPlotSources));
		}

		/// <summary>
		/// Rebuilds all plot source lists from scratch. Order matters: LANMEDEX sources first, then
		/// metadata sources (which also receives composite logs from the LANMEDEX pass), then welltop
		/// sources, which are filtered out of the metadata list.
		/// </summary>
		private void RefreshPlotSources()
		{
			// Maps each LANMEDEX log onto fixed plot sources by file name. An XRF file gives
			// major-element, trace-element and ratio sources; an XRD or combined QEMSCAN file
			// gives one mineral source; a QEMSCAN file gives five mineral and lithotype views. Any
			// other file falls back to the plot types the log declares.
			void AddLanmedexSources()
			{
				foreach (ILogInfo logInfo in this.LanmedexData.Logs)
				{
					string name = logInfo.Name;
					PlotItemType[] plotTypes;
					switch (name)
					{
						case "CUTTINGS_XRF_1.LAS":
							AddLanmedexSource(logInfo, PlotItemType.MajorElement, PlotInputType.Selection);
							AddLanmedexSource(logInfo, PlotItemType.TraceElement, PlotInputType.Selection);
							AddLanmedexSource(logInfo, PlotItemType.RatioElement, PlotInputType.Selection);
							break;
						case "CUTTINGS_XRD_1.LAS":
							AddLanmedexSource(logInfo, PlotItemType.Mineral, PlotInputType.Selection);
							break;
						// Raw QEMSCAN files add no LANMEDEX source of their own; the composite
						// check after the switch still applies to them.
						case "CUTTINGS_QEMSCAN_RAW_1.CSV":
							break;
						case "CUTTINGS_QEMSCAN_1.CSV":
							AddLanmedexSource(logInfo, PlotItemType.Mineral, PlotInputType.MineralByLithotype);
							AddLanmedexSource(logInfo, PlotItemType.Mineral, PlotInputType.GrainSizeByLithotype);
							AddLanmedexSource(logInfo, PlotItemType.Lithotype, PlotInputType.LithotypeByCutNumber);
							AddLanmedexSource(logInfo, PlotItemType.Lithotype, PlotInputType.LithotypeByCutSize);
							AddLanmedexSource(logInfo, PlotItemType.Lithotype, PlotInputType.LithotypeByCutSizePercentage);
							break;
						case "QEMSCAN combined":
							AddLanmedexSource(logInfo, PlotItemType.Mineral, PlotInputType.Selection);
							break;
						case "CUTTINGS_TOC_1.CSV":
							AddLanmedexSource(logInfo, PlotItemType.Organic, PlotInputType.SingleValue);
							break;
						case "CuttingsRGB.csv":
							AddLanmedexSource(logInfo, PlotItemType.Rgb, PlotInputType.SingleValue);
							break;
						default:
							plotTypes = logInfo.PlotTypes;
							// Logs from Diskos or BELNEZA are not offered through their declared plot
							// types. Only the first declared input type is used for each plot
							// type.
							if (plotTypes != null && !(logInfo.Source == "Diskos") && !(logInfo.Source.ToLower() == "belneza"))
							{
								foreach (PlotItemType type in plotTypes)
								{
									// First throws when InputTypes is empty, so a log reaching
									// this branch with plot types must declare at least one input
									// type.
									this._lanmedexPlotSources.Add(new PlotSource(logInfo.Type, logInfo.Name, logInfo.Source, type, logInfo.InputTypes.First<PlotInputType>()));
								}
							}
							break;
					}
					// Composite logs are listed with metadata sources, not LANMEDEX sources,
					// regardless of which switch branch handled the file.
					if (logInfo.Type == LogType.CompositeLog)
					{
						this._metaDataSources.Add(new PlotSource(logInfo.Type, logInfo.Name, logInfo.Source, PlotItemType.Composite, PlotInputType.SingleValue));
					}
				}
			}

			// Adds metadata sources by metadata type, then groups the whole metadata list,
			// composite logs included, by data source into SourcedPlotSources.
			void AddMetadataSources()
			{
				// Guards against metadata starting to load again between the scheduling and this
				// run; the returned-early case leaves SourcedPlotSources as it was.
				if (MetadataLoading)
				{
					return;
				}
				foreach (IWellMetadataObject metadata in this.Metadata.Collection)
				{
					switch (metadata.Type)
					{
						// A welltop collection is offered as two sources from the same file, one
						// at group level and one at formation level.
						case PlotItemType.Welltop:
							this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, PlotItemType.Group, PlotInputType.SingleValue));
							this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, PlotItemType.Formation, PlotInputType.SingleValue));
							continue;
						case PlotItemType.Rgb:
						case PlotItemType.Core:
						case PlotItemType.CorePhoto:
						case PlotItemType.PorPerm:
							this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, metadata.Type, PlotInputType.SingleValue));
							continue;
						case PlotItemType.Casing:
						{
							// An earlier casing source for the same file means this entry was
							// already handled; the test looks at the item type of the
							// FirstOrDefault result.
							if (this._metaDataSources.FirstOrDefault((PlotSource ds) => ds.ItemType == PlotItemType.Casing && ds.FileData.FileName == metadata.Source).ItemType == PlotItemType.Casing)
							{
								Debug.LogError("Skipping duplicate casing-data", null);
								continue;
							}
							// One casing collection can yield a casing source, a bit-size source,
							// both or neither, depending on which data it holds.
							Casings casings = this.Metadata.GetCasings(metadata.Source);
							if (casings.HasCasing)
							{
								this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, PlotItemType.Casing, PlotInputType.SingleValue));
							}
							if (casings.HasBitSizes)
							{
								this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, PlotItemType.BitSize, PlotInputType.SingleValue));
							}
							continue;
						}
						case PlotItemType.Litho:
						{
							// Stratigraphy collections add one source per level they actually
							// contain, with the level as the item type.
							foreach (PlotItemType itemType in ((LithoStratigraphies)metadata).AvailableLevels)
							{
								this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, itemType, PlotInputType.SingleValue));
							}
							continue;
						}
						case PlotItemType.Chrono:
						{
							foreach (PlotItemType itemType2 in ((ChronoStratigraphies)metadata).AvailableLevels)
							{
								this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, itemType2, PlotInputType.SingleValue));
							}
							continue;
						}
						case PlotItemType.Sequence:
						{
							foreach (PlotItemType itemType3 in ((SequenceStratigraphies)metadata).AvailableLevels)
							{
								this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, itemType3, PlotInputType.SingleValue));
							}
							continue;
						}
						case PlotItemType.Lithology:
						case PlotItemType.Facies:
						case PlotItemType.Environments:
							this._metaDataSources.Add(new PlotSource(LogType.None, metadata.Source, metadata.Source, metadata.Type, PlotInputType.SingleValue));
							continue;
					}
					// Every supported type ends its case with continue, so only unsupported
					// metadata types reach this line; they are logged and left out.
					Debug.LogError("Missing support for plotting: " + metadata.Type.ToString(), null);
				}
				// Rebuilt from scratch. Sources named in OrderedDataSources come first, in that
				// order, followed by any other sources in first-seen order. Example: with an order
				// of A then B and sources from B and C, the keys tried are A, B and C, and A is
				// skipped because it has nothing.
				this.SourcedPlotSources.Clear();
				foreach (string source in MetaDataExtensions.OrderedDataSources.Union(from s in this.MetaDataSources
					select s.FileData.Source).Distinct<string>())
				{
					PlotSource[] sourcePlotSources = (from plotSource in this.MetaDataSources
						where source == plotSource.FileData.Source
						select plotSource).ToArray<PlotSource>();
					if (sourcePlotSources.HasContent<PlotSource>())
					{
						// Known item types come first in their configured order, followed by any
						// item types of this group that the list does not name, so no source of
						// the group is lost.
						IEnumerable<PlotItemType> orderedItemTypes = MetaDataExtensions.OrderedItemTypes.Union(sourcePlotSources.Select((PlotSource s) => s.ItemType)).Distinct<PlotItemType>();
						// One reusable buffer; ToArray copies it into the dictionary before the
						// next group clears it.
						this._plotSourceCache.Clear();
						foreach (PlotItemType orderedItemType in orderedItemTypes)
						{
							this._plotSourceCache.AddRange(from s in sourcePlotSources
								where s.ItemType == orderedItemType
								select s);
						}
						this.SourcedPlotSources.Add(source, this._plotSourceCache.ToArray());
					}
				}
				// Consistency check: each metadata source should land in exactly one group, so the
				// group sizes must add up to the list count.
				if (this._metaDataSources.Count != (from p in this.SourcedPlotSources
					select p.Value.Length).Sum())
				{
					Debug.LogError("Missed out on some plotsources during sorting", null);
				}
			}

			// Relies on AddMetadataSources having run first, because it filters the metadata list;
			// Contains keeps equal sources from being added twice.
			void AddWelltopSources()
			{
				foreach (PlotSource plotSource2 in this.MetaDataSources)
				{
					if (plotSource2.IsValidWelltopSource() && !this._welltopSources.Contains(plotSource2))
					{
						this._welltopSources.Add(plotSource2);
					}
				}
			}

			void AddLanmedexSource(ILogInfo logInfo, PlotItemType itemType, PlotInputType inputType)
			{
				this._lanmedexPlotSources.Add(new PlotSource(logInfo.Type, logInfo.Name, logInfo.Source, itemType, inputType));
			}

			// The three lists are cleared and rebuilt rather than updated, so listeners of
			// OnPlotSourcesChanged must read them again.
			this._lanmedexPlotSources.Clear();
			this._metaDataSources.Clear();
			this._welltopSources.Clear();
			AddLanmedexSources();
			AddMetadataSources();
			AddWelltopSources();
			// Clearing the flag fires RefreshIsLoading through the constructor's listener, which
			// can end the loading state.
			this.HasPendingSourceUpdate.Value = false;
			this.OnPlotSourcesChanged?.Invoke();
		}

		/// <summary>
		/// Recomputes the path geometry either now or after UpdateDataDelay under a timer id built
		/// from the well's name.
		/// </summary>
		private void RefreshWellpathData(bool instant)
		{
			void Update()
			{
				if (!this.Wellpath.HasData)
				{
					Debug.LogError(string.Format("RefreshWellpathData: {0} doesn't have enough depth range data", this.Wellbore), null);
					return;
				}
				// Points are made relative to the wellhead, and Distinct drops any repeated point
				// before both arrays are built.
				List<Vector3> utmPoints = (from p in this.Wellpath.Points
					select p - this.OrigoOffsetUtm).Distinct<Vector3>().ToList<Vector3>();
				// Two separate arrays, so that SetPathDepthMd can rewrite the rendered points
				// while the measured ones stay intact.
				this.MdUtmPoints = utmPoints.ToArray();
				this.RenderedUtmPoints = utmPoints.ToArray();
				// Example: a first point at z 0 and a last point at z -2500 give a range of 0 to
				// -2500.
				this.UtmDepthRange = new FloatRange(this.MdUtmPoints.First<Vector3>().z, this.MdUtmPoints.Last<Vector3>().z);
				// The tube takes the new points through GenerateWelltopTubes, and the sources are
				// dirtied because the depth range feeds HasSource with considerLengthRange.
				this.GenerateWelltopTubes(this._wellpathColoring.WelltopSource);
				this.TryDirtyPlotSources();
			}
			if (instant)
			{
				Update();
				return;
			}
			InputHandler.Instance.CallTimerId(this.Wellbore.Name + "_RefreshWellpathData", this.UpdateDataDelay, new Action(Update));
		}

		/// <summary>
		/// Load callback. It checks the path's data, makes MD available as a depth scale, then
		/// repeats the geometry setup of RefreshWellpathData.
		/// </summary>
		private void OnWellpathDataLoaded(Wellpath wellpath)
		{
			if (!this.Wellpath.HasData)
			{
				Debug.LogError(string.Format("RefreshWellpathData: {0} doesn't have enough depth range data", this.Wellbore), null);
				return;
			}
			// Adds MD on every successful call of this callback.
			this._availableDepthScales.Add(global::Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.DepthScale.MD);
			Vector3[] utmPoints = (from p in this.Wellpath.Points
				select p - this.OrigoOffsetUtm).Distinct<Vector3>().ToArray<Vector3>();
			this.MdUtmPoints = utmPoints.ToArray<Vector3>();
			this.RenderedUtmPoints = utmPoints.ToArray<Vector3>();
			this.UtmDepthRange = new FloatRange(this.MdUtmPoints.First<Vector3>().z, this.MdUtmPoints.Last<Vector3>().z);
			this.GenerateWelltopTubes(this._wellpathColoring.WelltopSource);
			this.TryDirtyPlotSources();
		}

		private void CpiLoaded(CpiLog log)
		{
			// A missing or unloaded log changes nothing; only a loaded CPI log triggers a rebuild.
			if (log == null || !log.IsLoaded)
			{
				return;
			}
			Debug.Log("CpiLoaded", null);
			this.TryDirtyPlotSources();
		}

		private void CuttingsPhotoStripLoaded(CuttingsImageStrip strip)
		{
			// Only a delivered strip triggers a rebuild; HasCuttingsPhotoStrip reads the same
			// strip from the wellbore.
			if (strip == null)
			{
				return;
			}
			Debug.Log("CuttingsPhotoStripLoaded", null);
			this.TryDirtyPlotSources();
		}

		/// <summary>
		/// Static and cached on first use, so every viewer shares the well path camera found then.
		/// </summary>
		private static Camera Camera
		{
			get
			{
				return WellpathViewer._camera ?? (WellpathViewer._camera = CameraManager.Instance.WellpathCamera.Camera);
			}
		}

		private void RefreshWellpathThickness()
		{
			// Radius grows with the field of view. Example: a field of view of 60 gives 60 / 400 =
			// 0.15.
			this._visualizer.Radius = WellpathViewer.Camera.fieldOfView / 400f;
		}

		/// <summary>
		/// Called after the horizontal position changes, so both sub-tube sets follow the current
		/// rendered points.
		/// </summary>
		private void RegenerateAllSubTubes()
		{
			this.GenerateWelltopTubes(this._wellpathColoring.WelltopSource);
			this.GenerateCpiTubes();
		}

		/// <summary>
		/// Pushes RenderedUtmPoints to the tube on every call, even when the source is not a
		/// welltop source, so it also serves to refresh the main tube after the points change.
		/// Sub-tubes are built only when the source is one of this well's welltop sources.
		/// </summary>
		private void GenerateWelltopTubes(PlotSource source)
		{
			if (!this.Wellpath.HasData)
			{
				return;
			}
			this._visualizer.Points = GeoConversions.UtmToWorldPosition(this.RenderedUtmPoints);
			this._visualizer.SetDirty();
			// Cleared before the source check, so an unknown or missing source leaves no welltop
			// coloring behind.
			this._welltopTubes.Clear();
			if (!this.WelltopSources.Contains(source))
			{
				return;
			}
			foreach (IWelltop welltop in this.Metadata.GetWelltopsBySource(source, this.WelltopSources))
			{
				string name = string.Format("top: {0} ({1} to {2})", welltop.Name, welltop.DepthRange.From, welltop.DepthRange.To);
				Color color = welltop.Color;
				// Welltop depths are positive and are negated to cut the rendered path. Example: a
				// welltop from 1200 to 1350 takes the path between -1200 and -1350.
				SubTubeModel item = new SubTubeModel
				{
					Name = name,
					Points = GeoConversions.UtmToWorldPosition(this.RenderedUtmPoints.GetPathAtDepth(-welltop.DepthRange.From, -welltop.DepthRange.To).ToArray<Vector3>()),
					Color = color
				};
				this._welltopTubes.Add(item);
			}
		}

		public void SetTheme(IUiStyle style)
		{
			// The tube is drawn with an unlit color halfway between the theme's icon color and its
			// medium UI color.
			this._visualizer.MeshRenderer.material = MaterialFactory.UnlitColor(Color.Lerp(style.IconColor, style.UiMedium, 0.5f));
			this.Label.SetTheme(style);
			this._pointerLabel.SetTheme(style);
		}

		/// <summary>
		/// Defers RefreshTubes to the next frame under an id built from the well's name.
		/// </summary>
		private void DirtyTubes()
		{
			InputHandler.Instance.CallNextFrameId("WellpathViewer_" + this.Wellbore.Name, new Action(this.RefreshTubes));
		}

		private void RefreshTubes()
		{
			this.UpdateTubes(this._wellpathColoring);
		}

		/// <summary>
		/// Assembles the sub-tubes actually drawn. Welltop tubes are regenerated only when colors
		/// are shown, while CPI tubes are reused from the last GenerateCpiTubes, and the tube's
		/// array is replaced whole.
		/// </summary>
		public void UpdateTubes(SubTubesVisible wellpathColoring)
		{
			this.RefreshVisibleDepthRange();
			// Stored so that later deferred refreshes, label updates and MD changes reuse the same
			// settings.
			this._wellpathColoring = wellpathColoring;
			this._subTubesCache.Clear();
			if (this._wellpathColoring.ShowColors)
			{
				this.GenerateWelltopTubes(this._wellpathColoring.WelltopSource);
				this._subTubesCache.AddRange(this._welltopTubes);
			}
			if (this._wellpathColoring.ShowCpiTubes)
			{
				this._subTubesCache.AddRange(this._cpiTubes);
			}
			this._visualizer.SubTubes = this._subTubesCache.ToArray();
			this._visualizer.SetDirty();
		}

		public void TryUpdateCpi(string fromWelltop, string toWelltop, FloatRange phieRange, FloatRange sweRange, FloatRange vshRange, WellpathTaskbar.CpiLevel level)
		{
			// Wells without CPI data are left untouched.
			if (!this.HasCpi)
			{
				return;
			}
			global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop topWelltop = null;
			global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop baseWelltop = null;
			Debug.LogError("Cpi visualization doesn't have sourced welltops implemented. This is required for it to work again", null);
			if (topWelltop == null || baseWelltop == null)
			{
				this._cpiTubes.Clear();
				PlatformSpecificCodeSwitcher.Log(string.Format("{0} does not contain the selected welltops", this.Wellbore), false);
				return;
			}
			this._activeCpiDepth = new FloatRange(-topWelltop.Top, -baseWelltop.Base);
			this.UpdateCpi(this._activeCpiDepth, phieRange, sweRange, vshRange, level);
		}

		/// <summary>
		/// Maps the top and the bottom of the screen to UTM depths through the navigation handler;
		/// with no rendered points the range is zero.
		/// </summary>
		private void RefreshVisibleDepthRange()
		{
			if (!this.RenderedUtmPoints.HasContent<Vector3>())
			{
				this.VisibleDepthRangeUtm = FloatRange.Zero;
				return;
			}
			float from = this.ScreenPositionToUtmDepth(Vector2.up * (float)Screen.height);
			float to = this.ScreenPositionToUtmDepth(Vector2.zero);
			this.VisibleDepthRangeUtm = new FloatRange(from, to);
		}

		/// <summary>
		/// Basic tracks pass their selection and parameters on; multi-scale tracks pass the plot
		/// items of their selection with no parameters; any other track type throws.
		/// </summary>
		public IGraphModel GetGraphModel(IPlotTrackModel model)
		{
			switch (model.TrackType)
			{
				case PlotTrackType.Basic:
				{
					BasicPlotTrackModel basicPlotTrackModel = model as BasicPlotTrackModel;
					return this.GetGraphModel(model.PlotSource, basicPlotTrackModel.Selection, basicPlotTrackModel.Parameters);
				}
				case PlotTrackType.MultiScale:
				{
					MultiScalePlotTrackModel multiScalePlotTrackModel = model as MultiScalePlotTrackModel;
					return this.GetGraphModel(model.PlotSource, (from s in multiScalePlotTrackModel.Selection
						select s.Item).ToArray<IPlotItem>(), null);
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns null when a non-custom source whose type needs an input widget has nothing
		/// selected. Interval and image types are then built from metadata without using items, and
		/// every other type goes through the selection-based axis model.
		/// </summary>
		public IGraphModel GetGraphModel(PlotSource source, IPlotItem[] items, object parameters)
		{
			if (!(source.FileData.Type == LogType.Custom) && PlotUtility.HasPlotInputWidget(source.ItemType) && !items.HasContent<IPlotItem>())
			{
				Debug.Log(string.Format("GetGraphModel: No plottable data. {0}, items: {1}", source, items?.Length), null);
				return null;
			}
			switch (source.ItemType)
			{
				case PlotItemType.Welltop:
				case PlotItemType.Formation:
				case PlotItemType.Group:
					return this.GetWelltopsGraphModel(source.ItemType);
				case PlotItemType.Core:
					return this.GetCoresGraphModel();
				case PlotItemType.CorePhoto:
					return this.GetCorePhotosGraphModel();
				case PlotItemType.Casing:
					return this.GetCasingGraphModel(source.FileData.Source, PlotItemType.Casing);
				case PlotItemType.BitSize:
					return this.GetCasingGraphModel(source.FileData.Source, PlotItemType.BitSize);
				case PlotItemType.Rgb:
					return this.GetRgbModel(source.FileData.Source);
				case PlotItemType.Litho:
				case PlotItemType.LithoGroup:
				case PlotItemType.LithoFormation:
					return this.GetLithostratigraphyModel(source.FileData.Source, source.ItemType);
				case PlotItemType.Chrono:
				case PlotItemType.ChronoSystem:
				case PlotItemType.ChronoSeries:
				case PlotItemType.ChronoStage:
					return this.GetChronostratigraphyModel(source.FileData.Source, source.ItemType);
				case PlotItemType.Sequence:
				case PlotItemType.SequenceSecond:
				case PlotItemType.SequenceThird:
				case PlotItemType.SequenceFourth:
					return this.GetSequencestratigraphyModel(source.FileData.Source, source.ItemType);
				case PlotItemType.Lithology:
					return this.GetLithologyModel(source.FileData.Source);
				case PlotItemType.Facies:
					return this.GetFaciesModel(source.FileData.Source);
				case PlotItemType.Environments:
					return this.GetEnvironmentsModel(source.FileData.Source);
				default:
					// Types with a single implicit item replace whatever selection was passed in.
					if (PlotUtility.HasSinglePlotItem(source.ItemType))
					{
						items = new IPlotItem[]
						{
							PlotUtility.GetSinglePlotItem(source.ItemType)
						};
					}
					if (!items.HasContent<IPlotItem>())
					{
						Debug.Log(string.Format("GetGraphModel: No content. {0}, items: {1}", source, items?.Length), null);
						return null;
					}
					return this.GetSelectionBasedAxisGraphModel(source, items, parameters);
			}
		}

		/// <summary>
		/// One series per item, with x as depth and y as value. Null samples are plotted at 0 and
		/// marked invalid, and an item without values leaves a null entry in the series array. Each
		/// values array must be at least as long as the depth array.
		/// </summary>
		private AxisGraphModel GetSelectionBasedAxisGraphModel(PlotSource source, IPlotItem[] items, object parameters)
		{
			AxisGraphModel.SeriesModel[] graphs = new AxisGraphModel.SeriesModel[items.Length];
			SerializableAxisGraphModel.ColoringType coloring = SerializableAxisGraphModel.ColoringType.Line;
			// Depths come from the source's log and are shared by all items, so the same index
			// addresses depth and value.
			double[] depthValues = this.GetDepthValues(source);
			for (int k = 0; k < items.Length; k++)
			{
				IPlotItem plotItem = items[k];
				string symbol = plotItem?.Symbol;
				double[] values;
				if (plotItem != null && this.TryGetPlotItemValues(source, plotItem, parameters, out values))
				{
					AxisGraphModel.Point[] points = new AxisGraphModel.Point[depthValues.Length];
					for (int i = 0; i < depthValues.Length; i++)
					{
						double value = values[i];
						bool isNull = PlotUtility.IsNull(plotItem, value);
						float plotValue = isNull ? 0f : ((float)value);
						points[i] = new AxisGraphModel.Point(new Vector2((float)depthValues[i], plotValue))
						{
							IsValid = !isNull
						};
					}
					graphs[k] = new AxisGraphModel.SeriesModel(symbol, plotItem.Color, points);
				}
				else
				{
					Debug.Log("Can't find value for: " + (plotItem?.Name), null);
				}
			}
			return new AxisGraphModel(SerializableAxisGraphModel.AxisType.Depth, graphs, null)
			{
				Coloring = coloring
			};
		}

		/// <summary>
		/// Uses the core photos stored under an empty source name. Example: a photo from 1000 to
		/// 1010 gives the range -1000 to -1010.
		/// </summary>
		public IGraphModel GetCorePhotosGraphModel()
		{
			CorePhotos corePhotos = this.Metadata.GetCorePhotos(string.Empty);
			return new ImagePlotModel(corePhotos.ImageCollection, (from p in corePhotos.Collection
				select new FloatRange(-p.DepthTop, -p.DepthBottom)).ToArray<FloatRange>());
		}

		/// <summary>
		/// Welltop ranges run from top to base and are multiplied by -1 to match the negative path
		/// depths; the range names are shown as labels.
		/// </summary>
		public IGraphModel GetWelltopsGraphModel(PlotItemType welltopType)
		{
			IEnumerable<global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop> collection = this.Metadata.GetWelltops(string.Empty).GetData(welltopType);
			return new RangeGraphModel
			{
				Ranges = (from b in collection
					select new RangeGraphModel.Range(b.Name, new FloatRange(b.Top, b.Base) * -1f, b.Color)).ToArray<RangeGraphModel.Range>(),
				ShowRangeLabels = true
			};
		}

		/// <summary>
		/// Each core is a magenta range named by its core number, and AddBorders frames them with a
		/// lighter magenta.
		/// </summary>
		public IGraphModel GetCoresGraphModel()
		{
			return RangeGraphModel.AddBorders(new RangeGraphModel
			{
				Ranges = (from c in this.Metadata.GetCores(string.Empty).Collection
					select new RangeGraphModel.Range(c.CoreNumber.ToString(), new FloatRange(c.CoreIntervalTop, c.CoreIntervalBottom) * -1f, Color.magenta)).ToArray<RangeGraphModel.Range>()
			}, Color.Lerp(Color.white, Color.magenta, 0.5f), true);
		}

		/// <summary>
		/// Casing draws outlined ranges plus a shoe marker at each casing base depth. Bit size
		/// draws filled ranges only. Each range's width comes from the calculated diameter or bit
		/// size, and any other item type throws.
		/// </summary>
		public MixedGraphModel GetCasingGraphModel(string source, PlotItemType itemType)
		{
			float setWidthAddition(Casing casing)
			{
				switch (itemType)
				{
					case PlotItemType.Casing:
						return casing.CasingDiameterInchCalculated;
					case PlotItemType.BitSize:
						return casing.BitSizeInchCalculated;
					default:
						throw new ArgumentOutOfRangeException(itemType.ToString());
				}
			}

			Casings casings = this.Metadata.GetCasings(source);
			Casing[] collection = casings.GetData(itemType);

			AxisGraphModel.SeriesModel getCasingDots()
			{
				return new AxisGraphModel.SeriesModel
				{
					PointPlotSymbol = PointPlotSymbol.CasingShoe,
					PlotType = GraphPlotType.Point,
					Color = Color.white,
					Points = (from c in collection
					select new AxisGraphModel.Point(Vector2.right * c.CasingBaseDepth)).ToArray<AxisGraphModel.Point>()
				};
			}

			RangeGraphModel rangeGraphModel = new RangeGraphModel();
			rangeGraphModel.HasValues = true;
			rangeGraphModel.Coloring = (itemType == PlotItemType.Casing) ? RangeColoring.Outline : RangeColoring.Fill;
			rangeGraphModel.Ranges = (from c in collection
				select new RangeGraphModel.Range(c.CasingType, c.GetDepthRange(itemType), setWidthAddition(c), Color.gray)).ToArray<RangeGraphModel.Range>();
			switch (itemType)
			{
				case PlotItemType.Casing:
					return new MixedGraphModel
					{
						Graphs = new IGraphModel[]
						{
							rangeGraphModel,
							new AxisGraphModel
							{
								Graphs = new AxisGraphModel.SeriesModel[]
								{
									getCasingDots()
								}
							}
						}
					};
				case PlotItemType.BitSize:
					return new MixedGraphModel
					{
						Graphs = new RangeGraphModel[]
						{
							rangeGraphModel
						}
					};
				default:
					throw new ArgumentOutOfRangeException(itemType.ToString());
			}
		}

		private RangeGraphModel GetRgbModel(string source)
		{
			// One point per sample at its negated true depth with a constant value of 1, colored
			// by the sample; ToRangeModel turns the series into ranges.
			CuttingsRgb[] collection = this.Metadata.GetRgb(source).Collection;
			AxisGraphModel.Point[] points = new AxisGraphModel.Point[collection.Length];
			for (int i = 0; i < collection.Length; i++)
			{
				CuttingsRgb cuttingsRgb = collection[i];
				points[i] = new AxisGraphModel.Point(new Vector2(-(float)cuttingsRgb.TrueDepthM, 1f), string.Empty, cuttingsRgb.Color);
			}
			return RangeGraphModel.ToRangeModel(new AxisGraphModel.SeriesModel("RGB", Color.white, points));
		}

		/// <summary>
		/// Stratigraphy levels become filled, labeled ranges of width 1 in their own colors, with
		/// depths negated; the chrono and sequence variants below follow the same pattern.
		/// </summary>
		private RangeGraphModel GetLithostratigraphyModel(string source, PlotItemType level)
		{
			LithoStratigraphy[] data = this.Metadata.GetLithostratigraphy(source).GetData(level);
			return new RangeGraphModel
			{
				ShowRangeLabels = true,
				HasValues = false,
				Coloring = RangeColoring.Fill,
				Ranges = (from s in data
				select new RangeGraphModel.Range(s.FormationName, s.DepthRange * -1f, 1f, s.Color)).ToArray<RangeGraphModel.Range>()
			};
		}

		private RangeGraphModel GetChronostratigraphyModel(string source, PlotItemType level)
		{
			ChronoStratigraphy[] data = this.Metadata.GetChronostratigraphy(source).GetData(level);
			return new RangeGraphModel
			{
				ShowRangeLabels = true,
				HasValues = false,
				Coloring = RangeColoring.Fill,
				Ranges = (from s in data
				select new RangeGraphModel.Range(s.StageName, s.DepthRange * -1f, 1f, s.Color)).ToArray<RangeGraphModel.Range>()
			};
		}

		private RangeGraphModel GetSequencestratigraphyModel(string source, PlotItemType level)
		{
			SequenceStratigraphy[] data = this.Metadata.GetSequencestratigraphy(source).GetData(level);
			return new RangeGraphModel
			{
				ShowRangeLabels = true,
				BorderColorBetween = new Color?(global::Dorvorio.Pres.Utils.ColorTools.GetTintedContrastColor(StratigraphyExtensions.SequenceColor)),
				HasValues = false,
				Coloring = RangeColoring.Fill,
				Ranges = (from s in data
				select new RangeGraphModel.Range(s.SequenceName, s.DepthRange * -1f, 1f, s.Color)).ToArray<RangeGraphModel.Range>()
			};
		}

		/// <summary>
		/// Like the stratigraphy models but without range labels.
		/// </summary>
		private RangeGraphModel GetLithologyModel(string source)
		{
			LithologyItem[] all = this.Metadata.GetLithology(source).All;
			return new RangeGraphModel
			{
				HasValues = false,
				Coloring = RangeColoring.Fill,
				ShowRangeLabels = false,
				Ranges = (from d in all
				select new RangeGraphModel.Range(d.Name, d.DepthRange * -1f, 1f, d.Color)).ToArray<RangeGraphModel.Range>()
			};
		}

		private RangeGraphModel GetFaciesModel(string source)
		{
			RangeGraphModel.Range getRange(FaciesItem item)
			{
				string name;
				// Names with a known BELNEZA abbreviation are shown shortened; otherwise the full name
				// is used.
				if (!item.Name.TryGetAbbreviation("BELNEZA Facies", out name))
				{
					name = item.Name;
				}
				return new RangeGraphModel.Range(name, item.DepthRange * -1f, 1f, item.Color);
			}

			FaciesItem[] all = this.Metadata.GetFacies(source).All;
			return new RangeGraphModel
			{
				HasValues = false,
				Coloring = RangeColoring.Fill,
				ShowRangeLabels = true,
				Ranges = (from d in all
				select getRange(d)).ToArray<RangeGraphModel.Range>()
			};
		}

		/// <summary>
		/// Same as the facies model, using the environments abbreviation table.
		/// </summary>
		private RangeGraphModel GetEnvironmentsModel(string source)
		{
			RangeGraphModel.Range getRange(EnvironmentItem item)
			{
				string name;
				if (!item.Name.TryGetAbbreviation("BELNEZA Environments", out name))
				{
					name = item.Name;
				}
				return new RangeGraphModel.Range(name, item.DepthRange * -1f, 1f, item.Color);
			}

			EnvironmentItem[] all = this.Metadata.GetEnvironments(source).All;
			return new RangeGraphModel
			{
				HasValues = false,
				Coloring = RangeColoring.Fill,
				ShowRangeLabels = true,
				Ranges = (from d in all
				select getRange(d)).ToArray<RangeGraphModel.Range>()
			};
		}

		/// <summary>
		/// Chooses the plot options offered for a source: defaults for value-based types, none for
		/// interval and image types, a reduced set for casing and bit size, and the full set plus
		/// bar-and-log for porosity/permeability. Unknown types throw.
		/// </summary>
		public AvailablePlotSettings GetPlotSettings(PlotSource source)
		{
			switch (source.ItemType)
			{
				case PlotItemType.TraceElement:
				case PlotItemType.MajorElement:
				case PlotItemType.RatioElement:
				case PlotItemType.Mineral:
				case PlotItemType.Lithotype:
				case PlotItemType.Organic:
				case PlotItemType.Gamma:
				case PlotItemType.Composite:
					return AvailablePlotSettings.AllDefault;
				case PlotItemType.Cpi:
				case PlotItemType.Rgb:
				case PlotItemType.Welltop:
				case PlotItemType.Formation:
				case PlotItemType.Group:
				case PlotItemType.Core:
				case PlotItemType.CorePhoto:
				case PlotItemType.Chrono:
				case PlotItemType.ChronoSystem:
				case PlotItemType.ChronoSeries:
				case PlotItemType.ChronoStage:
				case PlotItemType.Sequence:
				case PlotItemType.SequenceSecond:
				case PlotItemType.SequenceThird:
				case PlotItemType.SequenceFourth:
				case PlotItemType.Litho:
				case PlotItemType.LithoGroup:
				case PlotItemType.LithoFormation:
				case PlotItemType.Lithology:
				case PlotItemType.Facies:
				case PlotItemType.Environments:
					return AvailablePlotSettings.None;
				case PlotItemType.Casing:
				case PlotItemType.BitSize:
					return new AvailablePlotSettings(true, false, false);
				case PlotItemType.PorPerm:
					return new AvailablePlotSettings(true, true, true)
					{
						AllowBarAndLog = true
					};
				default:
					throw new ArgumentOutOfRangeException(source.ItemType.ToString());
			}
		}

		/// <summary>
		/// Interval types return a range tooltip for the interval the index lookup picks. Value
		/// types return a point tooltip at the nearest sample with one value per item. The returned
		/// Values dictionary is this viewer's cache and is cleared by the next call, and the static
		/// row cache is shared by every viewer.
		/// </summary>
		public WellpathViewer.TooltipModel<IPlotItem> GetTooltipModel(PlotSource source, float utmDepth, IPlotItem[] items, object parameters)
		{
			WellpathViewer._tooltipCache.Clear();
			switch (source.ItemType)
			{
				case PlotItemType.Welltop:
				case PlotItemType.Formation:
				case PlotItemType.Group:
				{
					global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop[] welltops = this.Metadata.GetWelltops(string.Empty).GetData(source.ItemType).ToArray<global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop>();
					// The lookup uses the welltop's raw top and base, while the tooltip range is
					// negated to path depths.
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth(welltops.Select((global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop w) => new FloatRange(w.Top, w.Base)).ToArray<FloatRange>());
					global::Dorvorio.Pres.MapObjects.WellboreData.Welltops.Welltop welltop = welltops[indexAtDepth.Index];
					FloatRange floatRange = new FloatRange(-welltop.Top, -welltop.Base);
					WellpathViewer.TooltipData[] tooltipData = new WellpathViewer.TooltipData[2];
					tooltipData[0] = new WellpathViewer.TooltipData(welltop.Name ?? "", string.Empty, welltop.Color);
					// Two rows: the name in the welltop's color, then its MD thickness.
					tooltipData[1] = new WellpathViewer.TooltipData("Thickness MD", welltop.MdThickness.ToString());
					return new WellpathViewer.TooltipModel<IPlotItem>(null, floatRange, tooltipData);
				}
				case PlotItemType.Core:
				{
					global::Dorvorio.Pres.MapObjects.WellboreData.Core[] cores = this.Metadata.GetCores(string.Empty).Collection;
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth(cores.Select((global::Dorvorio.Pres.MapObjects.WellboreData.Core c) => new FloatRange(c.CoreIntervalTop, c.CoreIntervalBottom)).ToArray<FloatRange>());
					global::Dorvorio.Pres.MapObjects.WellboreData.Core core = cores[indexAtDepth.Index];
					WellpathViewer.TooltipData tooltipData = new WellpathViewer.TooltipData(string.Format("Core {0}", core.CoreNumber));
					return new WellpathViewer.TooltipModel<IPlotItem>(null, new FloatRange(-core.CoreIntervalTop, -core.CoreIntervalBottom), new WellpathViewer.TooltipData[]
					{
						tooltipData
					});
				}
				case PlotItemType.CorePhoto:
				{
					CorePhotos.CorePhoto[] corePhotos = this.Metadata.GetCorePhotos(string.Empty).Collection.ToArray<CorePhotos.CorePhoto>();
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth(corePhotos.Select((CorePhotos.CorePhoto c) => new FloatRange(c.DepthTop, c.DepthBottom)).ToArray<FloatRange>());
					CorePhotos.CorePhoto corePhoto = corePhotos[indexAtDepth.Index];
					WellpathViewer.TooltipData tooltipData = new WellpathViewer.TooltipData(corePhoto.CorePhotoTitle);
					return new WellpathViewer.TooltipModel<IPlotItem>(null, new FloatRange(-corePhoto.DepthTop, -corePhoto.DepthBottom), new WellpathViewer.TooltipData[]
					{
						tooltipData
					})
					{
						// The photo collection and the photo's index let the tooltip show the
						// image itself.
						ImageCollection = this.Metadata.GetCorePhotos(string.Empty).ImageCollection,
						ImageIndex = corePhotos.GetIndex(corePhoto)
					};
				}
				case PlotItemType.Casing:
				case PlotItemType.BitSize:
				{
					Casing[] casings = this.Metadata.GetCasings(source.FileData.Source).GetData(source.ItemType);
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth((from c in casings
					select c.GetDepthRange(source.ItemType)).ToArray<FloatRange>());
					Casing casing = casings[indexAtDepth.Index];
					FloatRange depthRange = casing.GetDepthRange(source.ItemType);
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Type", casing.CasingType));
					// Abs shows the depths as positive MD whatever sign the range holds.
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Top", ((double)Mathf.Abs(depthRange.From)).FormatValue() + " MD"));
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Base", ((double)Mathf.Abs(depthRange.To)).FormatValue() + " MD"));
					switch (source.ItemType)
					{
						case PlotItemType.Casing:
							WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Diameter", casing.CasingDiameterInchFormatted + " " + PlotUtility.Symbol(UnitType.Inch)));
							break;
						case PlotItemType.BitSize:
							WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Inch", casing.BitSizeInchFormatted + " " + PlotUtility.Symbol(UnitType.Inch)));
							break;
					}
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Shoe depth", ((double)casing.CasingBaseDepth).FormatValue() + " MRKB"));
					// A non-blank comment adds a heading row and then a row with the comment text.
					if (!casing.CasingComment.IsNullOrWhitespace())
					{
						WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Comment:"));
						WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData(casing.CasingComment));
					}
					return new WellpathViewer.TooltipModel<IPlotItem>(null, depthRange, WellpathViewer._tooltipCache.ToArray());
				}
				case PlotItemType.Rgb:
				{
					CuttingsRgb[] rgbSamples = this.Metadata.GetRgb(source.FileData.Source).Collection;
					// Sample depths are made negative whatever sign they are stored with: 1500 and
					// -1500 both become -1500. The tooltip is a point at the matched sample's
					// depth.
					double[] depthValues = rgbSamples.Select((CuttingsRgb d) => -Math.Abs(d.TrueDepthM)).ToArray<double>();
					IndexValue indexAtDepth = ((double)utmDepth).GetIndexAtDepth(depthValues);
					CuttingsRgb cuttingsRgb = rgbSamples[indexAtDepth.Index];
					WellpathViewer.TooltipData tooltipData = new WellpathViewer.TooltipData("Color", string.Empty, cuttingsRgb.Color);
					return new WellpathViewer.TooltipModel<IPlotItem>(null, (float)indexAtDepth.Value, new WellpathViewer.TooltipData[]
					{
						tooltipData
					});
				}
				case PlotItemType.Litho:
				case PlotItemType.LithoGroup:
				case PlotItemType.LithoFormation:
				{
					LithoStratigraphy[] data = this.Metadata.GetLithostratigraphy(source.FileData.Source).GetData(source.ItemType);
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth((from s in data
					select s.DepthRange * -1f).ToArray<FloatRange>());
					LithoStratigraphy lithoStratigraphy = data[indexAtDepth.Index];
					Color color;
					// The color comes from a lookup by name; names without a color get a clear
					// one.
					bool hasColor = lithoStratigraphy.FormationName.TryGetStratigraphyColor(out color);
					return new WellpathViewer.TooltipModel<IPlotItem>(null, lithoStratigraphy.DepthRange * -1f, new WellpathViewer.TooltipData[]
					{
						new WellpathViewer.TooltipData(lithoStratigraphy.FormationName, hasColor ? color : Color.clear),
						new WellpathViewer.TooltipData("Level", lithoStratigraphy.Level),
						new WellpathViewer.TooltipData("Top", lithoStratigraphy.TopDepth.FormatValue() + " MD"),
						new WellpathViewer.TooltipData("Base", lithoStratigraphy.BaseDepth.FormatValue() + " MD")
					});
				}
				case PlotItemType.Chrono:
				case PlotItemType.ChronoSystem:
				case PlotItemType.ChronoSeries:
				case PlotItemType.ChronoStage:
				{
					ChronoStratigraphy[] data = this.Metadata.GetChronostratigraphy(source.FileData.Source).GetData(source.ItemType);
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth((from s in data
					select s.DepthRange * -1f).ToArray<FloatRange>());
					ChronoStratigraphy chronoStratigraphy = data[indexAtDepth.Index];
					Color color;
					bool hasColor = chronoStratigraphy.StageName.TryGetStratigraphyColor(out color);
					return new WellpathViewer.TooltipModel<IPlotItem>(null, chronoStratigraphy.DepthRange * -1f, new WellpathViewer.TooltipData[]
					{
						new WellpathViewer.TooltipData(chronoStratigraphy.StageName, hasColor ? color : Color.clear),
						new WellpathViewer.TooltipData("Level", chronoStratigraphy.LevelName),
						new WellpathViewer.TooltipData("Top", chronoStratigraphy.TopDepth.FormatValue() + " MD"),
						new WellpathViewer.TooltipData("Base", chronoStratigraphy.BaseDepth.FormatValue() + " MD")
					});
				}
				case PlotItemType.Sequence:
				case PlotItemType.SequenceSecond:
				case PlotItemType.SequenceThird:
				case PlotItemType.SequenceFourth:
				{
					SequenceStratigraphy[] data = this.Metadata.GetSequencestratigraphy(source.FileData.Source).GetData(source.ItemType);
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth((from s in data
					select s.DepthRange * -1f).ToArray<FloatRange>());
					SequenceStratigraphy sequenceStratigraphy = data[indexAtDepth.Index];
					Color color;
					bool hasColor = sequenceStratigraphy.SequenceName.TryGetStratigraphyColor(out color);
					return new WellpathViewer.TooltipModel<IPlotItem>(null, sequenceStratigraphy.DepthRange * -1f, new WellpathViewer.TooltipData[]
					{
						new WellpathViewer.TooltipData(sequenceStratigraphy.SequenceName, string.Empty, hasColor ? color : Color.clear),
						new WellpathViewer.TooltipData("Level", sequenceStratigraphy.Level),
						new WellpathViewer.TooltipData("Top", sequenceStratigraphy.TopDepth.FormatValue() + " MD"),
						new WellpathViewer.TooltipData("Base", sequenceStratigraphy.BaseDepth.FormatValue() + " MD")
					});
				}
				case PlotItemType.Lithology:
				case PlotItemType.Facies:
				case PlotItemType.Environments:
				{
					// Lithology, facies and environment intervals share one path through their
					// common base type.
					WelltopBase[] intervals = this.GetSinglePlotItems(source).ToArray<WelltopBase>();
					IndexValue indexAtDepth = utmDepth.GetIndexAtDepth(intervals.Select((WelltopBase s) => s.DepthRange * -1f).ToArray<FloatRange>());
					WelltopBase welltopBase = intervals[indexAtDepth.Index];
					WellpathViewer._tooltipCache.Clear();
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData(welltopBase.Name, string.Empty, welltopBase.Color));
					string abbreviation;
					// Facies and environment items with a known abbreviation get an extra row
					// showing it.
					if (welltopBase is FaciesItem && welltopBase.Name.TryGetAbbreviation("BELNEZA Facies", out abbreviation))
					{
						WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData(abbreviation));
					}
					string abbreviation2;
					if (welltopBase is EnvironmentItem && welltopBase.Name.TryGetAbbreviation("BELNEZA Environments", out abbreviation2))
					{
						WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData(abbreviation2));
					}
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Top", ((double)welltopBase.TopDepth).FormatValue() + " MD"));
					WellpathViewer._tooltipCache.Add(new WellpathViewer.TooltipData("Base", ((double)welltopBase.BaseDepth).FormatValue() + " MD"));
					return new WellpathViewer.TooltipModel<IPlotItem>(null, welltopBase.DepthRange * -1f, WellpathViewer._tooltipCache.ToArray());
				}
			}
			// Value sources: every item is read at the sample index nearest the pointer depth.
			double[] sampleDepths = this.GetDepthValues(source);
			this._valuesCache.Clear();
			if (!items.HasContent<IPlotItem>())
			{
				// With no items the tooltip is an empty dictionary at the pointer depth.
				return new WellpathViewer.TooltipModel<IPlotItem>(this._valuesCache, utmDepth, null);
			}
			foreach (IPlotItem key in items)
			{
				// Every item gets a key, starting as null, so items without data still appear in
				// the tooltip.
				this._valuesCache.Add(key, null);
			}
			// The tooltip depth snaps to the matched sample's depth rather than to the pointer
			// depth.
			IndexValue nearestSample = ((double)utmDepth).GetIndexAtDepth(sampleDepths);
			int index = nearestSample.Index;
			float sampleDepth = (float)nearestSample.Value;
			WellpathViewer.TooltipData[] extraData = null;
			float? overrideContainerWidth = null;
			// Ratio sources are handled after this block, and ratio items inside other sources are
			// skipped.
			if (source.ItemType != PlotItemType.RatioElement)
			{
				foreach (IPlotItem plotItem in items)
				{
					double[] itemValues;
					CuttingsMineralLog mineralLog = this.GetMineralLog(source);
					ILithotypeLog lithotypeLog = mineralLog as ILithotypeLog;
					switch (plotItem.ItemType)
					{
						case PlotItemType.RatioElement:
							continue;
						case PlotItemType.TraceElement:
							if ((this.GetPlotMetaData(source, false) as CuttingsXrfLog).ElementData.TryGetValue(plotItem.Symbol, out itemValues))
							{
								this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							}
							continue;
						case PlotItemType.MajorElement:
							if ((this.GetPlotMetaData(source, false) as CuttingsXrfLog).MoleculeData.TryGetValue(plotItem.Symbol, out itemValues))
							{
								this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							}
							continue;
						case PlotItemType.Mineral:
						{
							// For lithotype-based inputs the parameters object carries the
							// lithotype name.
							string lithotype = parameters as string;
							switch (source.InputType)
							{
								case PlotInputType.Selection:
									if (mineralLog.TryGetValues(plotItem as Mineral, out itemValues))
									{
										this._valuesCache[plotItem] = new float?((float)itemValues[index]);
									}
									continue;
								case PlotInputType.MineralByLithotype:
								{
									this._valuesCache[plotItem] = new float?((float)lithotypeLog.GetMineralDataByLithotype(plotItem.Name, lithotype)[index]);
									CuttingsQemscanLogMain cuttingsQemscanLogMain = mineralLog as CuttingsQemscanLogMain;
									if (cuttingsQemscanLogMain == null)
									{
										continue;
									}
									CuttingsQemscanLogMain.LithotypeData lithotypeData = cuttingsQemscanLogMain.GetLithotypeData(lithotype);
									// The main QEMSCAN log adds cut count and cut size rows; with
									// several items the last item's rows are kept.
									extraData = new WellpathViewer.TooltipData[]
									{
										new WellpathViewer.TooltipData("Cut count:", lithotypeData.CutCount[index].ToString()),
										new WellpathViewer.TooltipData("Cut size:", lithotypeData.CutSize[index].AutoFormatValue())
									};
									continue;
								}
								case PlotInputType.GrainSizeByLithotype:
									this._valuesCache[plotItem] = new float?((float)lithotypeLog.GetMineralGrainSizeByLithotype(plotItem.Name, lithotype)[index]);
									continue;
								default:
									throw new ArgumentOutOfRangeException();
							}
						}
						case PlotItemType.Lithotype:
						{
							switch (source.InputType)
							{
								case PlotInputType.LithotypeByCutNumber:
									// Cut counts are converted to doubles so they share the value
									// path of the other inputs.
									itemValues = (from v in lithotypeLog.GetCutCountByLithotype(plotItem.Name)
									select Convert.ToDouble(v)).ToArray<double>();
									break;
								case PlotInputType.LithotypeByCutSize:
									itemValues = lithotypeLog.GetCutSizeByLithotype(plotItem.Name);
									break;
								case PlotInputType.LithotypeByCutSizePercentage:
									itemValues = lithotypeLog.GetCutSizePercentgeByLithotype(plotItem.Name);
									break;
								case PlotInputType.GammaByLithotype:
									itemValues = lithotypeLog.GetGammaValuesByLithotype(plotItem.Name);
									break;
								default:
									throw new NotSupportedException(source.InputType.ToString());
							}
							this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							continue;
						}
						case PlotItemType.Organic:
						{
							CuttingsTocLog cuttingsTocLog = this.GetPlotMetaData(source, false) as CuttingsTocLog;
							if (cuttingsTocLog == null)
							{
								continue;
							}
							itemValues = cuttingsTocLog.OrganicData;
							this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							continue;
						}
						case PlotItemType.Composite:
							if ((this.GetPlotMetaData(source, false) as CompositeLog).Values.TryGetValue(plotItem.Symbol, out itemValues))
							{
								this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							}
							continue;
						case PlotItemType.PorPerm:
							itemValues = (this.Metadata.FindData(source) as PorPerm).GetValues(plotItem);
							this._valuesCache[plotItem] = new float?((float)itemValues[index]);
							// Porosity/permeability tooltips ask for a container 180 wide.
							overrideContainerWidth = new float?(180f);
							continue;
						default:
							continue;
					}
				}
				return new WellpathViewer.TooltipModel<IPlotItem>(this._valuesCache, sampleDepth, extraData)
				{
					OverrideContainerWidth = overrideContainerWidth
				};
			}
			// Ratio sources: only the first item is used, and it is treated as an element ratio.
			CuttingsXrfLog xrfLog = this.GetPlotMetaData(source, false) as CuttingsXrfLog;
			ElementRatio elementRatio = items[0] as ElementRatio;
			switch (elementRatio.Formula)
			{
				case RatioFormula.Ratio:
				{
					ValueTuple<double[], double[]> elementRatioValues = this.GetElementRatioValues(source, elementRatio);
					double[] element1Values = elementRatioValues.Item1;
					double[] element2Values = elementRatioValues.Item2;
					bool hasElement1Values = element1Values != null;
					bool hasElement2Values = element2Values != null;
					IElement element1 = elementRatio.Element1 as IElement;
					IElement element2 = elementRatio.Element2 as IElement;
					if (hasElement1Values)
					{
						this._valuesCache[element1] = new float?((float)element1Values[index]);
					}
					if (hasElement2Values)
					{
						this._valuesCache[element2] = new float?((float)element2Values[index]);
					}
					// Both elements are shown separately in ppm, and the ratio is value 1 divided
					// by value 2 at the sample. Example: 200 and 50 give 4.
					if (hasElement1Values && hasElement2Values)
					{
						float element1Value = (float)element1Values[index];
						float element2Value = (float)element2Values[index];
						this._valuesCache[elementRatio] = new float?(element1Value / element2Value);
						extraData = new WellpathViewer.TooltipData[]
						{
							new WellpathViewer.TooltipData(this.GetDisplayName(source, element1), Conversions.FloatToDouble(element1Value).AutoFormatValue() + " " + PlotUtility.Symbol(UnitType.Ppm), element1.Color),
							new WellpathViewer.TooltipData(this.GetDisplayName(source, element2), Conversions.FloatToDouble(element2Value).AutoFormatValue() + " " + PlotUtility.Symbol(UnitType.Ppm), element2.Color)
						};
					}
					break;
				}
				// With no formula the ratio item shows element 1's trace value directly.
				case RatioFormula.None:
				{
					double[] traceValues;
					xrfLog.ElementData.TryGetValue(elementRatio.Element1.Symbol, out traceValues);
					this._valuesCache[elementRatio] = new float?((float)traceValues[index]);
					break;
				}
				// The difference formula adds no values beyond the null entries set above.
				case RatioFormula.Difference:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			return new WellpathViewer.TooltipModel<IPlotItem>(this._valuesCache, sampleDepth, extraData)
			{
				OverrideContainerWidth = overrideContainerWidth
			};
		}

		/// <summary>
		/// Each element is looked up in the trace-element data or in the major-molecule data
		/// according to its item type. An absent symbol or any other item type leaves that array
		/// null.
		/// </summary>
		private ValueTuple<double[], double[]> GetElementRatioValues(PlotSource source, ElementRatio ratio)
		{
			CuttingsXrfLog cuttingsXrfLog = this.GetPlotMetaData(source, false) as CuttingsXrfLog;
			double[] element1Values = null;
			double[] element2Values = null;
			PlotItemType itemType = ratio.Element1.ItemType;
			if (itemType == PlotItemType.TraceElement)
			{
				cuttingsXrfLog.ElementData.TryGetValue(ratio.Element1.Symbol, out element1Values);
			}
			else if (itemType == PlotItemType.MajorElement)
			{
				cuttingsXrfLog.MoleculeData.TryGetValue(ratio.Element1.Symbol, out element1Values);
			}
			itemType = ratio.Element2.ItemType;
			if (itemType == PlotItemType.TraceElement)
			{
				cuttingsXrfLog.ElementData.TryGetValue(ratio.Element2.Symbol, out element2Values);
			}
			else if (itemType == PlotItemType.MajorElement)
			{
				cuttingsXrfLog.MoleculeData.TryGetValue(ratio.Element2.Symbol, out element2Values);
			}
			return new ValueTuple<double[], double[]>(element1Values, element2Values);
		}

		/// <param name="considerLengthRange">Also requires the source's data in this well to reach into
		/// the depth range of this well's path.</param>
		public bool HasSource(PlotSource source, bool softMatch = true, bool considerLengthRange = false)
		{
			// The range check runs first, and exact or soft matches are then tried in the LANMEDEX
			// list before the metadata list.
			if (considerLengthRange && !this.SourceInPathRange(source))
			{
				return false;
			}
			if (SourceListContainsItem(this.LanmedexPlotSources, source, softMatch))
			{
				return true;
			}
			if (SourceListContainsItem(this.MetaDataSources, source, softMatch))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the list holds the source. An exact match compares file and item type; a soft
		/// match only needs the same item type and log type, so the same kind of data from another
		/// file (or another well) counts.
		/// </summary>
		private static bool SourceListContainsItem(IEnumerable<PlotSource> sources, PlotSource source, bool softMatch)
		{
			return sources.Any((PlotSource s) => s.Equals(source) || (softMatch && s.ItemType == source.ItemType && s.FileData.Type == source.FileData.Type));
		}

		/// <summary>
		/// Whether the data this well has for the source overlaps the depth range of its path.
		/// </summary>
		private bool SourceInPathRange(PlotSource source)
		{
			// The source is mapped to this well's closest LANMEDEX source first, so a source from
			// another well resolves to the matching local log; no data gives false.
			IPlottableMetaData data = this.GetPlotMetaData(this.GetClosestLogSource(source), true);
			return data != null && data.DepthRange.Overlaps(this.UtmDepthRangeAbs);
		}

		/// <summary>
		/// The depth intervals of an interval source (lithology, facies or environments) from its
		/// data source.
		/// </summary>
		public IEnumerable<WelltopBase> GetSinglePlotItems(PlotSource source)
		{
			switch (source.ItemType)
			{
				case PlotItemType.Lithology:
					return this.Metadata.GetLithology(source.FileData.Source).All;
				case PlotItemType.Facies:
					return this.Metadata.GetFacies(source.FileData.Source).All;
				case PlotItemType.Environments:
					return this.Metadata.GetEnvironments(source.FileData.Source).All;
				default:
					throw new NotSupportedException(source.ItemType.ToString());
			}
		}

		/// <summary>
		/// The values of one item of the source; false, with values null, when the log has no
		/// values for it.
		/// </summary>
		public bool TryGetPlotItemValues(PlotSource source, IPlotItem item, object parameters, out double[] values)
		{
			// Indexer lookups in GetValues throw KeyNotFoundException for absent symbols, which
			// becomes false here; a null result from the mineral selection path also gives false,
			// and other exceptions propagate.
			try
			{
				values = this.GetValues(source, item, parameters);
			}
			catch (KeyNotFoundException)
			{
				values = null;
			}
			return values != null;
		}

		public bool CheckForBrokenData(PlotSource source)
		{
			// True only when LANMEDEX knows the log and its loading failed; an unknown source
			// gives false.
			ILogInfo logInfo = this.LanmedexData.GetLogInfo(source);
			return logInfo != null && logInfo.FailedLogLoading;
		}

		public PlotSource GetClosestLogSource(PlotSource source)
		{
			PlotSource plotSource;
			// Falls back to the source that was passed in when LANMEDEX has no closer match.
			if (this.LanmedexData.GetClosestLogSource(source, out plotSource))
			{
				return plotSource;
			}
			return source;
		}

		public IPlottableMetaData GetPlotMetaData(PlotSource source, bool allowNull = false)
		{
			// LANMEDEX logs take priority over metadata when both match the source.
			IPlottableMetaData plottableMetaData = this.LanmedexData.GetLog(source) ?? (this.Metadata.FindData(source) as IPlottableMetaData);
			// With allowNull false a missing source is logged together with both loading states,
			// which helps tell data that is still loading from data that is absent.
			if (plottableMetaData == null && !allowNull)
			{
				Debug.LogError(string.Format("Can't find data for source: {0}\nLanmedexData loading: {1}, Metadata loading: {2}", source, this.LanmedexDataLoading, this.MetadataLoading), null);
			}
			return plottableMetaData;
		}

		/// <summary>
		/// The source must resolve to data; a missing source is logged in GetPlotMetaData before
		/// DepthValues is read.
		/// </summary>
		public double[] GetDepthValues(PlotSource source)
		{
			return this.GetPlotMetaData(source, false).DepthValues;
		}

		public FloatRange GetLogDepthRange(PlotSource source)
		{
			return this.GetPlotMetaData(source, false).DepthRange;
		}

		public string GetDisplayName(PlotSource source, IPlotItem item)
		{
			// Logs may rename items per source; anything else uses the item's own name.
			AbstractLog abstractLog = this.GetPlotMetaData(source, true) as AbstractLog;
			if (abstractLog != null)
			{
				return abstractLog.OverrideName(source, item);
			}
			return item.Name;
		}

		public UnitType GetUnitType(PlotSource source, IPlotItem item)
		{
			PlotItemType itemType = source.ItemType;
			// Casing and bit size are always in inches without looking up any data; a source with
			// no data gives None.
			if (itemType == PlotItemType.Casing || itemType == PlotItemType.BitSize)
			{
				return UnitType.Inch;
			}
			IPlottableMetaData plotMetaData = this.GetPlotMetaData(source, true);
			if (plotMetaData == null)
			{
				return UnitType.None;
			}
			return plotMetaData.Unit(source, item);
		}

		public CuttingsMineralLog GetMineralLog(PlotSource source)
		{
			return this.GetPlotMetaData(source, true) as CuttingsMineralLog;
		}

		/// <summary>
		/// Item types with fixed item sets (gamma, composite, porosity/permeability) are checked
		/// first, then the log type decides. Most results are a single "All" group; mineral logs
		/// supply their own grouping, and unknown log types give an "All" group whose value is
		/// null.
		/// </summary>
		public Dictionary<string, IEnumerable<IPlotItem>> GetAllAvailableItems(PlotSource plotSource)
		{
			switch (plotSource.ItemType)
			{
				case PlotItemType.Gamma:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							new IPlotItem[]
							{
								CuttingsQemscanRawLog.Gamma.Standard
							}
						}
					};
				case PlotItemType.Composite:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							(this.GetPlotMetaData(plotSource, false) as CompositeLog).AvailableItems()
						}
					};
				case PlotItemType.PorPerm:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							PorPermLibrary.All
						}
					};
			}
			switch (plotSource.FileData.Type)
			{
				case LogType.Xrf:
					switch (plotSource.ItemType)
					{
						case PlotItemType.TraceElement:
							return new Dictionary<string, IEnumerable<IPlotItem>>
							{
								{
									"All",
									CuttingsXrfLog.AvailableElements
								}
							};
						case PlotItemType.MajorElement:
							return new Dictionary<string, IEnumerable<IPlotItem>>
							{
								{
									"All",
									CuttingsXrfLog.AvailableMolecules
								}
							};
						default:
							throw new NotSupportedException(plotSource.ToString());
					}
				case LogType.Xrd:
				case LogType.QemScan:
					switch (plotSource.ItemType)
					{
						case PlotItemType.Mineral:
							return this.GetMineralLog(plotSource).AvailableMinerals;
						case PlotItemType.Lithotype:
							return new Dictionary<string, IEnumerable<IPlotItem>>
							{
								{
									"All",
									Lithotypes.All
								}
							};
						default:
							throw new NotSupportedException();
					}
				case LogType.Toc:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							OrganicContent.All
						}
					};
				case LogType.Rgb:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							new global::Dorvorio.Models.WellLogs.CuttingsRgb[]
							{
								global::Dorvorio.Models.WellLogs.CuttingsRgb.Standard
							}
						}
					};
				default:
					return new Dictionary<string, IEnumerable<IPlotItem>>
					{
						{
							"All",
							null
						}
					};
			}
		}

		/// <summary>
		/// Returns one value per depth sample for an item. XRF values come through dictionary
		/// indexers, which throw for absent symbols, and ratios are supported only with no formula.
		/// Mineral logs default the lithotype to Bulk, and the standard gamma item returns gamma
		/// values before the input type is considered.
		/// </summary>
		public double[] GetValues(PlotSource plotSource, IPlotItem item, object parameters)
		{
			LogType type = plotSource.FileData.Type;
			switch (type)
			{
				case LogType.Xrf:
				{
					CuttingsXrfLog cuttingsXrfLog = this.GetPlotMetaData(plotSource, false) as CuttingsXrfLog;
					switch (plotSource.ItemType)
					{
						case PlotItemType.TraceElement:
							return cuttingsXrfLog.ElementData[item.Symbol];
						case PlotItemType.MajorElement:
							return cuttingsXrfLog.MoleculeData[item.Symbol];
						case PlotItemType.RatioElement:
							if ((item as ElementRatio).Formula == RatioFormula.None)
							{
								return cuttingsXrfLog.ElementData[item.Symbol];
							}
							break;
					}
					throw new NotSupportedException(plotSource.ToString());
				}
				case LogType.Xrd:
				case LogType.QemScan:
				{
					CuttingsMineralLog cuttingsMineralLog = this.GetPlotMetaData(plotSource, false) as CuttingsMineralLog;
					ILithotypeLog lithotypeLog = cuttingsMineralLog as ILithotypeLog;
					string lithotype = parameters as string ?? Lithotypes.Bulk.Name;
					if (item.Equals(CuttingsQemscanRawLog.Gamma.Standard))
					{
						return lithotypeLog.GetGammaValuesByLithotype(lithotype);
					}
					switch (plotSource.InputType)
					{
						case PlotInputType.Selection:
						{
							double[] result;
							cuttingsMineralLog.TryGetValues(item as Mineral, out result);
							return result;
						}
						case PlotInputType.MineralByLithotype:
							return lithotypeLog.GetMineralDataByLithotype(item.Name, lithotype);
						case PlotInputType.LithotypeByCutNumber:
							return (from v in lithotypeLog.GetCutCountByLithotype(item.Name)
							select Convert.ToDouble(v)).ToArray<double>();
						case PlotInputType.GrainSizeByLithotype:
							return lithotypeLog.GetMineralGrainSizeByLithotype(item.Name, lithotype);
						case PlotInputType.GammaByLithotype:
							return lithotypeLog.GetGammaValuesByLithotype(item.Name);
						case PlotInputType.LithotypeByCutSizePercentage:
							return lithotypeLog.GetCutSizePercentgeByLithotype(item.Name);
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
				case LogType.Toc:
					return (this.GetPlotMetaData(plotSource, false) as CuttingsTocLog).OrganicData;
				default:
					if (plotSource.ItemType == PlotItemType.PorPerm)
					{
						PorPerm porPerm = this.Metadata.FindData(plotSource) as IPlottableMetaData as PorPerm;
						return porPerm.GetValues(item);
					}
					throw new NotSupportedException(plotSource.FileData.Type.ToString());
			}
		}

		/// <summary>
		/// Major elements only: each molecule's total over its non-null samples is divided by the
		/// largest valid total, so the largest becomes 1. Example: totals of 50 and 25 give 1 and
		/// 0.5. The returned dictionary is a static cache shared by every viewer.
		/// </summary>
		public Dictionary<IPlotItem, float> GetValueRatios(PlotSource plotSource, object parameters)
		{
			float maxTotal = -1f;
			WellpathViewer._valueRatioCache.Clear();
			switch (plotSource.ItemType)
			{
				case PlotItemType.TraceElement:
					return null;
				case PlotItemType.MajorElement:
				{
					CuttingsXrfLog cuttingsXrfLog = this.GetPlotMetaData(plotSource, false) as CuttingsXrfLog;
					if (cuttingsXrfLog == null)
					{
						return null;
					}
					foreach (KeyValuePair<string, double[]> item in cuttingsXrfLog.MoleculeData)
					{
						MajorElement key;
						// The molecule is parsed from its key name and used as the dictionary key.
						CuttingsXrfLog.TryParseMolecule(item.Key, out key);
						float moleculeTotal = (float)item.Value.Where((double v) => !PlotUtility.IsNull(PlotItemType.MajorElement, v)).Sum();
						if (!cuttingsXrfLog.IsNull(moleculeTotal))
						{
							maxTotal = Mathf.Max(maxTotal, moleculeTotal);
						}
						WellpathViewer._valueRatioCache.Add(key, moleculeTotal);
					}
					break;
				}
				case PlotItemType.Mineral:
					// Minerals return the cache just cleared above, which is an empty dictionary.
					return WellpathViewer._valueRatioCache;
				case PlotItemType.RatioElement:
				case PlotItemType.Lithotype:
					return null;
				case PlotItemType.Organic:
				case PlotItemType.Gamma:
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
			// With no positive, valid maximum every ratio is set to 0 instead of dividing.
			bool hasNoValidMax = maxTotal <= 0f || !maxTotal.IsValidValue();
			foreach (IPlotItem plotItem in WellpathViewer._valueRatioCache.Keys.ToArray<IPlotItem>())
			{
				if (hasNoValidMax)
				{
					WellpathViewer._valueRatioCache[plotItem] = 0f;
				}
				else
				{
					WellpathViewer._valueRatioCache[plotItem] /= maxTotal;
				}
			}
			return WellpathViewer._valueRatioCache;
		}

		/// <summary>
		/// Without a welltop each item's non-null values are summed over the whole log; with a
		/// welltop only samples inside its depth range count. The balance mineral is left out, and
		/// slices are sorted largest first.
		/// </summary>
		public PieGraphModel GetWelltopPieChartModel(IWelltop welltop, PlotSource plotSource, object parameters = null)
		{
			Dictionary<string, IEnumerable<IPlotItem>> availableItems = this.GetAllAvailableItems(plotSource);
			IPlotItem[] firstGroupItems = availableItems.Values.First<IEnumerable<IPlotItem>>().ToArray<IPlotItem>();
			PieGraphModel.PieItem[] items = new PieGraphModel.PieItem[firstGroupItems.Length];
			if (welltop == null)
			{
				int nextIndex = 0;
				foreach (IPlotItem plotItem in this.GetAllAvailableItems(plotSource).Values.First<IEnumerable<IPlotItem>>())
				{
					if (plotSource.ItemType != PlotItemType.Mineral || !plotItem.Equals(PeriodicTable.Balance))
					{
						items[nextIndex] = new PieGraphModel.PieItem(plotItem.Symbol, (float)this.GetValues(plotSource, plotItem, parameters).Where((double v) => !this.GetPlotMetaData(plotSource, false).IsNull(v)).Sum(), plotItem.Color);
						nextIndex++;
					}
				}
				return new PieGraphModel(SerializablePieGraphModel.PieType.Disconnected, (from it in items
				orderby it.Value descending
				select it).ToArray<PieGraphModel.PieItem>())
				{
					HideLabels = true
				};
			}
			double[] depthValues = this.GetDepthValues(plotSource);
			int itemIndex = 0;
			foreach (IPlotItem plotItem2 in firstGroupItems)
			{
				if (plotSource.ItemType != PlotItemType.Mineral || !plotItem2.Equals(PeriodicTable.Balance))
				{
					double[] values = this.GetValues(plotSource, plotItem2, parameters);
					WellpathViewer._welltopPieChartCache.Clear();
					for (int j = 0; j < depthValues.Length; j++)
					{
						double depth = depthValues[j];
						double value = values[j];
						// The sample depth is cast to float and tested against the welltop's
						// range, and null values are excluded from the sum.
						if (welltop.DepthRange.Includes((float)depth) && !this.GetPlotMetaData(plotSource, false).IsNull(value))
						{
							WellpathViewer._welltopPieChartCache.Add(value);
						}
					}
					items[itemIndex] = new PieGraphModel.PieItem(plotItem2.Symbol, (float)WellpathViewer._welltopPieChartCache.Sum(), plotItem2.Color);
					itemIndex++;
				}
			}
			return new PieGraphModel(SerializablePieGraphModel.PieType.Disconnected, (from i in items
			orderby i.Value descending
			select i).ToArray<PieGraphModel.PieItem>())
			{
				HideLabels = true
			};
		}

		private static FloatRange ToAbs(Wellpath wellpath, FloatRange depthRange)
		{
			return new FloatRange(WellpathViewer.ToAbs(wellpath, depthRange.From), WellpathViewer.ToAbs(wellpath, depthRange.To));
		}

		private static float ToAbs(Wellpath wellpath, float depth)
		{
			return MathHelper.RemapFloatRange(new FloatRange(wellpath.DepthTop, wellpath.DepthBottom), FloatRange.One.Reverse(), depth);
		}

		/// <summary>
		/// Without any filter no samples are selected and the tubes are emptied. Gross is the
		/// thickness of the depth range, and pay is the summed step length of the pay samples. Pay
		/// and coal tubes are always built, net tubes are added at the Net level, and net plus sand
		/// tubes at the Sand level.
		/// </summary>
		private void UpdateCpi(FloatRange depthRange, FloatRange phieRange, FloatRange sweRange, FloatRange vshRange, WellpathTaskbar.CpiLevel level)
		{
			bool hasPhieFilter = phieRange != FloatRange.Zero;
			bool hasSweFilter = sweRange != FloatRange.Zero;
			bool hasVshFilter = vshRange != FloatRange.Zero;
			bool hasAnyFilter = hasPhieFilter || hasSweFilter || hasVshFilter;
			WellpathViewer.CpiIndex[] logs = hasAnyFilter ? this.GetCpiLogs(new FloatRange?(depthRange), new FloatRange?(phieRange), new FloatRange?(sweRange), new FloatRange?(vshRange), level) : new WellpathViewer.CpiIndex[0];
			float gross = Mathf.Abs(depthRange.To - depthRange.From);
			this._pay = this.GetNetDepth((from i in logs
			where i.MatchType == WellpathTaskbar.CpiLevel.Pay
			select i.Index).ToArray<int>());

			// Runs of consecutive matching samples of one match type become depth ranges for
			// tubes.
			void AddCpiTubes(WellpathTaskbar.CpiLevel match)
			{
				FloatRange[] cpiRanges = this.GetCpiRanges((from i in logs
				where i.MatchType == match
				select i.Index).ToArray<int>());
				this._cpiTubeModels.AddRange(from range in cpiRanges
				select new WellpathViewer.CpiTubeModel
				{
					DepthRange = range,
					Match = match
				});
			}

			this._gross = gross;
			this._cpiTubeModels.Clear();
			AddCpiTubes(WellpathTaskbar.CpiLevel.Pay);
			AddCpiTubes(WellpathTaskbar.CpiLevel.Coal);
			switch (level)
			{
				case WellpathTaskbar.CpiLevel.Net:
					AddCpiTubes(WellpathTaskbar.CpiLevel.Net);
					break;
				case WellpathTaskbar.CpiLevel.Sand:
					AddCpiTubes(WellpathTaskbar.CpiLevel.Net);
					AddCpiTubes(WellpathTaskbar.CpiLevel.Sand);
					break;
			}
			this.GenerateCpiTubes();
		}

		private void GenerateCpiTubes()
		{
			this._cpiTubes.Clear();
			if (!this.HasCpi)
			{
				return;
			}
			// Each CPI range is cut from the rendered path, drawn at radius 0.04 in its level's
			// color, then a tube refresh is scheduled.
			this._cpiTubes.AddRange(from cpi in this._cpiTubeModels
			select new SubTubeModel
			{
				Name = string.Format("cpi-{0}: {1} - {2}", cpi.Match, cpi.DepthRange.From, cpi.DepthRange.To),
				Points = GeoConversions.UtmToWorldPosition(this.RenderedUtmPoints.GetPathAtDepth(cpi.DepthRange.From, cpi.DepthRange.To)),
				Radius = 0.04f,
				Color = WellpathTaskbar.CpiColors[cpi.Match]
			});
			this.DirtyTubes();
		}

		public void SetViewAngle(float viewAngle)
		{
			// Rotates the tube about the vertical axis by the given angle in degrees.
			this._visualizer.transform.eulerAngles = Vector3.up * viewAngle;
		}

		public void RefreshWorldOffset()
		{
		}

		public void OnCameraUpdated(float visibleWorldOffsetX)
		{
			// The ratio spreads wells across the visible width: 0 puts the tube at -offset, 0.5 at
			// 0, 1 at +offset; y is the flattening offset. The label follows the tube's screen x
			// at the top of the overlay.
			this._visualizer.transform.position = Vector3.right * (visibleWorldOffsetX * 2f * this._ratioPosition - visibleWorldOffsetX) + Vector3.up * this.DepthOffsetWorld;
			Vector2 screenPosition = this.WellNav.Camera.WorldToScreenPoint(this._visualizer.transform.position);
			float top = AppManagers.UiManager.Instance.Canvases.MainCanvas.WellViewScreenOverlay.RectTr.GetRectBounds().Top;
			this.Label.RectTr.position = new Vector2(screenPosition.x, top);
			this.OnWorldOffsetChanged?.Invoke(this.OrigoOffsetWorld);
		}

		private WellpathViewer.CpiIndex[] GetCpiLogs(FloatRange? depthRange, FloatRange? phieRange, FloatRange? sweRange, FloatRange? vshRange, WellpathTaskbar.CpiLevel level)
		{
			// All three filters matching makes a sample pay; porosity and shale matching without
			// saturation makes it net; anything else is none.
			WellpathTaskbar.CpiLevel getMatch(bool phie, bool swe, bool vsh)
			{
				if (phie && swe && vsh)
				{
					return WellpathTaskbar.CpiLevel.Pay;
				}
				if (phie && vsh)
				{
					return WellpathTaskbar.CpiLevel.Net;
				}
				return WellpathTaskbar.CpiLevel.None;
			}
			if (depthRange == null)
			{
				return new WellpathViewer.CpiIndex[0];
			}
			// A zero range counts as no filter, so that property does not restrict samples.
			bool hasPhieFilter = phieRange != null && !phieRange.Equals(FloatRange.Zero);
			bool hasSweFilter = sweRange != null && !sweRange.Equals(FloatRange.Zero);
			bool hasVshFilter = vshRange != null && !vshRange.Equals(FloatRange.Zero);
			this._cpiIndicesCache.Clear();
			for (int i = 0; i < this.CpiLog.LogContent.LogCount; i++)
			{
				bool inDepthRange = depthRange.Value.Includes(this.CpiLog.LogContent.Depth[i]);
				bool phieMatches = !hasPhieFilter || (this.CpiLog.LogContent.HasPhie && phieRange.Value.Includes(this.CpiLog.LogContent.Phie[i]));
				bool sweMatches = !hasSweFilter || (this.CpiLog.LogContent.HasSwe && sweRange.Value.Includes(this.CpiLog.LogContent.Swe[i]));
				bool vshMatches = !hasVshFilter || (this.CpiLog.LogContent.HasVsh && vshRange.Value.Includes(this.CpiLog.LogContent.Vsh[i]));
				// Only the Pay and Net levels select samples here: Pay needs all three properties
				// to match, Net needs porosity and shale only.
				bool isMatch = level == WellpathTaskbar.CpiLevel.Pay && phieMatches && sweMatches && vshMatches;
				if (level == WellpathTaskbar.CpiLevel.Net)
				{
					isMatch = (phieMatches && vshMatches);
				}
				if (inDepthRange && isMatch)
				{
					int index = i;
					// Coal samples are tagged Coal instead of their match type.
					bool coal = this.CpiLog.LogContent.HasCoal && this.CpiLog.LogContent.Coal[i];
					this._cpiIndicesCache.Add(new WellpathViewer.CpiIndex
					{
						Index = index,
						MatchType = (coal ? WellpathTaskbar.CpiLevel.Coal : getMatch(phieMatches, sweMatches, vshMatches))
					});
				}
			}
			return this._cpiIndicesCache.ToArray();
		}

		/// <summary>
		/// World depths of the first and last measured points including the flattening offset; with
		/// no points both ends come from a zero vector.
		/// </summary>
		public FloatRange GetWorldDepthRange()
		{
			float from = GeoConversions.UtmToWorldDepth(this.MdUtmPoints.FirstOrDefault<Vector3>().z + this.DepthOffsetUtm);
			float to = GeoConversions.UtmToWorldDepth(this.MdUtmPoints.LastOrDefault<Vector3>().z + this.DepthOffsetUtm);
			return new FloatRange(from, to);
		}

		/// <summary>
		/// Gives 0 for an invalid source, the name "None", a blank name or a welltop not found; Top
		/// returns the start of the range and Bottom its end.
		/// </summary>
		public float GetWelltopUtmDepth(PlotSource source, string welltopName, Alignment align)
		{
			if (!source.IsValidWelltopSource() || welltopName == "None" || welltopName.IsNullOrWhitespace())
			{
				return 0f;
			}
			IWelltop welltop = this.Metadata.GetWelltopsBySource(source, this.WelltopSources).FirstOrDefault((IWelltop w) => w.Name == welltopName);
			FloatRange floatRange = welltop?.DepthRange ?? FloatRange.Zero;
			switch (align)
			{
				case Alignment.Top:
					return floatRange.From;
				case Alignment.Bottom:
					return floatRange.To;
				default:
					throw new ArgumentOutOfRangeException("align", align, null);
			}
		}

		public void SetFlatOn(PlotSource source, string welltopName, global::Dorvorio.Core.Utils.Alignment align)
		{
			// The offset becomes the welltop's depth, so that depth lines up across flattened
			// wells.
			this.DepthOffsetUtm = this.GetWelltopUtmDepth(source, welltopName, align);
			this.DepthOffsetWorld = GeoConversions.UtmToWorldDepth(this.DepthOffsetUtm);
			this._visualizer.transform.position = this._visualizer.transform.position.SetY(this.DepthOffsetWorld);
			// The tube's y moves with the offset, and the world range runs from the offset down to
			// the flattened path bottom.
			this.WorldRangeY = new FloatRange(this.DepthOffsetWorld, GeoConversions.UtmToWorldDepth(this.UtmDepthRange.To) + this.DepthOffsetWorld, true);
		}

		/// <summary>
		/// Blends the drawn path between the real trajectory (rate 1) and a straight vertical line
		/// at the same depths (rate 0), tweened over 0.5 seconds or set at once. Example: point
		/// (300, 40, -1000) at rate 0.5 becomes (150, 20, -1000).
		/// </summary>
		public void SetPathDepthMd(bool useMd, bool tween = true)
		{
			if (!this.HasTrajectory)
			{
				return;
			}
			float endValue = useMd ? 1f : 0f;
			if (tween)
			{
				DOTween.To(() => this._mdRate, new DOSetter<float>(Update), endValue, 0.5f);
				return;
			}
			Update(endValue);
			void Update(float rate)
			{
				this._mdRate = rate;
				for (int i = 0; i < this.MdUtmPoints.Length; i++)
				{
					Vector3 mdPoint = this.MdUtmPoints[i];
					Vector3 verticalPoint = new Vector3(0f, 0f, mdPoint.z);
					this.RenderedUtmPoints[i] = Vector3.Lerp(verticalPoint, mdPoint, rate);
				}
				this.GenerateWelltopTubes(this._wellpathColoring.WelltopSource);
				this.DirtyTubes();
			}
		}

		/// <summary>
		/// Linear scan where row i covers Depth[i] down to Depth[i] minus its step length; -1 when
		/// no row contains the depth.
		/// </summary>
		public int GetRowAtDepth(float depth)
		{
			for (int i = 0; i < this.CpiLog.LogContent.LogCount; i++)
			{
				if (new FloatRange(this.CpiLog.LogContent.Depth[i], this.CpiLog.LogContent.Depth[i] - this.CpiLog.LogContent.StepLength(i)).Includes(depth))
				{
					return i;
				}
			}
			return -1;
		}
		public float GetNetDepth(int[] logs)
		{
			float netDepth = 0f;
			foreach (int logIndex in logs)
			{
				netDepth += this.CpiLog.LogContent.StepLength(logIndex);
			}
			return netDepth;
		}
		/// <summary>
		/// Example: pay 12.3 and gross 50 give "12.3m / 50m : 0.25". Zero pay over zero gross is
		/// NaN and shows as 0, and pay is capped at gross in the text.
		/// </summary>
		public string GetPayGrossText()
		{
			float ratio = this._pay / this._gross;
			string ratioText = float.IsNaN(ratio) ? "0" : string.Format("{0:#,##0.00}", Math.Round((double)ratio, 2));
			string payText = Math.Round((double)Mathf.Min(this._pay, this._gross), 2).ToString();
			string grossText = Math.Round((double)this._gross, 2).ToString();
			return payText + "m / " + grossText + "m : " + ratioText;
		}

		/// <summary>
		/// Merges runs of consecutive indices into ranges, so the indices must ascend. Example: [3,
		/// 4, 5, 9] gives Depth[3] to Depth[5] minus step 5, and Depth[9] to Depth[9] minus step 9.
		/// </summary>
		private FloatRange[] GetCpiRanges(int[] logs)
		{
			if (!logs.Any<int>())
			{
				return new FloatRange[0];
			}
			List<FloatRange> ranges = new List<FloatRange>();
			float rangeStart = this.CpiLog.LogContent.Depth[logs[0]];
			for (int i = 0; i < logs.Length; i++)
			{
				int logIndex = logs[i];
				bool isLast = i == logs.Length - 1;
				int nextLogIndex = isLast ? -1 : logs[i + 1];
				if (logIndex != nextLogIndex - 1)
				{
					float to = this.CpiLog.LogContent.Depth[logIndex] - this.CpiLog.LogContent.StepLength(logIndex);
					ranges.Add(new FloatRange(rangeStart, to));
					if (!isLast)
					{
						rangeStart = this.CpiLog.LogContent.Depth[nextLogIndex];
					}
				}
			}
			return ranges.ToArray();
		}

		public void RefreshLabels(SubTubesVisible wellpathColoring, bool limitLabels)
		{
			this._wellpathColoring = wellpathColoring;
			if (wellpathColoring.ShowLabels && this.WelltopSources.Contains(wellpathColoring.WelltopSource))
			{
				// Resetting the last label position lets the first welltop label ignore spacing
				// from an earlier pass.
				this._previousLabelPositionUtm = null;
				foreach (IWelltop welltop in this.Metadata.GetWelltopsBySource(wellpathColoring.WelltopSource, this.WelltopSources))
				{
					FloatRange floatRange = welltop.DepthRange;
					float depth = -floatRange.From;
					string welltopName = welltop.Name.Capitalize();
					string str = ": ";
					floatRange = welltop.DepthRange;
					string labelText = welltopName + str + Mathf.Abs(floatRange.From).FormatComma(1) + "m";
					// The label sits at the welltop's top depth, negated onto the path, and can be
					// null when skipped for being off-screen or too close to the previous one.
					WellpathLabel wellpathLabel = this.SetLabel(false, limitLabels, depth, labelText, null, LabelColoring.Edge(welltop.Color), Size.Small, WellpathLabel.Align.Left, 0f);
					if (wellpathLabel)
					{
						wellpathLabel.name = (wellpathLabel.Text ?? "");
					}
				}
			}
			if (this._wellpathColoring.ShowCuttingsPhotoStrip)
			{
				this.UpdateCuttingsStripLabel();
			}
		}

		/// <summary>
		/// Places a forced camera-icon label on the path; clicking it opens a preview of the
		/// cuttings strip image.
		/// </summary>
		private void UpdateCuttingsStripLabel()
		{
			float getDepth()
			{
				if (this._lanmedexPlotSources.HasContent<PlotSource>())
				{
					PlotSource firstSource = this._lanmedexPlotSources.FirstOrDefault<PlotSource>();
					IPlottableMetaData metaData = this.GetPlotMetaData(firstSource, true);
					if (metaData != null)
					{
						// Places the camera icon at the center of the first LANMEDEX log's depth
						// range, or at the path's center when no log is available.
						return -metaData.DepthRange.Center();
					}
				}
				return this.GetWorldDepthRange().Center();
			}

			if (!this.HasCuttingsPhotoStrip)
			{
				return;
			}
			CuttingsImageStrip photo = this.Wellbore.CuttingsPhotos.CuttingsImageStrip;
			float depth = getDepth();
			WellpathLabel wellpathLabel = this.SetLabel(true, false, depth, "", ApplicationSettings.Theme.UiStyle.UiIcons.Camera, LabelColoring.None, Size.Large, WellpathLabel.Align.Right, 20f);
			if (!wellpathLabel)
			{
				return;
			}
			wellpathLabel.name = "cuttings photo strip: " + photo.ImageName;
			// The preview trigger is wired onto the pooled label each time this runs.
			ImagePreviewPopup.AddTrigger(wellpathLabel.EventTrigger, () => this.ShowImagePreview(photo.UrlSprite));
			wellpathLabel.SetTriggerActive(true);
		}

		private void ShowImagePreview(UrlSprite urlSprite)
		{
			this.ShowImagePreview(urlSprite, null, -1);
		}

		/// <summary>
		/// Records the sprite as the one being viewed and clears the popup, then loads at medium
		/// resolution. A result arriving after another preview was requested is ignored, and the
		/// check uses a static field shared by all viewers. A negative index shows a single image
		/// rather than a collection entry.
		/// </summary>
		private void ShowImagePreview(UrlSprite urlSprite, ImageCollectionLoader imageCollection, int index)
		{
			WellpathViewer._currentViewedSprite = urlSprite;
			this.ImagePreviewPopup.PreferredAlignment = Alignment.Right;
			this.ImagePreviewPopup.SetImage((Sprite)null);
			Debug.Log("ShowImagePreview", null);
			urlSprite.GetSprite(delegate(Sprite sprite)
			{
				if ((object)WellpathViewer._currentViewedSprite != (object)urlSprite)
				{
					return;
				}
				if (index < 0)
				{
					this.ImagePreviewPopup.SetImage(sprite);
					return;
				}
				this.ImagePreviewPopup.SetImage(sprite, index, imageCollection);
			}, global::Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution.Medium);
		}

		public float GetUtmDepthAtPointer()
		{
			// The closest rendered point to the pointer, with the flattening offset removed again.
			return this.ScreenPositionToUtmPoint(UnityEngine.Input.mousePosition).z - this.DepthOffsetUtm;
		}

		public Vector3 ScreenPositionToUtmPoint(Vector2 screenPosition)
		{
			// Points are shifted by the flattening offset along z so they match the flattened
			// display before the closest point to the screen y is found.
			return this.RenderedUtmPoints.Select((Vector3 pt) => pt + Vector3.forward * this.DepthOffsetUtm).ToArray<Vector3>().GetClosestPoint(new Vector2(0f, screenPosition.y));
		}

		public float ScreenPositionToUtmDepth(Vector2 screenPosition)
		{
			return this.WellNav.ScreenPositionToUtmDepth(screenPosition) - this.DepthOffsetUtm;
		}

		/// <summary>
		/// After Dispose this does nothing. The label shows the pointer depth in metres, followed
		/// by porosity, saturation and shale values from the CPI row at that depth with three
		/// decimals, skipping NaN and null markers; it is shown only when the navigation UI enables
		/// individual pointer depths.
		/// </summary>
		public void UpdatePointerLabel()
		{
			if (this._isDisposed)
			{
				return;
			}
			bool hasPoints = this.RenderedUtmPoints.HasContent<Vector3>();
			this.RefreshVisibleDepthRange();
			float pointerDepth = hasPoints ? this.GetUtmDepthAtPointer() : 0f;
			string labelText = Mathf.Abs(pointerDepth).FormatComma(1) + " m";
			if (hasPoints && this.HasCpi)
			{
				int rowAtDepth = this.GetRowAtDepth(pointerDepth);
				if (rowAtDepth >= 0)
				{
					if (this.CpiLog.LogContent.HasPhie)
					{
						float phie = this.CpiLog.LogContent.Phie[rowAtDepth];
						if (!float.IsNaN(phie) && !phie.IsNull())
						{
							labelText += string.Format("\nphie: {0:0.000}", phie);
						}
					}
					if (this.CpiLog.LogContent.HasSwe)
					{
						float swe = this.CpiLog.LogContent.Swe[rowAtDepth];
						if (!float.IsNaN(swe) && !swe.IsNull())
						{
							labelText += string.Format("\nswe: {0:0.000}", swe);
						}
					}
					if (this.CpiLog.LogContent.HasVsh)
					{
						float vsh = this.CpiLog.LogContent.Vsh[rowAtDepth];
						if (!float.IsNaN(vsh) && !vsh.IsNull())
						{
							labelText += string.Format("\nvsh: {0:0.000}", vsh);
						}
					}
				}
			}
			if (this._pointerLabel != null)
			{
				this._pointerLabel.gameObject.SetActive(hasPoints);
				if (!hasPoints)
				{
					return;
				}
				this._pointerLabel.transform.SetAsFirstSibling();
				this._pointerLabel.gameObject.SetActive(this.WellNav.UiController.ShowIndividualPointerDepth);
				if (this.WellNav.UiController.ShowIndividualPointerDepth)
				{
					float offset = 0f;
					this.UpdateLabel(true, false, this._pointerLabel, pointerDepth, labelText, null, LabelColoring.None, Size.Small, WellpathLabel.Align.Left, offset);
				}
			}
		}

		private WellpathLabel SetLabel(bool forceLabel, bool limitLabels, float depth, string text, Sprite icon, LabelColoring coloring, Size height, WellpathLabel.Align align, float offset)
		{
			return this.UpdateLabel(forceLabel, limitLabels, null, depth, text, icon, coloring, height, align, offset);
		}

		/// <summary>
		/// With limitLabels, labels outside the visible range are dropped, and so are unforced
		/// labels closer than 30 pixels, converted to UTM through UtmPerPx, to the previous label.
		/// Example: 2 UTM per pixel gives 60. The position is the rendered path point at the depth
		/// plus the tube's world y.
		/// </summary>
		private WellpathLabel UpdateLabel(bool forceLabel, bool limitLabels, WellpathLabel label, float depth, string text, Sprite icon, LabelColoring coloring, Size height, WellpathLabel.Align align, float offset)
		{
			if (limitLabels)
			{
				if (!this.VisibleDepthRangeUtm.Includes(depth))
				{
					return null;
				}
				float minSpacingUtm = _minLabelSpacingUtm * this.WellNav.UtmPerPx;
				if (!forceLabel && this._previousLabelPositionUtm != null && Mathf.Abs(this._previousLabelPositionUtm.Value - depth) < minSpacingUtm)
				{
					return null;
				}
				this._previousLabelPositionUtm = new float?(depth);
			}
			Vector3 worldPosition = GeoConversions.UtmToWorldPosition(this.RenderedUtmPoints.GetPointAtDepth(depth)) + Vector3.up * this.OrigoOffsetWorld.y;
			// Retries the pool until it yields a label, so a pool that never supplies one would
			// keep this looping.
			while (label == null)
			{
				label = WellpathViewer._labelPool.Get();
			}
			label.name = text;
			label.Text = text;
			label.Icon = icon;
			label.Coloring = coloring;
			label.LabelSize = height;
			label.Alignment = align;
			label.WorldPosition = worldPosition;
			label.Padding = offset;
			// The offset is read each time it is needed, so the label follows the tube when
			// OnCameraUpdated moves it.
			label.GetOffset = (() => Vector3.right * (this._visualizer?.transform.position.x ?? 0f));
			label.SetTriggerActive(false);
			return label;
		}

		private void ClearSubTubes()
		{
			this._welltopTubes.Clear();
			this._cpiTubes.Clear();
		}

		/// <summary>
		/// Returns the tube to the pool, destroys the pointer label, drops listeners and metadata
		/// caches, and marks the viewer disposed so UpdatePointerLabel stops working.
		/// </summary>
		public void Dispose()
		{
			this.ClearSubTubes();
			if (this._visualizer)
			{
				WellpathViewer.VisualizerPool.Return(this._visualizer);
			}
			if (this._pointerLabel)
			{
				UnityEngine.Object.Destroy(this._pointerLabel.gameObject);
			}
			this.OnPlotSourcesChanged = null;
			this.IsHovered.RemoveAllListeners();
			this.IsLoading.RemoveAllListeners();
			this.HasPendingSourceUpdate.RemoveAllListeners();
			// Takes the wellbore out of inspect view.
			this.Wellbore.IsInInspectView.Value = false;
			this.Metadata.ClearCache();
			this._corePhotosLoader?.Dispose();
			this.Metadata.IsLoading.OnValueChanged = (Action)Delegate.Remove(this.Metadata.IsLoading.OnValueChanged, new Action(this.TryDirtyPlotSources));
			this.LanmedexData.IsLoading.OnValueChanged = (Action)Delegate.Remove(this.LanmedexData.IsLoading.OnValueChanged, new Action(this.TryDirtyPlotSources));
			this._isDisposed = true;
		}

		public override string ToString()
		{
			return (string)this.Wellbore.Name;
		}

		/// <summary>
		/// Static row buffer shared by every viewer; tooltip rows are copied out with ToArray
		/// before return.
		/// </summary>
		private static readonly List<WellpathViewer.TooltipData> _tooltipCache = new List<WellpathViewer.TooltipData>();

		/// <summary>
		/// Static and returned directly by GetValueRatios, so each call overwrites the previous
		/// caller's result.
		/// </summary>
		private static readonly Dictionary<IPlotItem, float> _valueRatioCache = new Dictionary<IPlotItem, float>();

		private static readonly List<double> _welltopPieChartCache = new List<double>();

		private readonly List<PlotSource> _lanmedexPlotSources = new List<PlotSource>();

		private readonly List<PlotSource> _metaDataSources = new List<PlotSource>();

		/// <summary>
		/// Metadata sources grouped by data source and ordered, rebuilt by AddMetadataSources.
		/// </summary>
		public readonly Dictionary<string, PlotSource[]> SourcedPlotSources = new Dictionary<string, PlotSource[]>();

		private readonly List<PlotSource> _welltopSources = new List<PlotSource>();

		/// <summary>
		/// Bar graphs laid out for this well; GraphOffset places the next one after the last.
		/// </summary>
		public readonly List<BarPlotGraph> GraphsForOffset = new List<BarPlotGraph>();

		private readonly List<DepthScale> _availableDepthScales = new List<DepthScale>
		{
			global::Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.DepthScale.TVD
		};

		public readonly SWatchable<DepthScale> DepthScale = new SWatchable<DepthScale>();

		private readonly TubeObject _visualizer;

		public const float GraphSpacing = 5f;

		public const float BaseGraphWidth = 120f;

		private float _ratioPosition;

		public Action<Vector3> OnWorldOffsetChanged;

		private float _pay;

		private float _gross;

		/// <summary>
		/// Blend between vertical (0) and measured (1) path; it starts at measured.
		/// </summary>
		private float _mdRate = 1f;

		private readonly List<SubTubeModel> _welltopTubes = new List<SubTubeModel>();

		private readonly List<SubTubeModel> _cpiTubes = new List<SubTubeModel>();

		private static Pool<TubeObject> _visualizerPool;

		private static Pool<WellpathLabel> _labelPool;

		private static Func<WellpathLabel> _pointerLabelConstructor;

		private readonly WellpathLabel _pointerLabel;

		public readonly WellViewLabel Label;

		private FloatRange _activeCpiDepth = new FloatRange(-9999f, 0f);

		private static Camera _camera;

		private WellpathNavigationHandler _wellNav;

		private SubTubesVisible _wellpathColoring;

		private static UrlSprite _currentViewedSprite;

		public System.Action OnPlotSourcesChanged;

		/// <summary>
		/// Spacing in screen pixels, multiplied by UtmPerPx in UpdateLabel before comparing depths.
		/// </summary>
		private const float _minLabelSpacingUtm = 30f;

		/// <summary>
		/// Depth of the last placed label; null lets the next label ignore spacing.
		/// </summary>
		private float? _previousLabelPositionUtm;

		/// <summary>
		/// True from the first dirtying until RefreshPlotSources finishes; part of IsLoading.
		/// </summary>
		private readonly BoolWatchable HasPendingSourceUpdate = new BoolWatchable(false);

		public readonly BoolWatchable IsLoading = new BoolWatchable(false);

		public readonly SWatchable<LoadingProgress> DownloadProgress = new SWatchable<LoadingProgress>();

		public readonly BoolWatchable IsHovered = new BoolWatchable(false);

		private readonly List<PlotSource> _plotSourceCache = new List<PlotSource>();

		private readonly List<SubTubeModel> _subTubesCache = new List<SubTubeModel>();

		/// <summary>
		/// Returned inside tooltip models and cleared by the next GetTooltipModel call.
		/// </summary>
		private readonly Dictionary<IPlotItem, float?> _valuesCache = new Dictionary<IPlotItem, float?>();

		private readonly List<WellpathViewer.CpiTubeModel> _cpiTubeModels = new List<WellpathViewer.CpiTubeModel>();

		private readonly List<WellpathViewer.CpiIndex> _cpiIndicesCache = new List<WellpathViewer.CpiIndex>();

		private bool _isDisposed;
		/// <summary>
		/// One CPI sample that passed the filters, with its row index and whether it counts as pay,
		/// net, coal or none.
		/// </summary>
		internal struct CpiIndex
		{
			public int Index { get; set; }

			public WellpathTaskbar.CpiLevel MatchType { get; set; }
		}

		public enum DepthType
		{
			Point,
			Range
		}

		/// <summary>
		/// Tooltip content. The range constructor sets the depth to the range's center, while the
		/// point constructor leaves the range at zero; both start with no image (index -1).
		/// </summary>
		public struct TooltipModel<T>
		{
			public TooltipModel(Dictionary<T, float?> values, FloatRange depthRange, WellpathViewer.TooltipData[] otherDepthData)
			{
				this.Values = values;
				this.Depth = depthRange.Center();
				this.DepthRange = depthRange;
				this.OtherData = otherDepthData;
				this.DepthType = WellpathViewer.DepthType.Range;
				this.OverrideContainerWidth = null;
				this.ImageCollection = null;
				this.ImageIndex = -1;
			}

			public TooltipModel(Dictionary<T, float?> values, float depth, WellpathViewer.TooltipData[] otherDepthData)
			{
				this.Values = values;
				this.Depth = depth;
				this.DepthRange = FloatRange.Zero;
				this.OtherData = otherDepthData;
				this.DepthType = WellpathViewer.DepthType.Point;
				this.ImageCollection = null;
				this.OverrideContainerWidth = null;
				this.ImageIndex = -1;
			}

			public Dictionary<T, float?> Values;

			public float Depth;

			public FloatRange DepthRange;

			public WellpathViewer.TooltipData[] OtherData;

			public WellpathViewer.DepthType DepthType;

			public float? OverrideContainerWidth;

			public ImageCollectionLoader ImageCollection { get; set; }

			public int ImageIndex { get; set; }
		}

		/// <summary>
		/// Row of a tooltip; the single-text constructors put the text in Name and leave Value
		/// empty, with a clear color unless one is given.
		/// </summary>
		public struct TooltipData
		{
			public TooltipData(string value) : this(value, string.Empty, Color.clear)
			{
			}

			public TooltipData(string value, Color color) : this(value, string.Empty, color)
			{
			}

			public TooltipData(string name, string value) : this(name, value, Color.clear)
			{
			}

			public TooltipData(string name, string value, Color color)
			{
				this.Name = name;
				this.Value = value;
				this.Color = color;
			}

			public string Name;

			public string Value;

			public Color Color;
		}

		/// <summary>
		/// A depth range of merged CPI samples and the level it is drawn in.
		/// </summary>
		private struct CpiTubeModel
		{
			public FloatRange DepthRange;

			public WellpathTaskbar.CpiLevel Match;
		}
	}
}
