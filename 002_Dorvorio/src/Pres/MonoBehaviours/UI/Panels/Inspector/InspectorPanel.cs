/*
 * Dockable panel that lists every loaded map object, with a search box and a dropdown that shows
 * all, only visible or only hidden objects. It also shows a counter of active objects against the
 * total, and a button that replaces the selection with every object that passes the current
 * dropdown filter. InitPanel instantiates the content prefab and wires the dropdown, button and
 * list. It also subscribes the counter to list refreshes and the theme to OnSetTheme. OnEnable
 * refreshes the counter again, but only once the panel is initialized. InspectorFilter is used by
 * both the list and SelectAll, so both follow the dropdown value.
 */
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector
{
    #region Main Init

    public class InspectorPanel : UiPanel
    {
        #region Main Init

        private InspectorPanelContent _content;
        
        internal SelectionManager _selectionMan => SelectionManager.Instance;
        internal TagsManager TagsManager => TagsManager.Instance;
        
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Inspector;
        protected override string InitialPanelName => "Inspector";
        public override bool DestroyOnClose => false;
        protected override RectTransform ClosingTarget =>
            UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");
        
        public override IndividualLayoutSetting SavedIndividualOpenSetting =>
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Inspector;
        
        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Inspector = GetIndividualLayoutSetting();
        }

        public override Vector2 MinimumSize => new Vector2(200f, 290f);
        
        public override UiPanel InitPanel()
        {
            _content = Instantiate(UiManager.Instance.UiContainer.Panels.InspectorPanelContentPrefab);
            InitUiPanel(_content.RectTr());

            // The dropdown index is cast straight to ListVisibility, so the option order must
            // match the enum values. The panel starts on index 1 ("Show only visible"), and
            // setting it without notifying avoids a refresh before the list is initialized.
            _content.InspectorVisibility.SetOptions(InspectorVisibilityOptions);
            _content.InspectorVisibility.SetValueWithoutNotify((int)ListVisibility.OnlyActive);
            
            // Any dropdown change re-filters the list, because InspectorFilter reads the dropdown
            // value on every call.
            _content.InspectorVisibility.onValueChanged.AddListener((i) =>
            {
                _content.MapObjectList.TryRefresh();
            });
            _content.SelectAllButton.onClick.AddListener(SelectAll);

            var objState = new MapObjectList.Settings(MapObjectList.Type.Standard);
            // The list is given the full loaded collection, and it narrows that collection with
            // InspectorFilter and the search field; the clear button belongs to the search field.
            _content.MapObjectList.Init(ContentManager.Instance.AllLoadedMapObjects, objState, InspectorFilter,
                _content.SearchInputField, _content.ClearSearchButton);
            
            // The counter is recomputed after every list refresh; the direct call sets the text
            // once before any refresh happens.
            _content.MapObjectList.OnRefreshed += RefreshCounter;
            RefreshCounter();
            
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        #endregion

        #region Data

        /// <summary>
        /// Index order must match ListVisibility: 0 shows all, 1 shows visible objects and 2 shows
        /// hidden objects.
        /// </summary>
        private string[] InspectorVisibilityOptions = new string[]
        {
            "Show all",
            "Show only visible",
            "Show only hidden"
        };
        private enum ListVisibility
        {
            All = 0,
            OnlyActive = 1,
            OnlyInactive = 2
        }

        /// <summary>
        /// Reads the dropdown value at call time and casts the reference's IsActive to bool; an
        /// index outside 0–2 throws ArgumentOutOfRangeException.
        /// </summary>
        private bool InspectorFilter(IMapObjectIdentifier mapObject)
        {
            return (ListVisibility) _content.InspectorVisibility.value switch
            {
                ListVisibility.All => true,
                ListVisibility.OnlyActive => (bool) mapObject.Reference.IsActive,
                ListVisibility.OnlyInactive => !(bool) mapObject.Reference.IsActive,
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }

        #endregion

        #region Theme

        protected override bool AllShaderChannels => true;

        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);
        }

        #endregion

        #region Inner Workings

        [UsedImplicitly]
        private void OnEnable()
        {
            TryRefresh();
        }

        private void TryRefresh()
        {
            // OnEnable can fire before InitPanel has created _content, so the counter is only
            // updated once the panel is both initialized and active.
            if (!isActiveAndEnabled || !IsInitialized) return;
            RefreshCounter();
        }

        private void RefreshCounter()
        {
            int total = ContentManager.Instance.TotalMapObjectCount;
            int visible = ContentManager.Instance.ActiveMapObjectCount;
            // The counts come from ContentManager, not from the filtered list, so the dropdown and
            // the search text do not change them. For example, 12 active out of 12 shows "12", and
            // 8 active out of 12 shows "8/12".
            _content.CounterText.text = visible == total
                ? $"{visible}"
                : $"{visible}/{total}";
            // The button is enabled only when at least one object is active, whatever the dropdown
            // currently shows.
            _content.SelectAllButton.interactable = visible > 0;
        }

        private void SelectAll()
        {
            // Replaces the existing selection rather than adding to it, using every loaded object
            // that passes the dropdown filter.
            _selectionMan.ReplaceSelection(ContentManager.Instance.AllLoadedMapObjects.Where(InspectorFilter));
        }

        #endregion
    }
    #endregion
}
