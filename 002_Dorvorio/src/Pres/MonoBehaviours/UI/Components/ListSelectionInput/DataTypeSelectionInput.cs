/*
 * Lays out DataType values as pooled IconTextItem entries, each showing the type's sprite and
 * name, in a serialized FlexVerticalLayout capped at MaxWidth. BaseInit2 builds the pool once and
 * raises OnLayoutRebuilt whenever the layout reports a height change. SetLayout returns previous
 * items to the pool, registers the new ones through the base InitLayout, turns on automatic child
 * sizing through CallNextFrame and reapplies the current theme.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput {
    public class DataTypeSelectionInput : AbstractListSelectionInput<DataType, IconTextItem> {
        public float MaxWidth = 500;
        [SerializeField] private FlexVerticalLayout _layout = default;
        [SerializeField] private Image _bg = default;
        [Space]
        private Pool<IconTextItem> _itemPool;
        [SerializeField]
        private IconTextItem _itemPrefab = default;
        public Action OnLayoutRebuilt;
        protected override void BaseInit2() {
            if (_itemPool != null) {
                return;
            }

            _itemPool = new Pool<IconTextItem>(
                () => Instantiate(_itemPrefab, _layout.RectTr),
                i => { },
                i => i.gameObject.SetActive(false)
            );

            // MaxWidth is read only here, so changing it after the first initialization has no
            // effect on the layout.
            _layout.SetUseFitWidth(true, MaxWidth);
            _layout.OnHeightChanged += _ => OnLayoutRebuilt?.Invoke() ;
        }


        public void SetLayout(DataType[] dataTypes) {
            BaseInit();
            // Items go back to the pool before InitLayout clears UiItems and drops the references.
            LayoutUiItems.ReturnToPool(_itemPool);
            InitLayout(dataTypes);
            InputHandler.Instance.CallNextFrame(() => {
                _layout.SetChildrenAuto(true);
            }, 1);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }


        /// <summary>
        /// No reparenting here: pool-created items are instantiated under the layout, and
        /// SetAsLastSibling keeps child order matching the dataTypes order.
        /// </summary>
        protected override IconTextItem GetAndInitUiItem(DataType item) {
            var ui = _itemPool.Get().Init(item.Sprite(), item.Name());
            ui.transform.SetAsLastSibling();
            return ui;
        }

        protected override void SetTheme2(IUiStyle style) {
            _bg.color = style.UiDark;
            foreach (var ui in LayoutUiItems) {
                ui.SetTheme(style);
            }
        }
    }
}
