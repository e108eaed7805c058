/*
 * Creates UI widgets on demand from a serialized prefab list and keeps each created one, at most
 * one per exact type. The typed properties and SetOpen go through GetWidget, which instantiates a
 * widget under the main canvas's widget container the first time it is requested. IsOpen and
 * GetCurrentWidgetLayout use GetWidgetNullable, so they never create widgets. SetWidgetLayout
 * replays a saved layout in a coroutine that opens the listed widgets a few per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.HoverInfoWidget;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.PresentationController;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class WidgetsContainer : MonoBehaviour
    {
        /// <summary>
        /// Prefabs are matched by exact runtime type, so a prefab whose component is a subclass of
        /// the requested type is not found for that type.
        /// </summary>
        [SerializeField]
        private UiWidget[] _prefabs;

        /// <summary>
        /// Entries are only ever added here, never removed.
        /// </summary>
        private readonly List<UiWidget> _widgets = new List<UiWidget>();

        /// <summary>
        /// Kept so that a new SetWidgetLayout call can stop a build that is still running before it
        /// starts another.
        /// </summary>
        private Coroutine _buildCoroutine;


        /// <summary>
        /// Each of these properties creates its widget the first time it is read, so reading one
        /// has the side effect of instantiating it; call IsOpen to test a widget without creating
        /// it.
        /// </summary>
        public ToolsWidget Tools => GetWidget<ToolsWidget>();
        public PresentationPlayerWidget PresentationPlayer => GetWidget<PresentationPlayerWidget>();
        public HoverInfoWidget HoverInfo => GetWidget<HoverInfoWidget>();
        public FilterInfoWidget FilterInfo => GetWidget<FilterInfoWidget>();
        public MinimapWidget Minimap => GetWidget<MinimapWidget>();
        public NorthArrowWidget NorthArrow => GetWidget<NorthArrowWidget>();
        public MapRulerWidget MapRuler => GetWidget<MapRulerWidget>();
        public ColorLegendWidget ColorLegend => GetWidget<ColorLegendWidget>();
        public SurfaceLegendWidget SurfaceLegend => GetWidget<SurfaceLegendWidget>();
        public MapboxAttributionsWidget Mapbox => GetWidget<MapboxAttributionsWidget>();
        public LogoWidget Logo => GetWidget<LogoWidget>();
        public DebugWidget Debug => GetWidget<DebugWidget>();
        public PeriodicTableWidget PeriodicTable => GetWidget<PeriodicTableWidget>();
        public MoleculesWidget Molecules => GetWidget<MoleculesWidget>();
        public UpdaterWidget Updater => GetWidget<UpdaterWidget>();

        /// <summary>
        /// Returns false when no widget of this type exists yet, and does not create one.
        /// </summary>
        public bool IsOpen<TUiWidget>() where TUiWidget : UiWidget
        {
            if (GetWidgetNullable<TUiWidget>() is not UiWidget widget)
                return false;
            return widget.IsOpen;
        }

        /// <summary>
        /// Because the current state is checked first, closing a widget that was never created
        /// returns early and creates nothing; only opening can instantiate a widget.
        /// </summary>
        public void SetOpen<TUiWidget>(bool open) where TUiWidget : UiWidget
        {
            if (IsOpen<TUiWidget>() == open)
                return;

            if (open)
                GetWidget<TUiWidget>().Open();
            else
                GetWidget<TUiWidget>().Close();
        }

        private TUiWidget GetWidgetNullable<TUiWidget>() where TUiWidget : UiWidget
        {
            // The null-conditional skips null entries, and the exact-type comparison returns the
            // first entry whose runtime type equals TUiWidget.
            return _widgets.FirstOrDefault(p => typeof(TUiWidget) == p?.GetType()) as TUiWidget;
        }

        private TUiWidget GetWidget<TUiWidget>() where TUiWidget : UiWidget
        {
            var widget = GetWidgetNullable<TUiWidget>();
            if (widget == null)
            {
                // The prefab list is searched with the same exact-type match as the created list.
                var prefab = _prefabs?.FirstOrDefault(p => typeof(TUiWidget) == p.GetType()) as TUiWidget;
                if (prefab == null)
                {
                    UnityEngine.Debug.LogError($"Cannot find a prefab of type {typeof(TUiWidget)}");
                }
                
                widget = Instantiate(prefab, WidgetRoot);
                // The widget is added to the list before InitBase runs, so a GetWidgetNullable
                // call made during its initialisation would already find it.
                _widgets.Add(widget);
                _widgets.TrimExcess();
                // The as cast yields null if InitBase's result is not a TUiWidget, even though the
                // instantiated widget stays in the list.
                return widget.InitBase() as TUiWidget;
            }

            return widget;
        }

        /// <summary>
        /// Resolved through the UI manager on every use, so the main canvas must exist whenever a
        /// widget is created.
        /// </summary>
        private Transform WidgetRoot => AppManagers.UiManager.Instance.Canvases.MainCanvas.WidgetContainer.transform;

        public IEnumerable<UiWidget> GetAllOpenWidgets()
        {
            // The query runs lazily over existing widgets only, so it reflects the list at the
            // moment it is enumerated.
            return _widgets.Where(w => w.IsOpen);
        }

        public WidgetLayout GetCurrentWidgetLayout()
        {
            // A widget that was never created leaves a null in its slot, because GetWidgetNullable
            // does not create it; the periodic table, molecules and updater widgets are not
            // captured here.
            return new WidgetLayout(
                GetWidgetNullable<ToolsWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<PresentationPlayerWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<HoverInfoWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<FilterInfoWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<MinimapWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<NorthArrowWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<MapRulerWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<ColorLegendWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<SurfaceLegendWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<DebugWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<MapboxAttributionsWidget>()?.GetCurrentPrefs(),
                GetWidgetNullable<LogoWidget>()?.GetCurrentPrefs()
            );
        }

        public YieldInstruction SetWidgetLayout(WidgetLayout layout)
        {
            // Stopping the previous build means only the latest layout finishes, although widgets
            // that an earlier build already opened stay open.
            if (_buildCoroutine != null)
                StopCoroutine(_buildCoroutine);
            
            _buildCoroutine = StartCoroutine(BuildRoutine());
            // A caller can yield on the returned coroutine to wait until the whole layout has been
            // applied.
            return _buildCoroutine;

            // Work is split into five batches with a WaitForEndOfFrame between them, so widget
            // creation is spread over several frames instead of happening in one.
            IEnumerator BuildRoutine()
            {
                ProcessPrefs<ToolsWidget>(layout.Toolbar);
                ProcessPrefs<PresentationPlayerWidget>(layout.Presentation);
                yield return new WaitForEndOfFrame();
                ProcessPrefs<HoverInfoWidget>(layout.HoverInfo);
                ProcessPrefs<FilterInfoWidget>(layout.FilterInfo);
                ProcessPrefs<MinimapWidget>(layout.Minimap);
                yield return new WaitForEndOfFrame();
                ProcessPrefs<NorthArrowWidget>(layout.NorthArrow);
                ProcessPrefs<MapRulerWidget>(layout.MapRuler);
                yield return new WaitForEndOfFrame();
                ProcessPrefs<ColorLegendWidget>(layout.ColorLegend);
                ProcessPrefs<SurfaceLegendWidget>(layout.SurfaceLegend);
                yield return new WaitForEndOfFrame();
                ProcessPrefs<LogoWidget>(layout.Logo);                
                ProcessPrefs<MapboxAttributionsWidget>(layout.MapboxAttribution);
                ProcessPrefs<DebugWidget>(layout.Debug);
            }
            
            void ProcessPrefs<TUiWidget>(IWidgetPrefs prefs) where TUiWidget : UiWidget
            {
                // Prefs that are null or have Open false are skipped, so applying a layout never
                // closes a widget that is already open.
                if(prefs is null || prefs.Open == false)
                    return;
                
                // Reuses the existing widget of this type, or creates one if there is none.
                var widget = (UiWidget) (GetWidgetNullable<TUiWidget>() ?? GetWidget<TUiWidget>());
                widget.SetOpen(prefs.Open);

                if (prefs.Open == false)
                    return;

                // SetProperties receives the full prefs only after the widget has been opened.
                widget.SetProperties(prefs);
            }
        }
    }
}
