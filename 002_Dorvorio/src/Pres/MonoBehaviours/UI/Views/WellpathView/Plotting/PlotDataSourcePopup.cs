/*
 * Builds a popup menu of plot data sources from an array of PlotDataSourceModel rows.
 * PlotDataSourcePopup.Init returns the rows it showed before to a pool, then takes one
 * PlotDataSourceItemUi per model, configures it by the model's type, and moves it to the end so
 * on-screen order follows the array. Rows with a label are indexed by that label for
 * GetSourceButton, while unlabeled rows sit in a separate list, and SetTheme2 restyles both.
 * Sub-popup rows report their panel back through OnShowPlotSourcePopup, which the popup wires to
 * SetChildPopup and the pool clears on return.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    /// <summary>
    /// One pooled menu row; Init may run many times on the same instance, so it first undoes the
    /// previous row's button listeners and trigger subscription before applying the new model.
    /// </summary>
    public class PlotDataSourceItemUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _button;
        [SerializeField] private EventTrigger _trigger;
        [Space, SerializeField] private ImageFitter _logo;
        [SerializeField] private TMP_Text _label;
        [Space, SerializeField] private GameObject _separator;

        /// <summary>
        /// Set by the owning popup; for a SubPopup row it is invoked with the sub-popup panel
        /// before the model's OnShowSubMenu. ClearEvents nulls it when the row goes back to the
        /// pool.
        /// </summary>
        public Action<PopupPanel> OnShowPlotSourcePopup;

        /// <summary>
        /// The panel this row registered its trigger with, kept so the next Init can remove it;
        /// null for rows that are not SubPopup.
        /// </summary>
        private PopupPanel _subscribedPopup;
        /// <summary>
        /// Stored so SetTheme, which can be called later on its own, knows whether to recolor the
        /// label as a header.
        /// </summary>
        private PlotDataSourceModel.ListType _type;

        public PlotDataSourceItemUi Init(PlotDataSourceModel uiModel)
        {
            _type = uiModel.Type;
            _logo.Sprite = uiModel.Logo;
            _label.text = uiModel.SourceLabel;

            // The logo's parent container is hidden when there is no sprite, as for headers and
            // separators, whose constructors set no logo.
            var hasIconAndLabel = uiModel.Logo != null;
            _logo.transform.parent.gameObject.SetActive(hasIconAndLabel);

            _logo.transform.localScale = UnityEngine.Vector3.one * uiModel.LogoScale;

            // Without clearing the listeners and the old trigger here, a reused row would still
            // fire the action or open the sub-popup of the row it showed before.
            _button.onClick.RemoveAllListeners();

            _subscribedPopup?.RemoveTrigger(_trigger);
            _subscribedPopup = null;

            _separator.gameObject.SetActive(uiModel.Type == PlotDataSourceModel.ListType.Separator);
            
            // Only SingleAction and SubPopup rows are clickable; header and separator rows get
            // their button and its graphic disabled.
            var isInteractable = uiModel.Type == PlotDataSourceModel.ListType.SingleAction ||
                                 uiModel.Type == PlotDataSourceModel.ListType.SubPopup;
            _button.enabled = isInteractable;
            _button.targetGraphic.enabled = isInteractable;

            // Clickable rows get a 5-unit margin on both sides of the label, other rows 0.
            float labelSideOffset = isInteractable ? 5 : 0;
            _label.margin = new Vector4(labelSideOffset, 0, labelSideOffset, 0);
            

            switch (uiModel.Type)
            {
                case PlotDataSourceModel.ListType.SingleAction:
                    _button.onClick.AddListener(() => { uiModel.OnClick(); });
                    break;
                case PlotDataSourceModel.ListType.SubPopup:
                    // The sub-popup comes from the model's factory on every Init. The row's event
                    // trigger is registered with it, and the callback first tells the owning
                    // popup, then the model.
                    var subPopup = uiModel.GetSubMenuPopupPanel();
                    subPopup.AddTrigger(_trigger, () =>
                    {
                        var p = subPopup;
                        OnShowPlotSourcePopup?.Invoke(p);
                        uiModel.OnShowSubMenu(p);
                    });
                    _subscribedPopup = subPopup;
                    break;
                case PlotDataSourceModel.ListType.Header:
                case PlotDataSourceModel.ListType.Separator:
                    break;
                default:
                    // Any ListType value outside the four known ones throws.
                    throw new ArgumentOutOfRangeException();
            }

            // Styles the row with the current application theme right away, so a reused row
            // matches.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Header rows get the label color UiBlue, and this has to come after the regular text
        /// styling, which would otherwise set the color again.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _button.StyleSelectable(style, DropdownStyle.Regular);
            _label.StyleText(TextType.Regular);

            if (_type == PlotDataSourceModel.ListType.Header)
            {
                _label.color = style.UiBlue;
            }
        }

        public void ClearEvents()
        {
            OnShowPlotSourcePopup = null;
        }
    }

    /// <summary>
    /// Each constructor fixes Type and fills only the fields that type uses; the rest stay null.
    /// For example a separator has a null SourceLabel, which is why the popup keeps it in its
    /// unlabeled list.
    /// </summary>
    public class PlotDataSourceModel
    {
        /// <summary>
        /// Uniform multiplier for the logo's local scale, default 1; unlike the readonly fields it
        /// can be changed after construction.
        /// </summary>
        public float LogoScale { get; set; } = 1;
        public readonly ListType Type;
        public readonly Sprite Logo;
        public readonly string SourceLabel;
        public readonly Func<PopupPanel> GetSubMenuPopupPanel;
        public readonly Action<PopupPanel> OnShowSubMenu;
        public readonly Action OnClick;

        public PlotDataSourceModel()
        {
            Type = ListType.Separator;
        }

        public PlotDataSourceModel(string header)
        {
            SourceLabel = header;
            Type = ListType.Header;
        }

        public PlotDataSourceModel(Sprite logo, string label, Action onClick)
        {
            Type = ListType.SingleAction;
            Logo = logo;
            SourceLabel = label;
            OnClick = onClick;
        }

        public PlotDataSourceModel(Sprite logo, string label, Func<PopupPanel> getSubMenu,
            Action<PopupPanel> onShowSubMenu)
        {
            Type = ListType.SubPopup;
            Logo = logo;
            SourceLabel = label;
            GetSubMenuPopupPanel = getSubMenu;
            OnShowSubMenu = onShowSubMenu;
        }

        public enum ListType
        {
            SingleAction, // No sub-menu, simply button press
            SubPopup, // Sub menu item that opens a sub-menu
            Header, // Just a text item
            Separator, // Horizontal line
        }
    }

    public class PlotDataSourcePopup : PopupPanel
    {
        [Space, SerializeField] private PlotDataSourceItemUi _itemPrefab;

        private Pool<PlotDataSourceItemUi> _itemPool;

        private bool _baseInited;

        /// <summary>
        /// Builds the pool once. New items are instantiated under this popup's RectTransform, Get
        /// activates an item, and Return deactivates it and clears its popup callback.
        /// </summary>
        private void InitBase()
        {
            if (_baseInited) return;
            _baseInited = true;

            _itemPool = new Pool<PlotDataSourceItemUi>(
                () => Instantiate(_itemPrefab, RectTr),
                i => i.gameObject.SetActive(true),
                i =>
                {
                    i.gameObject.SetActive(false);
                    i.ClearEvents();
                });
        }

        private readonly Dictionary<string, PlotDataSourceItemUi> _activeItems = new Dictionary<string, PlotDataSourceItemUi>();
        private readonly List<PlotDataSourceItemUi> _unlabeledItems = new List<PlotDataSourceItemUi>();

        public void Init(PlotDataSourceModel[] sources)
        {
            InitBase();

            // Every row from the previous call goes back to the pool and both collections are
            // emptied, so Init replaces the menu rather than appending to it.
            _activeItems.Values.ReturnToPool(_itemPool);
            _activeItems.Clear();
            foreach (var unlabeled in _unlabeledItems)
                _itemPool.Return(unlabeled);
            _unlabeledItems.Clear();

            foreach (var o in sources)
            {
                var item = _itemPool.Get().Init(o);
                // Pooled items keep their old sibling position, so each one is moved to the end to
                // make the order match the array.
                item.RectTr.SetAsLastSibling();

                if (o.OnClick == null)
                {
                    // Every row whose model has no OnClick gets SetChildPopup, but only SubPopup
                    // rows ever invoke it.
                    item.OnShowPlotSourcePopup = SetChildPopup;
                }

                // Rows without a label (separators) are kept in a separate list.
                if (o.SourceLabel == null)
                {
                    _unlabeledItems.Add(item);
                    continue;
                }

                // With a duplicate label the later row wins: for labels "A", "B", "A" the first
                // "A" row is returned to the pool, the dictionary keeps the second one, and an
                // error is logged. The returned row stays out of _unlabeledItems.
                if (!_activeItems.ContainsKey(o.SourceLabel))
                    _activeItems.Add(o.SourceLabel, item);
                else
                {
                    _itemPool.Return(_activeItems[o.SourceLabel]);
                    _activeItems[o.SourceLabel] = item;
                    Debug.LogError("Already added option: " + o.SourceLabel);
                }
            }
        }

        /// <summary>
        /// Restyles the labeled and the unlabeled rows, so separators follow theme changes too.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var itemUi in _activeItems.Values)
            {
                itemUi.SetTheme(style);
            }
            foreach (var itemUi in _unlabeledItems)
            {
                itemUi.SetTheme(style);
            }
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for an unknown label and for
        /// separators, which are never indexed.
        /// </summary>
        public RectTransform GetSourceButton(string source) => _activeItems[source].RectTr;
    }
}
