/*
 * Lists the map objects under the pointer, as reported by the input handler's hover-stack event,
 * as up to five icon-and-name rows. Each event returns all rows to a pool and builds new ones from
 * the incoming collection. When more than five objects are hovered, an "And N more" line follows
 * the rows. A right-click hint appears when more than one object is hovered, and a placeholder
 * shows when no rows were built. Rows are pooled children of the widget's own transform, so the
 * hint and overflow texts are moved after them on each refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.HoverInfoWidget
{
    public class HoverInfoWidget : UiWidget
    {
        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        [SerializeField] private Image _backgroundImage;
        [SerializeField] private TMP_Text _rightClickHint;
        [SerializeField] private Image _rightClickHintIcon;
        [SerializeField] private TMP_Text _cappedDisplayText;
        [SerializeField] private TMP_Text _noHoverIndicator;

        [Header("Prefabs")]
        [SerializeField]
        private LabeledSymbol _itemPrefab;

        private Pool<LabeledSymbol> _itemPool;

        private readonly List<LabeledSymbol> _activeItems = new List<LabeledSymbol>();

        protected override UiWidget InitWidget()
        {
            // There is no initial refresh, so the placeholder stays until the first hover event
            // arrives.
            InputHandler.OnMapObjectHoverStackChanged += RefreshHoveredMapObjects;
            _cappedDisplayText.gameObject.SetActive(false);
            _rightClickHint.gameObject.SetActive(false);
            _noHoverIndicator.gameObject.SetActive(true);

            // Rows are instantiated directly under the widget's RectTr; the texts are therefore
            // moved to the end of the child order during each refresh.
            _itemPool = new Pool<LabeledSymbol>(
                create: () => Instantiate(_itemPrefab, RectTr),
                onGet: _ => { },
                onReturn: i => i.gameObject.SetActive(false));
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _backgroundImage.color = style.WidgetBackgroundColor;
            _backgroundImage.sprite = style.UiElements.ButtonFill;
            _backgroundImage.type = Image.Type.Tiled;
            _cappedDisplayText.StyleText(TextType.Regular);
            _rightClickHint.StyleText(TextType.Regular);
            _rightClickHintIcon.StyleIcon(style);
            _noHoverIndicator.StyleText(TextType.Regular);
            _noHoverIndicator.SetAlpha(0.5f);
            foreach (var item in _activeItems)
            {
                item.SetTheme(style);
            }
        }

        private void RefreshHoveredMapObjects(IEnumerable<MapObject> mapObjects)
        {
            ClearItems();
            // Reuses the collection if it is already an array, otherwise copies it once, so it is
            // enumerated a single time and Length gives the full count even though at most five
            // rows are built.
            var mapObjectsArray = mapObjects as MapObject[] ?? mapObjects.ToArray();
            var overallResultCount = mapObjectsArray.Length;
            const int MaxResultCount = 5;
            foreach (var mapObject in mapObjectsArray)
            {
                var iconLabelPair = new IconLabelPair(mapObject.Name, mapObject.Sprite);
                var newNearbyItem = _itemPool.Get().Init(iconLabelPair);
                newNearbyItem.gameObject.SetActive(true);
                _activeItems.Add(newNearbyItem);
                // The count is checked after each add, so no more than MaxResultCount rows are
                // built.
                if (_activeItems.Count == MaxResultCount)
                    break;
            }

            // For example, 7 hovered objects give 5 rows and "And 2 more".
            var cappedResults = overallResultCount > MaxResultCount;
            _cappedDisplayText.gameObject.SetActive(cappedResults);
            if (cappedResults)
            {
                _cappedDisplayText.text = $"And {overallResultCount - MaxResultCount} more";
                _cappedDisplayText.rectTransform.SetAsLastSibling();
            }

            // The hint shows for two or more hovered objects. It is moved last after the overflow
            // text, so when both share a parent the hint ends up at the very end.
            _rightClickHint.gameObject.SetActive(overallResultCount > 1);
            _rightClickHint.rectTransform.SetAsLastSibling();

            // Keyed to the rows actually built, so an empty collection shows the placeholder.
            _noHoverIndicator.gameObject.SetActive(!_activeItems.HasContent());

            // Forces the layout to update in the same frame, after rows and texts changed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        private void ClearItems()
        {
            _activeItems.ReturnToPoolAndClear(_itemPool);
        }

        public override Models.ApplicationSettings.Layout.WidgetPrefs GetDefaultPrefs()
        {
            return new Models.ApplicationSettings.Layout.WidgetPrefs(true, false, Vector2.zero);
        }
    }
}
