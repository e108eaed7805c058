/*
 * Builds the rows of an information panel: one row prefab per ItemData, each showing a label,
 * content text and an optional link, with an optional image carousel and geometry outline beside
 * the list. Init creates the rows and keeps them in a dictionary keyed by their ItemData.
 * RefreshList then re-reads each content and link-validity delegate and hides empty rows unless
 * the "show missing data" toggle is on. When a map object is passed, its OnPropertiesUpdated event
 * re-runs RefreshList, and OnDestroy undoes that subscription and the image loader's through
 * stored delegates. SetImages attaches an ImageCollectionLoader whose sprites the previous and
 * next buttons cycle through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using PrimitiveUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public class InfoPanelList : MonoBehaviour
    {
        /// <summary>
        /// Describes one row. Content is a delegate, so every refresh shows the current value, not
        /// a snapshot taken at construction.
        /// </summary>
        public class ItemData
        {
            public string Label { get; }
            public Func<string> GetContent { get; }
            public Action LinkAction { get; }
            public string Url { get; }
            public bool IsLink { get; }
            /// <summary>
            /// Decides whether the row's link is currently usable. It is evaluated again on every
            /// refresh, not stored once.
            /// </summary>
            public Func<bool> LinkValid { get; }
            
            /// <summary>
            /// The fixed string is captured in a closure that always returns it, so all
            /// constructors share the delegate-based path.
            /// </summary>
            public ItemData(string label, string content) : this(label, () => content)
            { } //no link

            public ItemData(string label, Func<string> getContent) : this(label, getContent, () => {}, false, null, string.Empty)
            { } //no link
            
            public ItemData(string label, Func<string> getContent, MapObject mapObject) : this(label, getContent, () => mapObject)
            { } //passive link, no action, opens info panel automatically

            /// <summary>
            /// The link action looks up the map object at click time and only opens the info panel
            /// when the getter returns non-null.
            /// </summary>
            public ItemData(string label, Func<string> getContent, Func<MapObject> getMapObject) : 
                    this(label, getContent, GetTryOpenInfoPanelAction(getMapObject), true, getMapObject, string.Empty)
            { } //passive link, no action, opens info panel automatically

            /// <summary>
            /// A URL link has an empty action; the URL itself is handed to the row item.
            /// </summary>
            public ItemData(string label, string content, string url) : 
                    this(label, () => content, () => {}, true, null, url)
            { } //link to url
            
            public ItemData(string label, string content, Action linkAction) : 
                    this(label, () => content, linkAction, true, null, string.Empty)
            { } //link with action

            public ItemData(string label, Func<string> getContent, Action linkAction) : 
                    this(label, getContent, linkAction, true, null, string.Empty)
            { }

            /// <summary>
            /// Every public constructor ends here; isLink false gives an empty action and an empty
            /// URL.
            /// </summary>
            private ItemData(string label, Func<string> getContent, Action linkAction, bool isLink, Func<MapObject> getMapObject, string url)
            {
                Label = label;
                GetContent = getContent;
                LinkAction = linkAction;
                Url = url;
                IsLink = isLink;
                LinkValid = () =>
                {
                    // True for a link without a map-object getter, or a link whose getter
                    // currently returns non-null. For example, a map-object link whose target is
                    // gone gives false, and a non-link always gives false.
                    return isLink && getMapObject == null || isLink && getMapObject() != null;
                };
            }

            private static Action GetTryOpenInfoPanelAction(Func<MapObject> getMapObject)
            {
                return () =>
                {
                    if (getMapObject() != null)
                    {
                        InfoPanel.OpenInfoPanel(getMapObject(), false);
                    }
                };
            }
        }

        /// <summary>
        /// ItemData does not override equality, so rows are keyed by instance. Adding the same
        /// ItemData instance twice makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<ItemData, InfoPanelListItem> _items = new Dictionary<ItemData, InfoPanelListItem>();

        [SerializeField] private ImageFitter _image;
        [SerializeField] private VerticalLayoutGroup _list;
        [SerializeField] private RectTransform _imageContainer;
        [Space]
        [SerializeField] private Toggle _includeEmptyDataToggle;
        [SerializeField] private TMP_Text _includeEmptyDataText;
        [Space]
        [SerializeField] private PrimitiveCanvas _geometryPreviewCanvas;

        private NormalizedGeometry[] _geometryPreview;
        /// <summary>
        /// The preview counts only when the array is non-null and HasAny reports content.
        /// </summary>
        private bool HasGeometryPreview => _geometryPreview != null && _geometryPreview.HasAny();

        private ImageCollectionLoader _imageCollectionLoader;
        /// <summary>
        /// Images count as present only once the loader exists, has at least one entry and reports
        /// every image loaded.
        /// </summary>
        private bool HasImages => _imageCollectionLoader != null && _imageCollectionLoader.CollectionCount > 0 && _imageCollectionLoader.AllLoaded;
        /// <summary>
        /// Kept across SetImages calls; StepImages wraps it back into range if the new collection
        /// is shorter.
        /// </summary>
        private int _currentImageIndex;
        [Space]
        [SerializeField] private Button _previousImageBtn;
        [SerializeField] private Button _nextImageBtn;
        [SerializeField] private Button _viewImageBtn;
        [SerializeField] private ScrollRect _scrollRect;
        [Header("Prefab")] [SerializeField] private InfoPanelListItem _itemPrefab;

        /// <summary>
        /// Fetched from the modal registry on every access rather than cached.
        /// </summary>
        private LightboxModal _lightbox => UiManager.Instance.Modals.GetModal<LightboxModal>();
        
        private bool _showMissingData;
        /// <summary>
        /// Collects cleanup actions added during Init, run once in OnDestroy.
        /// </summary>
        private Action _onDestroy;

        public InfoPanelList Init(MapObject mapObject, ItemData[] items)
        {
            return Init(mapObject, items, null);
        }

        public InfoPanelList Init(ItemData[] items)
        {
            return Init(null, items, null); //no map object, no geometry preview
        }

        /// <summary>
        /// Order matters: rows must exist before the child count and the missing-data toggle are
        /// evaluated, and the theme is applied last so it reaches every created row.
        /// </summary>
        private InfoPanelList Init(MapObject mapObject, ItemData[] items, NormalizedGeometry[] geoPreview)
        {
            //cache this value, because of layout groups
            var listPanelTransform = _scrollRect.RectTr();
            // Leaves the remaining 40% of the width for the image or geometry area.
            listPanelTransform.anchorMax = new Vector2(0.6f, 1); //anchor to 60% of the parent width
            listPanelTransform.ResetOffset();
            
            //create item prefab for each property
            GenerateListObjectsFor(items);
            
            //subscribe this panel to the map object actions
            if (mapObject != null)
            {
                mapObject.OnPropertiesUpdated += RefreshList;
                _onDestroy += () =>
                {
                    mapObject.OnPropertiesUpdated -= RefreshList;
                };
            }

            //limit the vertical content, show scroll bar
            var hasFewerThanAmount = _list.transform.childCount <= 7;
            // With 7 or fewer children vertical scrolling is turned off; for example, 5 rows plus
            // other children totalling 6 do not scroll.
            _scrollRect.vertical = !hasFewerThanAmount;
            if (hasFewerThanAmount)
            {
                _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            }
            
            //setup geometry preview if any
            _geometryPreview = geoPreview;
            _geometryPreviewCanvas.gameObject.SetActive(HasGeometryPreview);
            if (HasGeometryPreview)
            {
                // The canvas takes its aspect ratio from the first geometry only.
                _geometryPreviewCanvas.GetComponent<AspectRatioFitter>().aspectRatio = geoPreview.First().AspectRatio;
            }

            var imageOrGeometry = HasGeometryPreview;
            // Without a preview the image area's parent is hidden and the list is stretched over
            // the full width, minus 4 on the right edge.
            _imageContainer.transform.parent.gameObject.SetActive(imageOrGeometry);
            if (!imageOrGeometry)
            {
                _scrollRect.RectTr().Stretch();
                _scrollRect.RectTr().SetOffsetMaxX(4);
            }
            
            //checkbox styling
            _includeEmptyDataToggle.isOn = false;
            // The listener is added on each Init call, so Init is expected once per instance.
            _includeEmptyDataToggle.onValueChanged.AddListener(SetShowMissingData);
            
            //init theme
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }
        
        /// <summary>
        /// Re-styles the scroll rect, buttons, every row and the toggle. The geometry preview is
        /// redrawn because its stroke color comes from the style.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style, false);

            if (_viewImageBtn != null)
            {
                _viewImageBtn.StyleButton(style, SelectableStyle.Dark, true);
            }

            foreach (var button in new[] {_previousImageBtn, _nextImageBtn})
            {
                // Both arrow buttons get the same TableSortUp icon and dark tints at 25%, 50% and
                // 75% alpha.
                button.SetSelectableColorsCustom(style.UiDark.Alpha(0.25f), style.UiDark.Alpha(0.5f), style.UiDark.Alpha(0.75f), true);
                button.GetComponent<Image>().sprite = style.UiElements.ButtonFill;
                var img = button.transform.GetChild(0).GetComponent<Image>();
                img.color = style.UiMainFontColor;
                img.sprite = style.UiIcons.TableSortUp;
            }
            
            foreach (var item in _items.Values)
            {
                item.SetTheme(style);
            }

            if (HasGeometryPreview)
            {
                DrawGeometryPreview(style);
            }
            
            _includeEmptyDataToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            _includeEmptyDataText.StyleText(TextType.Regular);
        }

        /// <summary>
        /// Rows are created and filled before counting, so HasValue reflects actual content.
        /// </summary>
        private void GenerateListObjectsFor(ItemData[] items)
        {
            //item prefabs
            foreach (var data in items)
            {
                _items.Add(
                    data,
                    Instantiate(_itemPrefab, _list.transform)
                );
            }
            
            RefreshList();

            // The count is taken once here and is not updated by later refreshes from the map
            // object.
            var missingItemsCount = _items.Values.Count(i => !i.HasValue);
            var anyMissing = missingItemsCount > 0;
            
            _includeEmptyDataToggle.transform.SetAsLastSibling();
            _includeEmptyDataToggle.gameObject.SetActive(anyMissing);
            // For example, two empty rows give "Show missing data (2)".
            _includeEmptyDataText.text =  $"Show missing data ({missingItemsCount})";

            // Hides empty rows from the start, matching the toggle being set off later in Init.
            SetShowMissingData(false);
        }

        private void RefreshList()
        {
            foreach (var item in _items.Keys)
            {
                var listItem = _items[item];
                
                // Content and link validity are re-evaluated here, so a row updates when the map
                // object's properties change.
                listItem.Init(item.Label, item.GetContent(), item.LinkAction, item.IsLink, item.LinkValid(), item.Url);
                // A row stays visible if the toggle is on or it has a value.
                listItem.gameObject.SetActive(_showMissingData || listItem.HasValue);
            }
        }

        private void SetShowMissingData(bool show)
        {
            _showMissingData = show;
            RefreshList();
        }

        private void DrawGeometryPreview(IUiStyle style)
        {
            // The stroke color lies halfway between IconColor and UiMedium, with width 1 in
            // absolute units.
            var strokeStyle = new StrokeStyle(
                Color.Lerp(style.IconColor, style.UiMedium, 0.5f),
                1,
                StrokeScaleMode.Absolute
            );
            // Clearing first stops repeated theme changes from stacking duplicate outlines.
            _geometryPreviewCanvas.Clear();
            foreach (var geometry in _geometryPreview)
            {
                _geometryPreviewCanvas.DrawPolygon(geometry.Points, strokeStyle);
            }
        }

        /// <summary>
        /// Shows or hides the image area and button, and moves the list between the 60% anchor and
        /// full stretch.
        /// </summary>
        private void SetHasImages(bool hasGraphics)
        {
            _imageContainer.gameObject.SetActive(hasGraphics);
            _imageContainer.transform.parent.gameObject.SetActive(hasGraphics); //parent contains background
            _viewImageBtn.gameObject.SetActive(hasGraphics);
            var listPanelTransform = _scrollRect.RectTr();
            if (hasGraphics)
            {
                listPanelTransform.anchorMax = new Vector2(0.6f, 1); //anchor to 60% of the parent width
                listPanelTransform.ResetOffset();
                
                //open graphics in lightbox on the image button click
                foreach (var button in new[]{_viewImageBtn, _previousImageBtn, _nextImageBtn})
                {
                    // Old listeners are removed so repeated SetImages calls do not stack click
                    // handlers.
                    button.onClick.RemoveAllListeners();
                }
                _viewImageBtn.onClick.AddListener(OpenImageInLightBox);
                
                _previousImageBtn.onClick.AddListener(() => StepImages(-1));
                _nextImageBtn.onClick.AddListener(() => StepImages(1));
            }
            else
            {
                listPanelTransform.Stretch();
            }
        }

        /// <summary>
        /// Moves the OnImageLoaded handler from the previous loader to the new one. Passing null
        /// only unsubscribes, which OnDestroy relies on.
        /// </summary>
        private void SubscribeImages(ImageCollectionLoader images)
        {
            if (_imageCollectionLoader != null)
            {
                _imageCollectionLoader.OnImageLoaded -= RefreshImagesPreview;
            }

            if (images != null)
            {
                images.OnImageLoaded += RefreshImagesPreview;
            }

            _imageCollectionLoader = images;
        }

        public void SetImages(ImageCollectionLoader images)
        {
            SubscribeImages(images);

            var hasImgs = HasImages;
            
            SetHasImages(hasImgs);
            
            if (hasImgs)
            {
                // The arrows share one parent object, which is shown only for two or more images.
                var hasMoreThanOneImage = images.CollectionCount > 1;
                _previousImageBtn.transform.parent.gameObject.SetActive(hasMoreThanOneImage); //arrows are stored in a parent
                
                // A step of 0 shows the current index, first wrapping it into range for the new
                // collection.
                StepImages(0);
            }
        }


        private void RefreshImagesPreview(string url, Sprite sprite, int index)
        {
        }
        
        private void OpenImageInLightBox()
        {
            // The lightbox opens at the image currently shown in the panel.
            _lightbox.SetSlideshow(_imageCollectionLoader, _currentImageIndex, ImageFitSetting.Padding);
        }

        /// <summary>
        /// Moves through the images with wrap-around. With 3 images, index 2 plus 1 gives 3, which
        /// exceeds maxIndex 2 and resets to 0; index 0 minus 1 gives -1 and becomes 2. Without
        /// images nothing changes.
        /// </summary>
        private void StepImages(int step)
        {
            if (!HasImages)
                return;

            _currentImageIndex += step;
            var maxIndex = _imageCollectionLoader.CollectionCount - 1;
            if (_currentImageIndex > maxIndex) 
            {
                _currentImageIndex = 0;
            } else if (_currentImageIndex < 0)
            {
                _currentImageIndex = maxIndex;
            }
            _image.Sprite = _imageCollectionLoader.Images[_currentImageIndex];
        }

        /// <summary>
        /// Creates the panel from the UI container's prefab and resets its local scale to one; an
        /// Init overload still has to be called on the result.
        /// </summary>
        public static InfoPanelList Instantiate()
        {
            var panel = Instantiate(UiManager.Instance.UiContainer.Panels.InfoPanelListPrefab);
            panel.RectTr().localScale = Vector3.one;
            return panel;
        }
        
        /// <summary>
        /// Unity calls this by name, so it looks unused to static analysis.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            // Removes the map object and image loader subscriptions so their events no longer call
            // into this destroyed panel.
            _onDestroy?.Invoke();
            SubscribeImages(null);
        }
    }
}
