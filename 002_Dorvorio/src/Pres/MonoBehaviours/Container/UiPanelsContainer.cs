/*
 * Holds the prefab references that UI panels and their parts are built from, all gathered on one
 * component. Every field is public, so Unity serializes it and it must be assigned in the
 * Inspector; a field left empty stays null for any code that reads it. The Header attributes only
 * group the fields in the Inspector by the panel they belong to, such as layers, filters, info
 * panels and color legends, and have no effect at runtime.
 */
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.HeatmapPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel;
using UnityEngine;


namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class UiPanelsContainer : MonoBehaviour
    {
        /// <summary>
        /// Besides the panel content, this group holds the layer controller and attribute item
        /// prefabs.
        /// </summary>
        [Header("Layers Panel:")]
        public LayersPanelContent LayersPanelContentPrefab;
        public LayerController LayerControllerPrefab;
        public AttributeItem AttributeItemPrefab;
        
        [Header("Inspector Panel:")]
        public InspectorPanelContent InspectorPanelContentPrefab;
        
        [Header("BELNEZA Panel:")]
		public BelnezaPanelContent BelnezaPanelContentPrefab;

        [Header("Filter Panel:")]
        public FilterPanelContent FilterPanelContentPrefab;
        /// <summary>
        /// The boolean filter controller is the only filter controller prefab held on this
        /// component.
        /// </summary>
        public BooleanFilterController BooleanFilterControllerPrefab;
        
        [Header("Custom filter panel")]
        public CustomFilterPrefab CustomFilterPrefab;
		public CustomFilterPanelContent CustomFilterPanelContentPrefab;

		[Header("User Panel:")]
        public UserPanelPrefab UserPanelContentPrefab;
        
        [Header("Tags Panel:")]
        public TagsPanelContent TagsPanelContentPrefab;

        [Header("Datatable Panel:")]
        public DataTablePanelContent DataTablePanelContentPrefab;
        
        [Header("Heatmap Panel:")]
        public HeatmapPanelContent HeatmapPanelContentPrefab;
        
        [Header("NewsFeed Panel:")]
        public NewsFeedPanelContent NewsFeedPanelContentPrefab;
        
        [Header("Graph Panel:")]
        public UI.Panels.GraphPanel.GraphPanelContent GraphPanelContentPrefab;
        
        /// <summary>
        /// The color legend group holds a tint button and a legend item prefab, with no panel
        /// content prefab of its own.
        /// </summary>
        [Header("Color Legend:")]
        public LayerTintButton ColorLegendTintButtonPrefab;
        public ColorLegendItem ColorLegendItemPrefab;

        [Header("Info Panels:")]
        public InfoPanelContent InfoPanelContent;
        public InfoPanelList InfoPanelListPrefab;
        public InfoPanelSidebarUi InfoPanelSidebarUiPrefab;
        public PhotoList PhotoListPrefab;
        
        /// <summary>
        /// The licence tasks tab is the only prefab under this header.
        /// </summary>
        [Header("Info Panels, non-generic:")]
        public LicenseTasksTab LicenseInfoPanelTasksTabPrefab;
    }
}
