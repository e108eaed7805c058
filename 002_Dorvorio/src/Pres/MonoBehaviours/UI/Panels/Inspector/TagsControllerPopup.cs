/*
 * Popup that shows one toggle button for each tag known to TagsManager, for a single map object,
 * arranged in a grid. Init must run before SetMapObject, because Init creates the pool that
 * activates items when they are taken and deactivates them when they are returned. Each
 * SetMapObject call first returns the previous items to the pool, then takes a fresh item for
 * every tag and sets the grid's column count. InitForMapObject finds the popup in the main canvas
 * popups container and fills it for the given object.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector
{
    public class TagsControllerPopup : PopupPanel
    {
        #region Main Init

        private Pool<TagsPopupItem> _itemPool;
        private UnityEngine.UI.GridLayoutGroup _layout;
        
        [SerializeField]
        private TagsPopupItem _itemPrefab;
        
        private TagsManager Tags => TagsManager.Instance;
        /// <summary>
        /// Fetches or adds the GridLayoutGroup on first use and caches it in _layout.
        /// </summary>
        private GridLayoutGroup Layout => _layout ?? (_layout = gameObject.EnsureComponent<GridLayoutGroup>());
        
        public override void Init()
        {
            // New items are parented to the popup itself, so the grid layout arranges them.
            _itemPool = new Pool<TagsPopupItem>(() => Instantiate(_itemPrefab, transform),
                item => item.gameObject.SetActive(true), item => item.gameObject.SetActive(false));
        }

        #endregion

        #region Theme

        protected override void SetTheme2(Theme.IUiStyle style)
        {
        }

        #endregion

        #region Main Functions

        private readonly List<TagsPopupItem> _activeItems = new List<TagsPopupItem>();
        
        public void SetMapObject(MapObject mapObject)
        {
            _activeItems.ReturnToPoolAndClear(_itemPool);
            foreach (var textTag in Tags.Tags)
            {
                var tagItem = _itemPool.Get().Init(textTag, mapObject);
                _activeItems.Add(tagItem);
            }

            // The column count follows the tag count, clamped to 1–5. For example, 3 tags give 3
            // columns, 8 tags give 5 columns, and 0 tags still give 1 column.
            Layout.constraintCount = Mathf.Clamp(Tags.Tags.Count, 1, 5);
        }
        
        #endregion
        
        public static void InitForMapObject(MapObject mapObject)
        {
            UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<TagsControllerPopup>()
                .SetMapObject(mapObject);
        }
    }
}
