/*
 * Builds the scrollable hierarchy from a map of parent labels to child names, one
 * HierarchyListItem per key, ordered by key. Each item's expand or collapse triggers a layout
 * rebuild of the scroll content on the next frame. Init clears previous items first, and SetTheme
 * passes the style on to every item and the scroll rect.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.HierarchyView
{
    public class HierarchyView : MonoBehaviour
    {
        [SerializeField] private HierarchyListItem _listItemPrefab;
        [FormerlySerializedAs("_hierarchyLayout")] public ScrollRect HierarchyLayout;
        [FormerlySerializedAs("hierarchyListItems")] public List<HierarchyListItem> HierarchyListItems = new List<HierarchyListItem>();
        
        
        public void Init(Dictionary<string, List<string>> hierarchyElements)
        {
            Clear();

            // OrderBy sorts keys with the default comparer, so parents are listed alphabetically.
            foreach (var item in hierarchyElements.OrderBy(kv => kv.Key))
            {
                var newListItem = Instantiate(_listItemPrefab, HierarchyLayout.content);
                newListItem.Init(item.Key, item.Value);
                // Subscribed after the item's Init, so the collapse call inside Init does not
                // trigger this rebuild.
                newListItem.OnHierarchyUpdated += EnsureLayoutHeight;
                HierarchyListItems.Add(newListItem);
            }
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var item in HierarchyListItems)
            {
                item.SetTheme(style);
            }
            
            HierarchyLayout.StyleScrollRect(style);
        }

        private void EnsureLayoutHeight()
        {
            // Delayed by one frame so that child layouts changed by the toggle have settled before
            // the content is measured.
            InputHandler.Instance.CallNextFrame(() =>
            {
            LayoutRebuilder.ForceRebuildLayoutImmediate(HierarchyLayout.content);   
            }, 1);
        }

        public void Clear()
        {
            // Destroys every child of the scroll content, including any not tracked in
            // HierarchyListItems.
            foreach (Transform item in HierarchyLayout.content)
            {
                Destroy(item.gameObject);
            }
            HierarchyListItems.Clear();
        }
    }
}
