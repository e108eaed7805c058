/*
 * Collects inspector-assigned UI prefabs and nested containers in one component, so code can
 * instantiate input fields, labeled elements, lists, table views, graphs, labels and other widgets
 * from a single reference. The fields are only references, with no logic. The Header attributes
 * only group the fields in the inspector and do not change behaviour. Several fields share one
 * type and differ only in which prefab is assigned, so the field chosen decides which variant is
 * created.
 */
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class UiContainer : MonoBehaviour
    {
        /// <summary>
        /// Nested containers for panels, widgets and canvases, so that callers reach those prefabs
        /// through one more reference.
        /// </summary>
        public UiPanelsContainer Panels;
        public WidgetsContainer Widgets;
        public CanvasContainer Canvases;

        [Header("Input element:")] 
        public Button StandardButton;
        public TMP_InputField InputFieldTmp;
        public InputField InputField;
        public TMP_Dropdown DropdownTmp;
        public Dropdown Dropdown;

        [Header("Labeled Input Elements")] 
        public LabeledElement LabeledInputField;
        public LabeledElement LabeledInputFieldTmp;
        public LabeledElement LabeledDropdown;
        public LabeledElement LabeledDropdownTmp;
        public LabeledElement LabeledSearchDropdown;
        /// <summary>
        /// Unlike the other labeled entries, this field is a plain Toggle and not a LabeledElement,
        /// so callers get the toggle component directly.
        /// </summary>
        public Toggle LabeledToggleTmp;
        
        [Header("Standard Components:")] 
        public ScrollRect StandardScrollView;

        public LoadingElement LoadingElementPrefab;

        public SearchableDropdownItem SearchableDropdownItemPrefab;
        public ColorPicker ColorPickerPrefab;
        public OptionItem OptionItemPrefab;

        public LabeledSymbol LabeledSymbolPrefab;

        public PlainDrawerRect PlainDrawerRect;


        [Header("TableView:")] 
        public RectTransform TableViewPrefab;

        /// <summary>
        /// FormerlySerializedAs makes Unity load a value stored under the name mapObjectTableVIew
        /// into this field, so the prefab reference in scenes and prefabs is kept.
        /// </summary>
        [FormerlySerializedAs("mapObjectTableVIew")]
        [Header("Attribute TableView")]
        public MapObjectTableView MapObjectTableVIew;

        [Header("MapObject List:")]
        public MapObjectList MapObjectListAdvancedPrefab;
        public MapObjectList MapObjectListSimplePrefab;
        public ListHeaderRow ListHeaderRowPrefab;
        /// <summary>
        /// The standard and selection rows share the ListRow type and differ only in the assigned
        /// prefab.
        /// </summary>
        public ListRow ListRowStandardPrefab;
        public ListRow ListRowSelectionPrefab;
        public ListAttributeCell ListAttributeCellPrefab;

        public MultiSelectionHierarchyItemUi MapObjectListSettingsTogglePrefab;

        [Header("Headers:")]
        public UiPanelHeader UiPanelHeader;
        public UiWidgetController UiWidgetController;
        public DrawerRectHeader DrawerRectHeader;

        [Header("Graphs:")]
        public WMG_Axis_Graph AxisGraphPrefab;
        public WMG_Ring_Graph PieGraphPrefab;
        public AxisPlotRenderer AxisRendererPrefab;

        [Header("Periodic Table")]
        public PeriodicTableSelectionInput PeriodicTableSelectionPrefab;

        [Header("Other:")]
        public ObjectLabel ObjectLabelPrefab;
        /// <summary>
        /// The regular and light labels share the MapObjectLabel type. Callers choose the variant
        /// by picking a field.
        /// </summary>
        public MapObjectLabel MapObjectLabelPrefab;
        
        
        public MapObjectLabel MapObjectLabelLightPrefab;
        public WellboreHeatmapVisualizer WellboreHeatmapVisualizerPrefab;

        public GeoPositionInput GeoPositionInputPrefab;

        public ColorLegendPalette ColorLegendPalettePrefab;
        public ContoursLabelsController ContoursLabelsControllerPrefab;

        [Header("Unused stuff")] 
        public TMP_InputField UnderlinedInputFieldPrefab;

        public GeoPointsLayout GeoPointsLayoutPrefab;

        /// <summary>
        /// Typed as GameObject, so callers receive the whole object and no particular component.
        /// </summary>
        public GameObject ToolsWorldspaceButtonsPrefab;

        public RectTransform PopupPanelCloseButtonPrefab;

        public DeleteElement DeleteInputField;
    }
}
