/*
 * Builds and runs the application's panel user interface, using the application settings, input,
 * camera and screenshot managers found in the scene. Init sets up the canvases, widgets and
 * modals, rebuilds the saved layout, applies the theme and then raises IsInitialized. Update turns
 * Ctrl shortcuts into panel openings. Closing a panel starts a delayed
 * Resources.UnloadUnusedAssets, and map scrolling or dragging pushes that delay back. BuildLayout
 * either places only the free-moving panels, when the docked tree is unchanged, or runs a
 * coroutine that clears the docked area and rebuilds nested DockGroups through BuildSubsections.
 * During a build, GetUiBlock reuses pooled info panels before it creates new blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlmostEngine.Screenshot;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.UI;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic.Scriptable;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic;
using Application = UnityEngine.Application;
using Object = System.Object;
using Range = System.Range;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

// ReSharper disable UseStringInterpolation

namespace Dorvorio.Core.Managers.AppManagers
{
    public class UiManager : AbstractManager
    {
        // The Instance to be static
        private static UiManager _instance;
        /// <summary>
        /// The getter passes the static backing field by reference to the base-class helper
        /// GetInstance.
        /// </summary>
        public static UiManager Instance => GetInstance(ref _instance);

        private IUserSettings _settings;
        
        public Timeline Timeline { get; private set; }
        public ModalsContainer Modals;
        public static UiPanel FocusedUiPanel;
        public Canvases Canvases { get; private set; }
        public Widgets Widgets { get; private set; }

        /// <summary>
        /// Reads InputHandler.Input on every access instead of caching it, so Update always uses
        /// whatever that property returns at that moment.
        /// </summary>
        private OEInput _input => InputHandler.Input;

        private ScreenshotManager _screenshotMan;

        /// <summary>
        /// Static and set true only as the last step of Init. BuildLayout may still be running its
        /// coroutine at that point, so the docked layout can still be building when watchers see
        /// true.
        /// </summary>
        public static readonly BoolWatchable IsInitialized = new BoolWatchable();

        public ImageContainer ImageContainer { get; private set; }
        public UiContainer UiContainer { get; private set; }
        public PrefabContainer PrefabContainer { get; private set; }

        /// <summary>
        /// The order of steps matters. PrefabContainer must be found before its image and UI
        /// containers are read. Canvases.Init must run before MainCanvas supplies Modals, and
        /// before BuildLayout, which parents panels under MainCanvas roots. The returned
        /// YieldInstruction from BuildLayout is not awaited here.
        /// </summary>
        protected override void Init()
        {
            _settings = ApplicationSettings.UserSettings;
            // Reading Instance makes the InputHandler getter run now, before Update starts reading
            // InputHandler.Input.
            var _ = InputHandler.Instance;
            Timeline = new Timeline();

            PrefabContainer = FindObjectOfType<PrefabContainer>();
            ImageContainer = PrefabContainer.ImageContainer;
            UiContainer = PrefabContainer.UiContainer;

            // The screenshot manager is found by the scene object name "Managers" and then
            // searched in its children. If no object has that name, GameObject.Find returns null
            // and this line throws.
            _screenshotMan = GameObject.Find("Managers").GetComponentInChildren<ScreenshotManager>();

            Canvases = new Canvases();
            Widgets = new Widgets();

            Canvases.Init(UiContainer);
            Modals = Canvases.MainCanvas.ModalsContainer;
            Canvases.MainCanvas.Init();
            Widgets.Init(_settings);
            BuildLayout(ApplicationSettings.UserPreferences.UiLayoutSettings);
            MapObjectLabelManager.Init();

            SetTheme(ApplicationSettings.Theme.UiStyle);
            // Each theme change raised by ApplicationSettings reapplies the new theme's UI style
            // through SetTheme.
            ApplicationSettings.OnSetTheme += theme => SetTheme(theme.UiStyle);
            IsInitialized.Value = true;
        }

        /// <summary>
        /// Writes the input-field colour, the font and a fixed 18pt size into the style's
        /// ModernUiManager asset, after turning off that asset's dynamic updating.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            var uiManager = style.ModernUiManager;
            uiManager.enableDynamicUpdate = false;
            uiManager.inputFieldColor = style.UiMainFontColor;
            uiManager.inputFieldFont = style.RegularUiFontTmp;
            uiManager.inputFieldFontSize = 18f;
        }

        public Action<ITheme> OnSetTheme;

        [UsedImplicitly]
        void Update()
        {
            // Shortcuts are ignored until scene initialisation has finished.
            if (!SceneInitBase.InitializationFinished) return;

            
            // Either Ctrl key works. Because the three letter checks are independent, pressing
            // several letters in the same frame opens several panels.
            if (_input.CtrlLeft.IsPressed || _input.CtrlRight.IsPressed)
            {
                if (_input.L.IsJustPressed) MainPanels.OpenPanel<LayersPanel>();
                if (_input.F.IsJustPressed) MainPanels.OpenPanel<FilterPanel>();
                if (_input.I.IsJustPressed) MainPanels.OpenPanel<InspectorPanel>();
            }
        }

        /// <summary>
        /// Makes a new, unparented GameObject named after the view model. It adds an InfoPanel and
        /// initialises it with the tabs built from the view model, the same name and the view
        /// model's data type.
        /// </summary>
        public void MakeGenericInfoPanelFromScriptableObject(InfoPanelFromScriptableViewModel scriptableViewModel)
        {
            var tabs = ScriptableInfoPanelView.MakeTabs(scriptableViewModel);
            var obj = new GameObject(scriptableViewModel.Name);
            obj.AddComponent<InfoPanel>().SimpleInit(tabs, scriptableViewModel.Name, scriptableViewModel.DataType);
        }

        /// <summary>
        /// When the table is closed it is opened first and then looked up. The order matters
        /// because FindObjectOfType skips inactive objects by default. Both branches then append
        /// the map objects to the same panel.
        /// </summary>
        public void AddToDataTable(IEnumerable<MapObject> mapObjects)
        {
            if (!MainPanels.IsOpen<DataTablePanel>())
            {
                MainPanels.SetOpen<DataTablePanel>(true);
                FindObjectOfType<DataTablePanel>().AddToTablePanel(mapObjects);
            }
            else
            {
                FindObjectOfType<DataTablePanel>().AddToTablePanel(mapObjects);
            }
        }

        /// <summary>
        /// A closed panel is either destroyed or parked under ClosedPanelsRoot, depending on its
        /// DestroyOnClose flag. Each close then restarts the unload delay.
        /// </summary>
        public void OnCloseUiPanel(UiPanel uiPanel)
        {
            InputHandler.SetCursor(InputHandler.MouseSprite.Idle);
            if (uiPanel.DestroyOnClose) Destroy(uiPanel.gameObject);
            else uiPanel.RectTr.SetParent(Canvases.MainCanvas.ClosedPanelsRoot);

            // The scroll and drag handlers are added only when no unload is already queued, so
            // repeated closes do not subscribe them twice. UnloadUnusedAssets removes them again.
            if (!_unloadUnusedResourcesDelay.QueuedIsOn)
            {
                InputHandler.Instance.OnScrollWheel += ResetUnloadResourcesTimer;
                InputHandler.DraggingMap.OnValueChanged += ResetUnloadResourcesTimer;
            }

            // Set(true, true) restarts the countdown, and OnTrue points the countdown at the
            // unload. Any scroll or drag before it runs out calls ResetUnloadResourcesTimer and
            // restarts it again.
            _unloadUnusedResourcesDelay.Set(true, true);
            _unloadUnusedResourcesDelay.IsOn.OnTrue = UnloadUnusedAssets;
        }

        /// <summary>
        /// Debounces the asset unload, so it runs only after a quiet period with no panel closing,
        /// scrolling or map dragging.
        /// </summary>
        private readonly DelayedBool _unloadUnusedResourcesDelay = new DelayedBool(5);

        private void ResetUnloadResourcesTimer() => _unloadUnusedResourcesDelay.Set(true, true);

        /// <summary>
        /// Runs when the delay expires. While the map is being dragged it returns early and keeps
        /// the handlers, so the end of the drag, which changes DraggingMap, restarts the timer.
        /// </summary>
        private void UnloadUnusedAssets()
        {
            if (InputHandler.DraggingMap) return;

            // The AsyncOperation that UnloadUnusedAssets returns is not awaited. The delay is then
            // switched off and both handlers are removed, which undoes the subscription made in
            // OnCloseUiPanel.
            Resources.UnloadUnusedAssets();
            _unloadUnusedResourcesDelay.Set(false, true);
            InputHandler.Instance.OnScrollWheel -= ResetUnloadResourcesTimer;
            InputHandler.DraggingMap.OnValueChanged -= ResetUnloadResourcesTimer;
        }

        /// <summary>
        /// Switches between Windowed and borderless FullScreenWindow modes. In both directions it
        /// uses the last entry of Screen.resolutions.
        /// </summary>
        public void ToggleFullscreenMode()
        {
            if(Screen.fullScreen){
                var resolution = Screen.resolutions[Screen.resolutions.Length - 1];
                Screen.SetResolution (resolution.width, resolution.height, FullScreenMode.Windowed);
            }
            else{
                var resolution = Screen.resolutions[Screen.resolutions.Length - 1];
                Screen.SetResolution (resolution.width, resolution.height, FullScreenMode.FullScreenWindow);
            }
        }
        
        /// <summary>
        /// Reapplies the last listed resolution while keeping the current mode. Capture calls this
        /// after each screenshot.
        /// </summary>
        public void RefreshScreenResolution()
        {
            var resolution = Screen.resolutions[Screen.resolutions.Length - 1];
            Screen.SetResolution (resolution.width, resolution.height, Screen.fullScreenMode);
        }

        /// <summary>
        /// addRulerFrame is true only in map view, with the screenshot-ruler preference on, and
        /// with the frame not already shown. Only then does the coroutine show the frame and hide
        /// it afterwards, so a frame the user turned on is left as it is.
        /// </summary>
        public void TakeScreenshot()
        {
            var addRulerFrame = CameraManager.Instance.CurrentViewType.Value == ViewType.Map &&
                                ApplicationSettings.UserPreferences.ScreenshotIncludeRulerFrame && 
                                (!Canvases.MainCanvas.MapRulerFrameOn);
            StartCoroutine(TakeScreenshotCoroutine());

            IEnumerator TakeScreenshotCoroutine()
            {
                if (addRulerFrame) Canvases.MainCanvas.SetRulerFrameVisible(true, false);
                // Waits for the whole Capture coroutine, including its delay, before the frame is
                // hidden. The extra 0.1 seconds comes after the capture has finished.
                yield return StartCoroutine(Capture());
                if (addRulerFrame)
                {
                    yield return new WaitForSeconds(0.1f);
                    Canvases.MainCanvas.SetRulerFrameVisible(false, false);
                }
            }
        }
        
        /// <summary>
        /// The default 0.8-second wait comes between any ruler-frame change and the capture call.
        /// After the end of that frame, the resolution is reapplied and a notification shows the
        /// export path, with an action that opens it through Application.OpenURL.
        /// </summary>
        private IEnumerator Capture(float seconds = 0.8f)
        {
            yield return new WaitForSeconds(seconds);
            _screenshotMan.Capture();
            yield return new WaitForEndOfFrame();
            RefreshScreenResolution();
            var path = _screenshotMan.GetExportPath();
            Canvases.MainCanvas.PopupNotification.SetMessage($"Saved screenshot:\n{path}",MainCanvasUtility.ActionType.OpenFolder, () => Application.OpenURL(path));
        }

        #region Layout

        /// <summary>
        /// Saves the live layout into user preferences on quit. Init later passes it back to
        /// BuildLayout.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationQuit() => 
            ApplicationSettings.UserPreferences.UiLayoutSettings = UiLayoutSettings.Current;

        /// <summary>
        /// Same as ResetDockedLayout(false): every panel is force-closed, info panels included, and
        /// all docked groups are destroyed.
        /// </summary>
        public void CloseAllPanels()
        {
            ResetDockedLayout();
        }

        public void CloseAllInfoPanels()
        {
            InfoPanel.CloseAllInfoPanels(true);
        }

        /// <summary>
        /// True from the start of BuildLayout until either the fast path returns or the Build
        /// coroutine reaches its end.
        /// </summary>
        public static bool LayoutBuildingInProgress { get; private set; }
        /// <summary>
        /// Info panels set aside during a rebuild. GetUiBlock can claim a panel whose reference and
        /// parameters match, and ClearPooledInfoPanels closes any left unclaimed.
        /// </summary>
        private readonly List<UiPanel> _pooledFreeMovingPanels = new List<UiPanel>();
        private readonly List<UiPanel> _pooledDockedMovingPanels = new List<UiPanel>();
        /// <summary>
        /// The latest full-build coroutine. A new full build stops it before starting its own.
        /// </summary>
        private Coroutine _buildCoroutine;

        /// <summary>
        /// Docked info panels are moved under ClosedPanelsRoot so that they are no longer under
        /// DockedPanelsRoot, whose children ResetDockedLayout destroys. Free-moving info panels
        /// stay where they are.
        /// </summary>
        private void TryPoolInfoPanels()
        {
            foreach (var infoPanel in InfoPanel.InfoPanelInstances)
            {
                if (infoPanel.IsDocked)
                {
                    _pooledDockedMovingPanels.Add(infoPanel);
                    infoPanel.SetParent(Canvases.MainCanvas.ClosedPanelsRoot);
                }
                else
                {
                    _pooledFreeMovingPanels.Add(infoPanel);
                }
            }
        }

        /// <summary>
        /// Closes the pooled panels nobody reused: free-moving ones fade out, docked ones are
        /// force-closed. Both pools are then emptied so the next build starts from nothing.
        /// </summary>
        private void ClearPooledInfoPanels()
        {
            foreach (var uiPanel in _pooledFreeMovingPanels)
            {
                uiPanel.FadeClose();
            }
            
            foreach (var uiPanel in _pooledDockedMovingPanels)
            {
                uiPanel.SetForcedOpen(false);
            }

            _pooledFreeMovingPanels.Clear();
            _pooledDockedMovingPanels.Clear();
        }

        public void ResetDockedLayout() => ResetDockedLayout(false);
        
        /// <summary>
        /// The shared empty-space block is moved to the canvas root first, so the destroy loop
        /// leaves it alone; the child check is a second guard. Panels are force-closed, optionally
        /// sparing Info panels so they can be reused. The other docked children, such as
        /// DockGroups, are destroyed, and the empty space is put back and both are stretched to
        /// fill.
        /// </summary>
        public void ResetDockedLayout(bool skipInfoPanels)
        {
            var emptySpace = Canvases.MainCanvas.UiEmptySpace;
            emptySpace.SetParent(Canvases.MainCanvas.RectTr);
            foreach (var uiPanel in UiPanel.Instances)
            {
                if (skipInfoPanels && uiPanel.SectionRef == UiSectionRef.Info) continue;
                
                uiPanel.SetForcedOpen(false);
            }

            foreach (RectTransform child in Canvases.MainCanvas.DockedPanelsRoot.RectTr)
            {
                if (child == emptySpace.transform) continue;
                Destroy(child.gameObject);
            }
            
            emptySpace.SetParent(Canvases.MainCanvas.DockedPanelsRoot);

            Canvases.MainCanvas.DockedPanelsRoot.RectTr.Stretch();
            emptySpace.RectTr.Stretch();
        }

        /// <summary>
        /// Throws on null. When the new docked tree matches the current one by hierarchy, only the
        /// free-moving panels are placed, synchronously, and a WaitForEndOfFrame is returned.
        /// Otherwise the returned Coroutine, which is also a YieldInstruction, lets callers wait
        /// for the full rebuild.
        /// </summary>
        public YieldInstruction BuildLayout(UiLayoutSettings newLayout)
        {
            if (newLayout == null) throw new NoNullAllowedException("Cannot build ui layout: UiLayoutSettings is null");

            LayoutBuildingInProgress = true;

            var currentLayout = UiLayoutSettings.Current;

            if (currentLayout.RootGroup.EqualByHierarchy(newLayout.RootGroup))
            {
                TryPoolInfoPanels();

                if (newLayout.FreeMovingPanels != null)
                {
                    foreach (var freeMovingRef in newLayout.FreeMovingPanels)
                    {
                        // fromPool means an existing info panel was reused and keeps its current
                        // free-moving setting. Only new panels take the saved LayoutSettings.
                        // Results that are not a UiPanel, including null, are skipped.
                        var (section, fromPool) = GetUiBlock(freeMovingRef.SectionRef, freeMovingRef.Params);
                        if (!(section is UiPanel uiPanel)) continue;

                        if (!fromPool) uiPanel.SetFreeMovingSetting(freeMovingRef.LayoutSettings);

                        uiPanel.RefreshFreeMovingVisuals();
                        uiPanel.KeepPanelInsideWindow();
                        uiPanel.SetOpenProperties(true);
                    }
                }

                ClearPooledInfoPanels();
                LayoutBuildingInProgress = false;

                return new WaitForEndOfFrame();
            }

            // Only one full build runs at a time. A stopped build never reaches its own cleanup,
            // so the new build repeats the pooling and the flag handling.
            if (_buildCoroutine != null) StopCoroutine(_buildCoroutine);

            return _buildCoroutine = StartCoroutine(Build());
            
            IEnumerator Build()
            {
                // Pooling and the reset each happen one frame later. ResetDockedLayout(true)
                // spares Info panels so the pooled ones can still be claimed below.
                yield return new WaitForEndOfFrame();
                TryPoolInfoPanels();
                yield return new WaitForEndOfFrame();
                ResetDockedLayout(true);

                if (newLayout.FreeMovingPanels != null)
                {
                    foreach (var freeMovingRef in newLayout.FreeMovingPanels)
                    {
                        var (section, fromPool) = GetUiBlock(freeMovingRef.SectionRef, freeMovingRef.Params);
                        if (!(section is UiPanel uiPanel)) continue;

                        if (!fromPool) uiPanel.SetFreeMovingSetting(freeMovingRef.LayoutSettings);

                        uiPanel.RefreshFreeMovingVisuals();
                        uiPanel.KeepPanelInsideWindow();
                        uiPanel.SetOpenProperties(true);
                    }
                }

                // Filled by BuildSubsections with sections whose anchor span has collapsed. They
                // are repaired only after two more frames, once the layout has settled.
                _brokenSectionsFixCache.Clear();
                yield return StartCoroutine(BuildSubsections(Canvases.MainCanvas.DockedPanelsRoot,
                    newLayout.RootGroup.Children));

                Canvases.MainCanvas.DockedPanelsRoot.Refresh(true);

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                foreach (var brokenSection in _brokenSectionsFixCache)
                {
                    // Each collapsed section gets SetMinSize with Alignment.Left, and only after
                    // that are the unclaimed pooled panels closed.
                    brokenSection.SetMinSize(Alignment.Left);
                }
                ClearPooledInfoPanels();
                LayoutBuildingInProgress = false;

                DockHighlight.SetHighlightActive(false);
            }
        }

        /// <summary>
        /// Places the children along the group's axis as anchor ranges. A Size of at most 1 is a
        /// fraction of the axis, and a larger Size is pixels. An Empty child with a pixel size
        /// takes whatever the other pixel-sized children leave. Example: width 1000 with Layers
        /// 300, Empty 5 and Inspector 200 gives emptySizePixels 500 and anchors x 0–0.3, 0.3–0.8
        /// and 0.8–1.0.
        /// </summary>
        IEnumerator BuildSubsections(DockGroup group, Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiSectionRef[] children)
        {
            var alignmentSize = group.ContentAlignment == AlignmentAxis.Horizontal ? group.Width : group.Height;
            // Horizontal placement runs left to right from 0. Vertical placement runs from the
            // top, at anchor y 1, downward, so height 800 with a 0.25 child gives y 0.75–1.
            var emptyCounter = group.ContentAlignment == AlignmentAxis.Horizontal ? 0f : 1f;

            var hasEmpty = false;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].SectionRef == UiSectionRef.Empty)
                {
                    hasEmpty = true;
                    break; 
                }
            }

            var pixelSizes = new float[children.Length];
            var emptySizePixels = alignmentSize;
            for (var i = 0; i < children.Length; i++)
            {
                var setting = children[i];
                var isPercent = setting.Size <= 1;
                var size = isPercent ? alignmentSize * setting.Size : setting.Size;
                pixelSizes[i] = size;
                // Only pixel-sized non-Empty children are subtracted. Fractional siblings do not
                // reduce the space left for Empty.
                if (hasEmpty && !isPercent && setting.SectionRef != UiSectionRef.Empty)
                    emptySizePixels -= size;
            }


            for (int i = 0; i < children.Length; i++)
            {
                var subSection = children[i];
                var (section, _) = GetUiBlock(subSection.SectionRef, subSection.Params);

                // Null blocks from Ignore, Presentation, Search or a failed Table are skipped
                // without advancing emptyCounter, so the next child takes their place.
                if (!section) continue;

                section.SetParent(group.RectTr);
                section.RectTr.SetAsLastSibling();

                var sizeAsPercentage = subSection.Size <= 1;

                float GetSize()
                {
                    return (!sizeAsPercentage && subSection.SectionRef == UiSectionRef.Empty) 
                        ? emptySizePixels 
                        : pixelSizes[i];
                }

                switch (group.ContentAlignment)
                {
                    case AlignmentAxis.Horizontal:
                        section.RectTr.anchorMin = new Vector2(emptyCounter, 0);
                        emptyCounter += GetSize() / alignmentSize;
                        section.RectTr.anchorMax = new Vector2(emptyCounter, 1);
                        break;
                    case AlignmentAxis.Vertical:
                        section.RectTr.anchorMax = new Vector2(1, emptyCounter);
                        emptyCounter -= GetSize() / alignmentSize;
                        section.RectTr.anchorMin = new Vector2(0, emptyCounter);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                section.RectTr.ResetOffset();

                // A span under 0.001 on either axis marks the section as collapsed, for the
                // SetMinSize pass in Build.
                if (Math.Abs(section.RectTr.anchorMax.x - section.RectTr.anchorMin.x) < 0.001f ||
                    Math.Abs(section.RectTr.anchorMax.y - section.RectTr.anchorMin.y) < 0.001f)
                {
                    _brokenSectionsFixCache.Add(section);
                }

                // Nested groups use the opposite axis, so the direction alternates horizontal and
                // vertical with depth. The parent waits for the child's recursive build before
                // refreshing it and calling FixHoles.
                if (section is DockGroup subGroup)
                {
                    subGroup.Init(group.ContentAlignment.Opposite(), false);
                    yield return StartCoroutine(BuildSubsections(subGroup, subSection.Children));
                    subGroup.Refresh(false);
                    subGroup.FixHoles();
                }
                else if(section is UiPanel uiPanel)
                {
                    uiPanel.RefreshFreeMovingVisuals();
                    uiPanel.SetOpenProperties(true);
                }

                // The section is activated only after its parent, anchors and contents are set.
                section.gameObject.SetActive(true);
            }
        }

        private readonly List<UiBlock> _brokenSectionsFixCache = new List<UiBlock>();


        /// <summary>
        /// First looks for a pooled panel with the same SectionRef and equal parameters, checking
        /// the free-moving pool before the docked one. A match is removed from its pool, so each
        /// pooled panel is used at most once, and it returns with true. Otherwise a block is
        /// created and returned with false.
        /// </summary>
        public (UiBlock, bool) GetUiBlock(UiSectionRef reference, string[] referenceParams)
        {
            var uiPanel = FindFreePanel(_pooledFreeMovingPanels);
            if (!uiPanel) uiPanel = FindFreePanel(_pooledDockedMovingPanels);

            UiPanel FindFreePanel(List<UiPanel> pool)
            {
                var pooledPanel = pool
                    .Where(p => p.SectionRef == reference)
                    .FirstOrDefault(p => p.SectionRefParams.EqualsCollection(referenceParams));

                if (pooledPanel) pool.Remove(pooledPanel);
                return pooledPanel;
            }

            if (uiPanel) return (uiPanel, true);

            return (CreateUiBlock(), false);

            UiBlock CreateUiBlock()
            {
                switch (reference)
                {
                    // None throws. Ignore, Presentation and Search return null so that callers
                    // skip them.
                    case UiSectionRef.None: throw new MissingReferenceException("Broken ui layout");
                    case UiSectionRef.Ignore: return null;
                    // Every Empty reference gets the single shared UiEmptySpace.
                    case UiSectionRef.Empty: return Canvases.MainCanvas.UiEmptySpace;
                    case UiSectionRef.Group:
                        // A fresh DockGroup object is created under DockedPanelsRoot.
                        // BuildSubsections then reparents it into its group.
                        return UiSetupProvider.NewRectTransformObject("DockGroup", Canvases.MainCanvas.DockedPanelsRoot, null)
                            .gameObject.AddComponent<DockGroup>();
                    case UiSectionRef.User: return MainPanels.GetPanel<UserPanel>();
                    case UiSectionRef.Layers: return MainPanels.GetPanel<LayersPanel>();
                    case UiSectionRef.Inspector: return MainPanels.GetPanel<InspectorPanel>();
                    case UiSectionRef.Filters: return MainPanels.GetPanel<FilterPanel>();
                    case UiSectionRef.CustomFilter: return MainPanels.GetPanel<CustomFilterPanel>();
                    case UiSectionRef.Tags: return MainPanels.GetPanel<TagsPanel>();
                    case UiSectionRef.Presentation: return null;
                    case UiSectionRef.Search: return null;
                    case UiSectionRef.BELNEZA: return MainPanels.GetPanel<BelnezaPanel>();
                    case UiSectionRef.NewsFeed: return MainPanels.GetPanel<NewsFeedPanel>();
                    case UiSectionRef.Graph: return MainPanels.GetPanel<GraphPanel>();
                    case UiSectionRef.ProspectPlot: return MainPanels.GetPanel<ProspectPlotPanel>();
                    case UiSectionRef.Info:
                    {
                        // The whole parameter array goes to MapObjectIdentifier.
                        return InfoPanel.GetInfoPanel(new MapObjectIdentifier(referenceParams));
                    }
                    case UiSectionRef.Compare:
                    {
                        // Each parameter is four comma-separated fields: data type, primary key as
                        // a GUID, source type and layer data type. Fewer than four fields throws
                        // IndexOutOfRangeException, and a malformed GUID makes Guid.Parse throw.
                        var idents = new MapObjectIdentifier[referenceParams.Length];

                        for (int i = 0; i < referenceParams.Length; i++)
                        {
                            var split = referenceParams[i].Split(',');
                            var dataType = split[0];
                            var pkString = split[1];
                            var sourceType = split[2];
                            var layerDataType = split[3];
                            idents[i] = new MapObjectIdentifier(dataType, Guid.Parse(pkString), sourceType, layerDataType.GetDataType());
                        }

                        return ComparePanel.Create(idents);
                    }
                    case UiSectionRef.Table:
                    {
                        // The first parameter configures the shared table panel. If SetSettings
                        // returns null the table is closed and null is returned, so
                        // BuildSubsections skips the slot.
                        var panel = MainPanels.GetPanel<DataTablePanel>().SetSettings(referenceParams[0]);

                        if (panel == null)
                        {
                            MainPanels.TryClosePanel<DataTablePanel>();
                            return null;
                        }

                        return panel;
                    }
                    case UiSectionRef.ColorLegend:
                        // The first parameter must parse as the layer GUID. Each legend is a newly
                        // created object under DockedPanelsRoot.
                        var layerId = Guid.Parse(referenceParams[0]);

                        return UiSetupProvider.NewRectTransformObject("DockGroup", Canvases.MainCanvas.DockedPanelsRoot, null).gameObject.AddComponent<ColorLegendPanel>().Init(layerId);
                }

                // Any reference value the switch does not handle ends up here.
                throw new ArgumentOutOfRangeException(nameof(reference), reference, "Invalid ui reference");
            }
        }

        #endregion

        #region classes

        /// <summary>
        /// The kinds of content a layout slot can name. GetUiBlock turns each one into a main
        /// panel, a new group or legend, the shared empty space, an info or compare panel, null, or
        /// an exception.
        /// </summary>
        public enum UiSectionRef
        {
            None,
            Ignore,
            Empty,
            Group,
            User,
            Layers,
            Inspector,
            Filters,
            CustomFilter,
            Tags,
            Presentation,
            Search,
            BELNEZA,
            NewsFeed,
            Graph,
            ProspectPlot,
            ColorLegend,
            Info,
            Compare,
            Table,
        }

        #endregion
    }
}
