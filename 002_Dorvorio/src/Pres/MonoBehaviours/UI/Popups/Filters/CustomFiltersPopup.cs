/*
 * Shows a table of custom filters where each row's add and remove buttons toggle whether that
 * filter is shown in the panel. Rows are faded and non-clickable while their data type has no
 * loaded data source. CustomFilterPopupItem.Init binds a FilterOverviewItemModel to a row: it sets
 * the icon, label and fade state, and routes button clicks to the model's SetFilterVisibleInPanel
 * through OnSetActive. It also listens to ContentManager so the loaded-source check runs again
 * whenever the sources change. CustomFiltersOverviewLayout feeds the model array into the table,
 * matches the search text against filter names and gives every row the same height.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
// ReSharper disable UseStringInterpolation
#pragma warning disable 618
namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Filters
{
    public class CustomFilterPopupItem : TableViewRow<FilterOverviewItemModel>
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _addButton;
        [SerializeField] private Button _removeButton;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Image _dataTypeIcon;
        [SerializeField] private FadeableElement _fader;

        /// <summary>
        /// Replaced on every Init with the bound model's callback, and invoked by SetVisible only
        /// for user clicks.
        /// </summary>
        public Action<bool> OnSetActive;
        public Action<bool> OnDataLoaded;

        /// <summary>
        /// Rows are reused, so Init runs many times; this guard adds the click listeners once,
        /// otherwise each Init would add another pair and one click would fire the callback
        /// repeatedly.
        /// </summary>
        private bool _baseInited;
        private DataType _dataType;

        public override void InitBase()
        {
            if (_baseInited)
                return;
            _baseInited = true;
            
            _addButton.onClick.AddListener(() =>
            {
                SetVisible(true);
            });
            
            _removeButton.onClick.AddListener(() =>
            {
                SetVisible(false);
            });
            
            // Faded rows stay at 0.6 alpha and keep receiving raycasts, so their buttons and
            // tooltip can still be reached.
            _fader.HiddenAlpha = 0.6f;
            _fader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
        }

        public override void Init(FilterOverviewItemModel data)
        {
            InitBase();
            
            _dataTypeIcon.sprite = data.Filter.DataType.ToString().TryGetSprite();
            _label.text = data.Filter.Name;
            // Immediate, so a reused row does not animate from the state of the filter it showed
            // before.
            _fader.SetActiveImmediate(data.IsVisibleInPanel);
            
            OnSetActive = data.SetFilterVisibleInPanel;
            
            // SetInteractable and SetVisible both set the fader, and SetVisible runs last, so the
            // visibility flag decides the fade; passing false keeps this programmatic update from
            // writing back to the model.
            SetInteractable(data.Filter.DataType);
            SetVisible(data.IsVisibleInPanel, false);
            SetTheme(ApplicationSettings.Theme.UiStyle);

            // One handler per row; it follows the data type of the latest Init.
            _dataType = data.Filter.DataType;
            // Removing before adding keeps exactly one subscription however often the row is
            // re-initialised.
            ContentManager.Instance.OnLoadedDataSourcesUpdated -= HandleLoadedDataSourcesUpdated;
            ContentManager.Instance.OnLoadedDataSourcesUpdated += HandleLoadedDataSourcesUpdated;
        }

        private void HandleLoadedDataSourcesUpdated()
        {
            SetInteractable(_dataType);
        }

        /// <summary>
        /// Detaches from the manager so a destroyed row is no longer called on source updates.
        /// </summary>
        private void OnDestroy()
        {
            ContentManager.Instance.OnLoadedDataSourcesUpdated -= HandleLoadedDataSourcesUpdated;
        }

        public override void SetTheme(IUiStyle style)
        {
            _addButton.SetSelectableColors(SelectableStyle.Icon);
            _removeButton.SetSelectableColors(SelectableStyle.Icon);
            
            _label.StyleText(TextType.Regular);
        }

        /// <summary>
        /// A data type counts as loaded when ContentManager returns content for it; without content
        /// the add button is disabled, the row fades and a left-aligned tooltip says none of that
        /// type are loaded.
        /// </summary>
        private void SetInteractable(DataType dataType)
        {
            bool hasLoadedSource = ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent _);
            _addButton.interactable = hasLoadedSource;
            _fader.SetVisible(hasLoadedSource);

            if (!hasLoadedSource)
            {
                RectTr.SetTooltip(TooltipState.PointToRectTransform(
                    "No " + Pres.MonoBehaviours.Map.MapLayers.DataTypeExtensions.Name(dataType, false, true) + " are loaded", RectTr,
                    Alignment.Left));
            }

            // The tooltip text is not cleared once a source loads; instead the hover element is
            // switched off, so the tooltip only appears on rows that are unavailable.
            TooltipHoverElement tooltipHoverElement = GetComponent<TooltipHoverElement>();
            if (tooltipHoverElement != null)
                tooltipHoverElement.enabled = !hasLoadedSource;
        }

        /// <summary>
        /// When isOn is true the remove button shows and the add button hides, and the opposite
        /// when false.
        /// </summary>
        private void SetVisible(bool isOn, bool triggerEvent = true)
        {
            _addButton.gameObject.SetActive(!isOn);
            _removeButton.gameObject.SetActive(isOn);
            _fader.SetVisible(isOn);

            if (triggerEvent)
                OnSetActive?.Invoke(isOn);
        }
    }
    
    public class CustomFiltersOverviewLayout : AbstractTableViewLayout<FilterOverviewItemModel, CustomFilterPopupItem>
    {
        /// <summary>
        /// Returns this for chaining; forcing the parent layout to rebuild makes its size match the
        /// new rows within the same frame.
        /// </summary>
        public CustomFiltersOverviewLayout Init(FilterOverviewItemModel[] filterModels)
        {
            SetLayout(filterModels);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr.parent.RectTr());
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            StyleTableView(style);
        }

        /// <summary>
        /// Only the name is lowered and searchText is used as given, so "Road Works" matches "road"
        /// but not "Road" unless the caller has already lowered the text.
        /// </summary>
        protected override bool MatchesSearch(FilterOverviewItemModel item, string searchText)
        {
            return item.Filter.Name.ToLower()
                .Contains(searchText);
        }

        /// <summary>
        /// Every row is 16 units tall, whatever its index.
        /// </summary>
        protected override float GetRowHeight(int index) => 16;
    }
}
