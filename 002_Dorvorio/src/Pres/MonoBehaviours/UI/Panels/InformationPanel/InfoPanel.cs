/*
 * Opens, builds and tears down floating information panels for map objects, and keeps a static
 * registry so callers can reuse an open panel or make a new one. A panel built for a map object
 * identifier first shows its bare shell, waits for the identifier's reference, then asks the map
 * object for a view whose tabs fill the panel; each data change of the object asks again. Once
 * tabs exist, the panel wires its trail, side menu, attachments and permission callbacks to the
 * map object, and subscribes its theme. Dropping one panel on another of the same data type
 * replaces both with a compare panel, where each runs in compare mode. Cleanup runs on both close
 * and destroy and undoes the subscriptions made during setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Startup;
using Dorvorio.Models.Permissions;
using System.Collections.Generic;
using Dorvorio.Models.Permissions;
using Dorvorio.Core.Managers;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    /// <summary>
    /// A dockable UI panel that shows the tabs of one map object's info view, or of a
    /// caller-supplied tab set when built with SimpleInit.
    /// </summary>
    public class InfoPanel : UiPanel
    {
        /// <summary>
        /// Read-only view of the registry that InfoPanelConstructor fills and each panel's
        /// OnDestroying handler prunes.
        /// </summary>
        public static IEnumerable<InfoPanel> InfoPanelInstances => _infopPanelInstances;

        public static float GraphsLeftPadding => 62;
        /// <summary>
        /// Serves as both MinimumSize and PreferredSize, so a new panel opens at its minimum of 300
        /// by 250.
        /// </summary>
        public static readonly Vector2 InfoPanelMinSize = new Vector2(300, 250);
        private static Vector2 MinTabSize => new Vector2(275, 148);
        private static Vector2 TabPadding => new Vector2(8, 8);
        private InfoPanelContent _content;
        private InfoPanelList _generalTab;
        private PanelTrail _trail;
        private readonly List<Image> _bordersDark = new();
        private readonly List<Image> _bordersLight = new();
        /// <summary>
        /// Tab views from the latest Init; OnCloseCleanup disposes each of them.
        /// </summary>
        private ITabView[] _tabs;
        private TabsSetupSettings _tabsSettings;
        /// <summary>
        /// True when the tabs came from SimpleInit, which switches InitTabs to the custom layout
        /// and hides the side menu.
        /// </summary>
        private bool _isCustom;
        /// <summary>
        /// Set on the first BaseInit so later Init calls keep the same content instance instead of
        /// creating another.
        /// </summary>
        private bool _baseInitialized;
        /// <summary>
        /// Set after the first full Init; until then SetCompared skips the tab settings because the
        /// tabs rect has no tabs yet.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// While true the panel cannot be grabbed or resized, shows docked visuals, hides its trail
        /// and is never returned for reuse by GetInfoPanel.
        /// </summary>
        public bool IsInCompare { get; private set; }
        /// <summary>
        /// Raised at the end of each full Init, which can run again each time the map object's data
        /// changes.
        /// </summary>
        public Action<InfoPanel> OnInitialized;

        /// <summary>
        /// Reads _content, so it is only usable after BaseInit has created the content.
        /// </summary>
        public UnityEngine.UI.ScrollRect.ScrollRectEvent OnScroll => _content.InfoPanelTabsRect.ScrollRect.onValueChanged;

        protected override string InitialPanelName => "Info";
        public override Vector2 MinimumSize => InfoPanelMinSize;
        protected override Vector2 PreferredSize => InfoPanelMinSize;
        public override bool DestroyOnClose => true;
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Info;
        /// <summary>
        /// Four parameters taken from the identifier, in the order name, content id, content type
        /// and data type name.
        /// </summary>
        public override string[] SectionRefParams => new[]
        {
            MapObjectIdentifier.NameRef,
            MapObjectIdentifier.ContentId.ToString(),
            MapObjectIdentifier.ContentType,
            MapObjectIdentifier.DataType.Name(),
        };

        /// <summary>
        /// Null until the identifier's reference is available; every branch that wires the trail,
        /// permissions and side menu checks this first.
        /// </summary>
        public MapObject MapObject => MapObjectIdentifier.Reference;
        public MapObjectIdentifier MapObjectIdentifier { get; private set; }
        public string MapObjectName => MapObjectIdentifier.NameRef;
        public DataType DataType { get; private set; }

        public InfoPanelTabsRect TabsRect => _content.InfoPanelTabsRect;
        /// <summary>
        /// One slot per tab content, holding the first graph renderer in that tab or null when the
        /// tab has none.
        /// </summary>
        public WMG_GraphRenderer[] Graphs { get; private set; } = new WMG_GraphRenderer[] { };

        /// <summary>
        /// Builds the shared panel shell once: content instance, hidden tabs rect, header icon and
        /// name, collapsed menu, closed attachments overlay and dark borders, then applies the
        /// current theme.
        /// </summary>
        private void BaseInit(DataType dataType, string panelName, bool showBaseContent)
        {
            // Both the identifier path and the view path call this, so the guard keeps a second
            // call from instantiating a second content object.
            if (_baseInitialized)
                return;
            _baseInitialized = true;

            // The content prefab is copied from the UI manager's container and becomes this
            // panel's body through InitUiPanel below.
            _content = Instantiate(Dorvorio.Core.Managers.AppManagers.UiManager.Instance.UiContainer.Panels.InfoPanelContent);
            _content.FadeClosePanel = FadeClose;

            // Kept hidden until InitTabs has built tabs and selected the first one on the next
            // frame.
            TabsRect.gameObject.SetActive(false);
            _content.SetStates(false, showBaseContent, false);
            InitUiPanel(_content.RectTr());
            DataType = dataType;
            Header.SetIcon(DataType.Sprite());
            PanelName.Value = panelName;
            _content.SetAttachmentsOverlayActive(false, false);
            _content.SetMenuExpanded(false, false);

            // These two borders take the dark theme color in SetTheme.
            _bordersDark.Add(_content.MenuOuter.AddBorder(Alignment.Right, 1f, true));
            _bordersDark.Add(TabsRect.RectTransform.AddBorder(Alignment.Top, 1f, true));
            
            _content.NpdButton.gameObject.SetActive(false);

            SetTheme(ApplicationSettings.Theme.UiStyle);

            DataManagerFactory.GetJallatorLicenceManager();
        }

        /// <summary>
        /// Builds a panel from ready-made tabs without a map object; Init runs with isCustom true,
        /// so no trail, side menu or permission wiring is set up there.
        /// </summary>
        public void SimpleInit(ITabView[] tabs, string panelName, DataType dataType)
        {
            DataType = dataType;
            Init(panelName, tabs, dataType, true);
        }

        /// <summary>
        /// First stage for a map object: shows the shell without base content, then defers
        /// everything else until the identifier has a reference.
        /// </summary>
        private void Init(MapObjectIdentifier identifier)
        {
            MapObjectIdentifier = identifier;
            BaseInit(identifier.DataType, identifier.NameRef, false);
            _content.SetContentType(false, false);

            // The callback receives the map object once it exists; from then on the panel fetches
            // its view and tracks the object's name and data changes.
            identifier.CallOnReferenceAdded(mapObject =>
            {
                _content.SetStates(true, true, false);
                void UpdateInfoPanel()
                {
                    // GetInfoPanelView reports back through Init(IInfoPanelView) on success or
                    // InitNonSuccess on failure.
                    mapObject.GetInfoPanelView(Init, InitNonSuccess);
                }
                void UpdateName(string newName)
                {
                    Header.HeaderText.text = newName;
                }
                UpdateInfoPanel();
                mapObject.Name.OnChanged += UpdateName;
                mapObject.Name.OnValueChanged += ApplicationSettings.UserPreferences.SetDirty;
                // Every data change requests a fresh view, which reruns the full Init and rebuilds
                // the tabs.
                mapObject.OnDataChange += UpdateInfoPanel;
                mapObject.TryLoadAllAttachments();
                // Local functions are captured here so the same delegates can be removed when the
                // panel is destroyed.
                OnDestroying += () =>
                {
                    mapObject.Name.OnChanged -= UpdateName;
                    mapObject.Name.OnValueChanged -= ApplicationSettings.UserPreferences.SetDirty;
                    mapObject.OnDataChange -= UpdateInfoPanel;
                };
                // Sets the header text now, since OnChanged only fires on later renames.
                UpdateName(mapObject.Name);
            });
        }

        /// <summary>
        /// Success callback of GetInfoPanelView; a view that arrives after the panel began
        /// destroying is dropped.
        /// </summary>
        private void Init(IInfoPanelView view)
        {
            if (IsDestroying)
                return;
            Init(view.Name, view.Tabs, view.DataType, false);
        }

        /// <summary>
        /// Failure callback of GetInfoPanelView; sets only the third content state.
        /// </summary>
        private void InitNonSuccess()
        {
            _content.SetStates(false, false, true);
        }

        /// <summary>
        /// Full setup shared by SimpleInit and the view callback: stores the tabs, builds them,
        /// wires map-object features when there is a map object, then registers cleanup and theme
        /// handling.
        /// </summary>
        private void Init(string panelName, ITabView[] tabs, DataType dataType, bool isCustom)
        {
            // No-op after the first call, so only the first caller's data type and name reach the
            // header here.
            BaseInit(dataType, panelName, true);

            _tabs = tabs;
            _isCustom = isCustom;

            // Trail, permission, side-menu, attachment and focus wiring all need a live map
            // object, so they share this flag.
            bool initTrail = MapObject != null;
            if (initTrail)
                InitTrail();
            _tabsSettings = new TabsSetupSettings(MinTabSize, TabPadding, TabsSetupSettings.TabNavigationDisplayOptions.Dynamic);
            _content.SetContentType(isCustom, initTrail);
            _content.SetSideMenuActive(!isCustom);

            // SetContent later removes these listeners and adds them again once permissions
            // arrive.
            _content.AttachmentsButton.onClick.AddListener(_content.ToggleAttachmentsOverlayActive);
            _content.AttachmentsExitButton.onClick.AddListener(() => { _content.SetAttachmentsOverlayActive(false); });

            // Tabs are built before the permission refresh so SetContent can act on a panel that
            // already has content.
            InitTabs(_tabs);
            if (initTrail)
            {
                MapObject.PermissionLoader.OnGotPermissions += SetContent;
                MapObject.PermissionLoader.OnPermissionLoadingFailed += _content.SetPermissionErrorActive;
                // Refresh leads to SetContent on success or the permission error display on
                // failure.
                MapObject.PermissionLoader.Refresh();
                DirtySideMenuOptions();
                MapObject.RefreshOptions();
                _content.AttachmentsUi.InitBase(DataType);
                _content.AttachmentsUi.InitMapObject(MapObject);
                // Images loaded by the attachments UI are forwarded to the first tab's list when
                // that tab has one.
                _content.AttachmentsUi.OnImagesLoaded += imagesLoader =>
                {
                    if (_generalTab != null)
                        _generalTab.SetImages(imagesLoader);
                };

                MapObject.OnOptionsRefreshed += DirtySideMenuOptions;
                MapObject.IsActiveOverrideState.OnValueChanged += RefreshOverrideState;
                // Listeners are cleared before adding, because this block runs again each time a
                // new view arrives.
                _content.PositionButton.onClick.RemoveAllListeners();
                _content.PositionButton.onClick.AddListener(() => CameraManager.Instance.FocusMapObject(MapObject));
                _content.PositionButton.interactable = MapObject.HasValidGeometry;
                _content.WellViewButton.gameObject.SetActive(MapObject.HasInspectView);
                _content.WellViewButton.onClick.RemoveAllListeners();
                if (MapObject.HasInspectView)
                    _content.WellViewButton.onClick.AddListener(() => MapObject.EnterInspectView.Invoke());
                // Undoes the map-object subscriptions made above when the panel is destroyed.
                OnDestroying += () =>
                {
                    _content.AttachmentsUi.Clear();
                    MapObject.PermissionLoader.OnGotPermissions -= SetContent;
                    MapObject.PermissionLoader.OnPermissionLoadingFailed -= _content.SetPermissionErrorActive;
                    MapObject.OnOptionsRefreshed -= DirtySideMenuOptions;
                    MapObject.IsActiveOverrideState.OnValueChanged -= RefreshOverrideState;
                };
            }

            // Attached to both events; RemoveTrail clears _trail, so a second run leaves the trail
            // alone.
            OnClose += OnCloseCleanup;
            OnDestroying += OnCloseCleanup;
            _isInitialized = true;
            // Listeners see a panel whose tabs exist and whose _isInitialized is already true.
            OnInitialized?.Invoke(this);
            // Reapplies the current compare mode, now that _isInitialized lets it update the tab
            // settings.
            SetCompared(IsInCompare);
            _content.SetStates(false, true, false);

            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void RefreshOverrideState()
        {
            _content.RefreshOverrideIndicator(MapObject.IsActive.Value, MapObjectName);
        }

        /// <summary>
        /// Rebuilds the tab strip from the given views, picks the first tab, finds the first tab's
        /// list and collects one graph slot per tab.
        /// </summary>
        private void InitTabs(ITabView[] tabs)
        {
            TabsRect.Clear();

            // Custom tabs let the tabs rect build its own headers under its parent; map-object
            // tabs get headers built in the content's header container, plus the side menu and the
            // NPD button.
            if (_isCustom)
            {
                TabsRect.Init(
                    TabsRect.transform.parent.RectTr(),
                    tabs.Select(t => t.Name).ToArray(),
                    tabs.Select(t => t.GetContent()).ToArray(),
                    _tabsSettings);
                TabsRect.RectTransform.localScale = Vector3.one;
            }
            else
            {
                // One header per tab, in tab order, so headers[i] belongs to content[i].
                var headers = tabs.Select(t =>
                    InfoPanelTabsRect.TabHeaderConstructor(t.Name, _content.CustomTabHeaderContainer)).ToArray();
                var content = tabs.Select(t => t.GetContent()).ToArray();
                TabsRect.Init(headers, content, _tabsSettings);
                // TakeLast with the tab count keeps every header here, since there are exactly as
                // many headers as tabs.
                UiSetupProvider.SetSimpleHorizontalLayout(headers.TakeLast(tabs.Length).ToArray());

                _content.MenuController.Init(() => _content?.SetMenuExpanded(true), () => _content?.SetMenuExpanded(false));

                // Starting at 1 puts a light border only between neighbours; with 3 tabs, headers
                // 1 and 2 get one and header 0 gets none.
                for (int i = 1; i < headers.Length; i++)
                    _bordersLight.Add(headers[i].AddBorder(Alignment.Left));

                // The NPD button is placed inside the first tab's content at a fixed offset of 180
                // by 10.
                var npdButton = _content.NpdButton.RectTr();
                npdButton.SetParent(content[0]);
                npdButton.anchoredPosition = new Vector2(180, 10);
                
                TabsRect.RectTransform.localScale = Vector3.one;
            }

            // The general tab is the list found under the first tab root child; it may be null,
            // which the image callback checks.
            _generalTab = _content.InfoPanelTabsRect.TabsRoot.transform.GetChild(0)?.GetComponentInChildren<InfoPanelList>();
            TabsRect.SetTab(0);
            // The tab is set again on the next frame before showing the rect, so the selection
            // applies after the newly built layout settles.
            InputHandler.Instance.CallNextFrame(() =>
            {
                TabsRect.SetTab(0);
                TabsRect.gameObject.SetActive(true);
            });

            //Set Graphs from all Infopanel-Tabs
            Graphs = TabsRect.TabContent
                .Select(t => t.GetComponentInChildren<WMG_GraphRenderer>())
                .ToArray();
        }

        /// <summary>
        /// Created lazily by SideMenuButtonPool, because the factory needs _content, which only
        /// exists after BaseInit.
        /// </summary>
        private Pool<InfoPanelSideMenuButton> _sideMenuButtonPool;

        /// <summary>
        /// New buttons are instantiated under the menu's inner container; returned buttons are
        /// cleared and deactivated for reuse.
        /// </summary>
        private Pool<InfoPanelSideMenuButton> SideMenuButtonPool => _sideMenuButtonPool ??= new Pool<InfoPanelSideMenuButton>(() => 
            Instantiate(_content.SidePanelButtonPrefab, _content.MenuInner).InitBase(),
            _ => { }, i =>
        {
            i.Clear();
            i.gameObject.SetActive(false);
        });

        private readonly List<InfoPanelSideMenuButton> _activeSideMenuButtons = new();
        /// <summary>
        /// Overload that fits the map object's OnOptionsRefreshed event; the passed options are
        /// ignored and fetched again later.
        /// </summary>
        private void DirtySideMenuOptions(IMenuRow[] options) => DirtySideMenuOptions();

        /// <summary>
        /// Defers the rebuild to the next frame under a key made from the method name and this
        /// panel's instance id, so requests from different panels use different keys.
        /// </summary>
        private void DirtySideMenuOptions()
        {
            InputHandler.Instance.CallNextFrameId(nameof(SetSideMenuOptions) + "_" + gameObject.GetInstanceID(), RefreshSideMenuOptions);
        }

        /// <summary>
        /// Fetches current options from the map object, or passes null when there is none, which
        /// SetSideMenuOptions treats as an empty menu.
        /// </summary>
        private void RefreshSideMenuOptions()
        {
            SetSideMenuOptions(MapObject?.GetOptions(false, _content.SetDeleteTimerActive));
        }

        /// <summary>
        /// Returns all current buttons to the pool, then creates one button per option in the given
        /// order.
        /// </summary>
        private void SetSideMenuOptions(IMenuRow[] options)
        {
            // Clearing happens before the null checks, so a missing map object or empty options
            // leave an empty menu.
            if (_activeSideMenuButtons.Count > 0)
                _activeSideMenuButtons.ReturnToPoolAndClear(SideMenuButtonPool);

            if (MapObject == null)
                return;
            if (options == null || options.Length == 0)
                return;
            // SetAsLastSibling on each button keeps the menu order equal to the options array
            // order.
            foreach (var option in options)
            {
                var go = SideMenuButtonPool.Get();
                go.Init(option);
                go.transform.SetAsLastSibling();
                go.gameObject.SetActive(true);
                _activeSideMenuButtons.Add(go);
            }
            
            // Moved after the option buttons so it stays at the bottom of the menu.
            _content.DeleteButton.transform.SetAsLastSibling();
        }
        
        /// <summary>
        /// Permission callback: shows or hides the permission error, requests a side menu rebuild,
        /// prepares the delete prompt for deleting users and resets the attachment buttons.
        /// </summary>
        private void SetContent(IContentPermissions permissions)
        {
            _content.SetHasPermissionError(permissions == null);
            DirtySideMenuOptions();
            
            // The cancel listener is cleared first because permissions can be delivered more than
            // once.
            if (CanDeleteData())
            {
                _content.CancelDeleteButton.onClick.RemoveAllListeners();
                _content.DeleteText.text = "Deleting\n" + MapObject.Name;
                
                _content.CancelDeleteButton.onClick.AddListener(_content.CancelDelete);
            }
            
            _content.MenuSeparator.gameObject.SetActive(MapObject.HasOptions);
            
            // Clearing before adding leaves each button with exactly one listener after this call.
            _content.AttachmentsButton.onClick.RemoveAllListeners();
            _content.AttachmentsExitButton.onClick.RemoveAllListeners();
            _content.AttachmentsButton.onClick.AddListener(_content.ToggleAttachmentsOverlayActive);
            _content.AttachmentsExitButton.onClick.AddListener(() => { _content.SetAttachmentsOverlayActive(false); });
        }

        /// <summary>
        /// True only when permissions are loaded, the user is an admin and the object is a wellbore
        /// or well pad.
        /// </summary>
        private bool CanDeleteData()
        {
            if (MapObject.PermissionLoader.Permissions == null || MapObject.PermissionLoader.Permissions.IsAdmin == false)
                return false;
            return MapObject.DataType == DataType.Wellbore ||
                   MapObject.DataType == DataType.WellPad ||
                   MapObject.DataType == DataType.Wellbore;
        }

        /// <summary>
        /// Applies a style to the content, active side buttons, both border lists, every child list
        /// and the trail when there is one.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);

            foreach (var button in _activeSideMenuButtons)
                button.SetTheme(style);
            foreach (var img in _bordersDark)
                img.color = style.UiDark;
            foreach (var img in _bordersLight)
                img.color = style.UiLight;
            
            foreach (var list in GetComponentsInChildren<InfoPanelList>())
                list.SetTheme(style);
            
            _trail?.SetTheme(style);
        }

        /// <summary>
        /// Creates the trail once per panel and binds it to dock, camera, resize and move events
        /// plus the view type.
        /// </summary>
        private void InitTrail()
        {
            // Init can run many times, so this guard keeps a single trail and a single set of
            // subscriptions.
            if (_trail != null)
                return;

            _trail = new PanelTrail($"InfoPanel_path_{MapObject.Name}", MapObject, this);

            OnDock += _trail.Deactivate;
            OnUndock += _trail.Activate;
            CameraManager.OnCameraChanged += _trail.Update;
            OnResized += _trail.Update;
            OnMoved += _trail.Update;

            // The indicator is set from the map object's current state and then follows the
            // toggle.
            _content.RefreshOverrideIndicator(MapObject.IsActive.Value, MapObjectName);
            _content.HideMapObjectToggle.onValueChanged.AddListener(active =>
            {
                _content.RefreshOverrideIndicator(active, MapObjectName);
                MapObject.ToggleOverrideState();
            });
            // The current view is applied right away, since the event only reports later changes.
            CameraManager.Instance.CurrentViewType.OnChanged += OnViewChanged;
            OnViewChanged(CameraManager.Instance.CurrentViewType);
        }

        /// <summary>
        /// Hides the trail while the camera is in the wellbore view and shows it in every other
        /// view.
        /// </summary>
        private void OnViewChanged(ViewType view)
        {
            _trail.SetActiveInView(view != ViewType.Wellbore);
        }

        /// <summary>
        /// A panel being dragged over this one is offered a compare drop when it hovers no edge and
        /// is an info panel; other drags use the base docking rules.
        /// </summary>
        public override DockValidation OnDragHover(UiBlock dragged)
        {
            // Panels in compare mode and the panel itself never accept drops.
            if (dragged == this || IsInCompare)
                return DockValidation.None;

            if (GetHoverArea() == Alignment.None)
            {
                if (dragged is InfoPanel info)
                {
                    // The drop is shown but marked invalid when the data types differ, so only
                    // matching types can be compared.
                    bool valid = info.DataType == DataType;
                    return new DockValidation
                    {
                        IsActive = true,
                        IsValid = valid,
                        Alignment = CornerAlignment.None,
                        Section = this,
                    };
                }
            }

            return GenericDockValidation(dragged);
        }

        /// <summary>
        /// Same data type opens a compare panel; any other info panel is ignored; non-info blocks
        /// use the generic drop.
        /// </summary>
        public override void OnPanelDropped(UiBlock dropped)
        {
            if (dropped == this)
                return;

            // An info panel of another data type reaches neither branch, so nothing happens.
            if (dropped is InfoPanel panel)
            {
                if (panel.DataType == DataType)
                {
                    ComparePanel.CreateAndReplace(this, panel);
                    return;
                }
            }
            else
                GenericPanelDrop(dropped);
        }

        /// <summary>
        /// Switches compare mode: disables moving and resizing, forces docked visuals and hides the
        /// trail, and once tabs exist it changes scrolling and navigation.
        /// </summary>
        public void SetCompared(bool isInCompare = true)
        {
            IsInCompare = isInCompare;
            GrabAllowed = !isInCompare;
            ResizeAllowed = !isInCompare;
            ForceDockedVisuals = isInCompare;
            RefreshFreeMovingVisuals();
            _trail?.SetActive(!isInCompare);
            Header.SetBorder(isInCompare);
            // In compare mode tabs scroll horizontally with header navigation; otherwise
            // vertically with buttons.
            if (_isInitialized)
            {
                TabsRect.Settings.ScrollDirection = isInCompare
                    ? TabsSetupSettings.ScrollDirectionOptions.Horizontal
                    : TabsSetupSettings.ScrollDirectionOptions.Vertical;
                TabsRect.Settings.TabNavigationDisplay = isInCompare
                    ? TabsSetupSettings.TabNavigationDisplayOptions.Headers
                    : TabsSetupSettings.TabNavigationDisplayOptions.Buttons;
                TabsRect.UpdateTabHeaders();
            }
            // Leaving compare mode resets every graph, and the null check skips tabs without one.
            if(!isInCompare)
                ResetGraphs();

        }

        /// <summary>
        /// Graphs holds null for tabs without a graph, hence the null-conditional call.
        /// </summary>
        public void ResetGraphs()
        {
            foreach (var graph in Graphs)
                graph?.ResetGraph();
        }

        /// <summary>
        /// Stops coroutines, disposes the tab views, cancels a pending view request on the map
        /// object and removes the trail.
        /// </summary>
        private void OnCloseCleanup()
        {
            StopAllCoroutines();
            foreach (var view in _tabs)
                view.Dispose();
            MapObject?.CancelInfoPanelView();
            RemoveTrail();
        }

        private void RemoveTrail()
        {
            // Returns early when there is no trail or the camera manager is gone, since
            // unsubscribing needs its instance.
            if (_trail == null || CameraManager.Instance == false)
                return;

            CameraManager.Instance.CurrentViewType.OnChanged -= OnViewChanged;
            CameraManager.OnCameraChanged -= _trail.Update;
            OnResized -= _trail.Update;
            OnMoved -= _trail.Update;
            OnDock -= _trail.Deactivate;
            OnUndock -= _trail.Activate;
            _trail.Destroy();
            _trail = null;
        }

        /// <summary>
        /// Creates a new game object named after the identifier, runs the identifier path of Init
        /// and registers the panel until it is destroyed.
        /// </summary>
        private static InfoPanel InfoPanelConstructor(MapObjectIdentifier mapObject)
        {
            var infoPanelObj = new GameObject(mapObject.NameRef);
            var infoPanel = infoPanelObj.AddComponent<InfoPanel>();
            infoPanel.Init(mapObject);
            _infopPanelInstances.Add(infoPanel);
            // Registered per panel so each instance removes itself from the static list.
            infoPanel.OnDestroying += () =>
            {
                // Also drops destroyed entries, which Unity compares equal to null.
                _infopPanelInstances.RemoveAll(i => i == null || i == infoPanel);
            };
            return infoPanel;
        }

        /// <summary>
        /// The one-argument overloads always build a new panel.
        /// </summary>
        public static InfoPanel GetInfoPanel(MapObject mapObject) => GetInfoPanel(mapObject, forceNew: true);
        public static InfoPanel GetInfoPanel(MapObjectIdentifier mapObject) => GetInfoPanel(mapObject, forceNew: true);

        /// <summary>
        /// Reuses an open panel by default, then focuses it.
        /// </summary>
        public static void OpenInfoPanel(MapObject mapObject, bool forceNew = false) => GetInfoPanel(mapObject, forceNew).SetFocused();

        public static InfoPanel GetInfoPanel(MapObject mapObject, bool forceNew)
        {
            return GetInfoPanel(new MapObjectIdentifier(mapObject), forceNew);
        }

        /// <summary>
        /// With forceNew false, the first registered panel with an equal identifier that is not in
        /// compare mode is returned; only when none exists is a new one built.
        /// </summary>
        public static InfoPanel GetInfoPanel(MapObjectIdentifier mapObject, bool forceNew)
        {
            if (forceNew)
                return InfoPanelConstructor(mapObject);
            var existing =
                _infopPanelInstances.FirstOrDefault(p => p.MapObjectIdentifier.Equals(mapObject) && p.IsInCompare == false);

            return existing ?? InfoPanelConstructor(mapObject);
        }

        /// <summary>
        /// Select binds to the one-argument GetInfoPanel(MapObject), so each object gets a newly
        /// built panel.
        /// </summary>
        private static InfoPanel[] MakeInfoPanels(MapObject[] mapObjects)
        {
            return mapObjects.Select(GetInfoPanel).ToArray();
        }

        /// <summary>
        /// Shared by all panels; entries are added in InfoPanelConstructor and removed when a panel
        /// is destroyed.
        /// </summary>
        private static readonly List<InfoPanel> _infopPanelInstances = new();

        /// <summary>
        /// Closes every registered panel at once.
        /// </summary>
        public static void CloseAllInfoPanels(bool animate = true)
        {
            // A copy is iterated because closing a panel can remove it from the live list.
            var panels = InfoPanelInstances.ToArray();
            foreach (var panel in panels)
            {
                panel.Close();
            }
        }

        /// <summary>
        /// Fades out each registered panel in turn, waiting the given delay in seconds after each
        /// one.
        /// </summary>
        private static IEnumerator CloseAllAnimated(float delay)
        {
            var panels = InfoPanelInstances.ToArray();
            foreach (var panel in panels)
            {
                panel.FadeClose();
                yield return new WaitForSeconds(delay);
            }
        }
    }
}
