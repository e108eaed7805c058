/*
 * A popup that lists the tools of one tool sub-layer under a header. Init must run before
 * InitHierarchy, because Init builds the pool that supplies the items. Each InitHierarchy call
 * returns the earlier items to the pool and then fills the list again in tool order. A theme
 * change restyles the header and every listed item.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    public class ToolsHierarchyPopup : PopupPanel
    {
        [SerializeField]
        private TMP_Text _header;
        [SerializeField]
        private RectTransform _layout;

        [SerializeField, Space]
        private ToolsHierarchyItem _itemPrefab;

        private readonly List<ToolsHierarchyItem> _activeItems = new List<ToolsHierarchyItem>();
        private Pool<ToolsHierarchyItem> _itemsPool;

        public override void Init()
        {
            // Of the three callbacks, one instantiates the prefab under the layout, one does
            // nothing, and one deactivates the item.
            _itemsPool = new Pool<ToolsHierarchyItem>(
                () => Instantiate(_itemPrefab, _layout),
                _ => { },
                i => i.gameObject.SetActive(false));
        }

        public void InitHierarchy(string header, ToolsSubLayer layer)
        {
            _header.text = header;

            // Returning items first lets a new layer reuse the old rows instead of adding more.
            _activeItems.ReturnToPoolAndClear(_itemsPool);

            foreach (var toolObject in layer.Tools)
            {
                var item = _itemsPool.Get().Init(toolObject);
                // Moving each item to the end keeps sibling order equal to tool order, even when
                // pooled items come back in another order.
                item.transform.SetAsLastSibling();
                // The item is switched on here because the pool's deactivating callback may have
                // hidden it.
                item.gameObject.SetActive(true);

                _activeItems.Add(item);
            }
        }

        protected override void SetTheme2(IUiStyle style)
        {
            // The header style comes from its text type, not from the style that was passed in.
            _header.StyleText(TextType.Menu);

            foreach (var item in _activeItems)
            {
                item.SetTheme(style);
            }
        }
    }
}
