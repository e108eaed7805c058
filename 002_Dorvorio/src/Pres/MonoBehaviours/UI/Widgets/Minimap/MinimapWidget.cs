/*
 * Hosts the minimap panel. Its zoom buttons step the camera zoom, a toggle animates the widget
 * between two fixed sizes, and a click on the minimap pans the main camera toward the clicked
 * point. Visibility follows the map zoom level, which is checked on every update through
 * IsVisibleWatchable. The background and zoom buttons show while the minimap is visible or the
 * widget is hovered. On every minimap redraw, the scale ruler and the latitude/longitude labels
 * are refreshed, with the labels placed at the minimap's center ratio except in point rendering.
 * At init the widget closes itself unless saved layout settings mark the minimap as open.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using Image = UnityEngine.UI.Image;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap
{
    public class MinimapWidget : UiWidget
    {
        /// <summary>
        /// The small size also serves as the reference width when MiniMapPan scales click
        /// distances.
        /// </summary>
        private readonly Vector2 _smallSize = new Vector2(194, 194);
        private readonly Vector2 _largeSize = new Vector2(285, 285);

        [Header("Minimap:")]
        [SerializeField]
        private Toggle _sizeToggle;
        [SerializeField]
        private RectTransform _minimapRectTr;
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Image _minimapFrame;
        [SerializeField]
        private PrimitiveCanvas _crosshairCanvas;
        [SerializeField]
        private TMP_Text _latitudeText;
        [SerializeField]
        private TMP_Text _longitudeText;
        [SerializeField]
        private MinimapUi _minimapUi;
        [SerializeField]
        private Button _miniMapButton;

        [Header("Ruler:")]
        [SerializeField]
        private MapScaleRuler ScaleMapScaleRuler;

        [Header("Icons:")]
        [SerializeField]
        private Image iconContainer;
        [SerializeField]
        private Sprite _sizeToggleLarge;
        [SerializeField]
        private Sprite _sizeToggleSmall;

        [Header("Zoom buttons:")]
        [SerializeField]
        private Transform _zoomBtnsTransform;
        [SerializeField]
        private Image _zoomButtonBg;
        [SerializeField]
        private Button _zoomInButton;
        [SerializeField]
        private Button _zoomOutButton;

        private StrokeStyle _crosshairStyle;

        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        public MinimapUi MinimapUi => _minimapUi;

        // UiWidget
        protected override Vector2 PreferredPivot => Vector2.zero;

        /// <summary>
        /// Set by SetEnlarged as soon as the size animation starts.
        /// </summary>
        public BoolWatchable IsLarge = new BoolWatchable();
        public readonly BoolWatchable IsVisibleWatchable = new BoolWatchable(false);
        /// <summary>
        /// Holds the inverse of the last argument passed to SetVisibility.
        /// </summary>
        public bool HiddenBecauseOfZoom;
        /// <summary>
        /// Set only when init closes the widget, so that close happens at most once per instance.
        /// </summary>
        private bool _isMiniMapInitialized;

        protected override UiWidget InitWidget()
        {
            _zoomInButton.onClick.AddListener(ZoomIn);
            _zoomOutButton.onClick.AddListener(ZoomOut);

            _sizeToggle.onValueChanged.AddListener(SetEnlarged);

            _miniMapButton.onClick.AddListener(MiniMapPan);

            // A visibility change redraws the minimap, while a hover change only toggles the
            // background and zoom buttons.
            IsVisibleWatchable.OnValueChanged += RefreshUi;
            IsHovered.OnValueChanged += RefreshUiVisibility;

            _minimapUi.Init();
            // UpdateUi runs after every redraw, so the ruler and coordinates stay in step with the
            // minimap.
            _minimapUi.OnRedraw += UpdateUi;

            // Point rendering has no single center, so the lat/long labels are hidden; area and
            // position modes place them at the center ratio.
            _minimapUi.CurrentType.OnChanged += t =>
            {
                switch (t)
                {
                    case MinimapUi.RenderType.Area:
                    case MinimapUi.RenderType.Position:
                        UpdateLatLongTextPosition(true, MinimapUi.CenterRatio);
                        break;
                    case MinimapUi.RenderType.Points:
                        SetLatLongTextActive(false);
                        break;
                }
            };

            // The zoom level is polled every update, and UpdateVisibility feeds it into
            // SetVisibility.
            OnUpdate += UpdateVisibility;
            OnOpen += RefreshUi;

            RefreshUi();
            SetTheme2(ApplicationSettings.Theme.UiStyle);

            // The null-conditional chain treats missing settings as closed, so the widget starts
            // closed unless Open was saved as true.
            if (!_isMiniMapInitialized && !(ApplicationSettings.UserSettings?.WidgetLayoutSettings?.Minimap?.Open ?? false))
            {
                _isMiniMapInitialized = true;
                Close();
            }
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _minimapUi.SetTheme(style);

            _background.color = style.UiDark;
            _minimapFrame.color = style.UiDark;

            _latitudeText.StyleText(TextType.TinyLabel);
            _longitudeText.StyleText(TextType.TinyLabel);

            // MapScaleRuler
            ScaleMapScaleRuler.ScaleRuler.GetComponent<Image>().color = style.UiMainFontColor;
            ScaleMapScaleRuler.Left.GetComponent<Image>().color = style.UiMainFontColor;
            ScaleMapScaleRuler.Right.GetComponent<Image>().color = style.UiMainFontColor;
            ScaleMapScaleRuler.RulerText.StyleText(TextType.TinyLabel);

            _zoomInButton.targetGraphic.color = style.IconColor;
            _zoomOutButton.targetGraphic.color = style.IconColor;
            _sizeToggle.StyleIconToggle(style, false, false, false);

            _zoomInButton.SetSelectableColors(SelectableStyle.Icon);
            _zoomOutButton.SetSelectableColors(SelectableStyle.Icon);

            _zoomButtonBg.color = style.UiDark;

            // The crosshair stroke is rebuilt for each theme: a 0.5-wide absolute stroke in the
            // primary active color.
            _crosshairStyle = new StrokeStyle(style.UiActivePrimary, 0.5f, StrokeScaleMode.Absolute);
        }

        private void UpdateVisibility()
        {
            // Visible from map zoom 4 upward; at a zoom of 3.5, for example, the minimap is
            // hidden.
            SetVisibility(!(AppManagers.MapManager.Instance.CurrentMapZoom < 4));
        }

        private void ZoomIn()
        {
            // Each button press asks the camera manager for a single zoom step, +1 here and -1 in
            // ZoomOut.
            CameraManager.Instance.Zoom(1);
        }

        private void ZoomOut()
        {
            CameraManager.Instance.Zoom(-1);
        }

        private void MiniMapPan()
        {
            // Screen x and y go into x and z with y zeroed, so the click offset becomes a
            // ground-plane vector that can be added to the camera position.
            var minimapPosition = new Vector3(_minimapRectTr.position.x, 0, _minimapRectTr.position.y);
            var mousePosition = new Vector3(InputHandler.MousePosition.x, 0, InputHandler.MousePosition.y);
            var distance = Vector3.Distance(minimapPosition, mousePosition);
            var direction = (mousePosition - minimapPosition).normalized;
            // The offset grows with the widget's width relative to the small size; at the large
            // width of 285 the factor is 3.75 × 285 / 194, about 5.51.
            distance = distance * 3.75f * (gameObject.RectTr().sizeDelta.x / _smallSize.x);

            // Dividing by the canvas scale and the minimap object's x scale turns the scaled
            // screen offset into a camera move, which is then animated.
            var targetPosition = CameraManager.Instance.MapCamera.Position + distance / MainCanvas.CanvasScale / AppManagers.MapManager.Instance.MiniMap.gameObject.transform.localScale.x * direction;
            CameraManager.Instance.MapCamera.RepositionCameraAnimated(targetPosition);
        }

        public void SetVisibility(bool isVisible)
        {
            HiddenBecauseOfZoom = !isVisible;
            IsVisibleWatchable.Value = isVisible;
        }

        private void UpdateUi()
        {
            ScaleMapScaleRuler.UpdateRuler();
            // In point mode the labels stay hidden, so repositioning is skipped there.
            if (_minimapUi.CurrentType.Value != MinimapUi.RenderType.Points)
            {
                UpdateLatLongTextPosition(true, MinimapUi.CenterRatio);
            }

            // Update Lat&Long text
            var latLong = CameraManager.Instance.ActiveCamera.GeoPosition;

            // Rounded to two decimals and formatted with the invariant culture so the decimal
            // separator is always a point; for example, 52.5186 becomes "52.52".
            _latitudeText.text = Math.Round(latLong.x, 2).ToString(CultureInfo.InvariantCulture);
            _longitudeText.text = Math.Round(latLong.y, 2).ToString(CultureInfo.InvariantCulture);
        }

        private void RefreshUi()
        {
            AppManagers.MapManager.Instance.MiniMap.UpdateMinimap();

            RefreshUiVisibility();
        }

        private void RefreshUiVisibility()
        {
            // The background and zoom buttons show while the minimap is visible or the widget is
            // hovered.
            var showUi = IsVisibleWatchable || IsHovered;
            _background.gameObject.SetActive(showUi);
            _zoomBtnsTransform.gameObject.SetActive(showUi);
        }

        private void SetEnlarged(bool isEnlarged)
        {
            // Animates over 0.2 s and redraws the minimap on each tween step, so it tracks the
            // intermediate sizes. IsLarge and the icon change immediately rather than when the
            // animation ends.
            RectTr.DOSizeDelta(isEnlarged ? _largeSize : _smallSize, 0.2f)
                .OnUpdate(RefreshUi);
            IsLarge.Value = isEnlarged;
            if (isEnlarged)
                iconContainer.sprite = _sizeToggleLarge;
            else
                iconContainer.sprite = _sizeToggleSmall;
        }

        /// <summary>
        /// The latitude label is placed at ratio.x × width plus 5 along x, and the longitude label
        /// at ratio.y × height along y, shifted 5 to the left. With a ratio of (0.5, 0.5) on a
        /// 194×194 rect, that gives (102, 0) and (-5, 97).
        /// </summary>
        private void UpdateLatLongTextPosition(bool visible, Vector2 centerRation)
        {
            SetLatLongTextActive(visible);
            if (!visible)
                return;
            var textPos = Vector2.zero;
            var miniSize = _minimapRectTr.rect.size;
            textPos += Vector2.right * centerRation.x * miniSize.x + Vector2.right * 5f;
            _latitudeText.rectTransform.anchoredPosition = textPos;

            textPos = Vector2.up * centerRation.y * miniSize.y + Vector2.left * 5f;
            _longitudeText.rectTransform.anchoredPosition = textPos;
        }

        private void SetLatLongTextActive(bool active)
        {
            _latitudeText.gameObject.SetActive(active);
            _longitudeText.gameObject.SetActive(active);
        }

        public override Models.ApplicationSettings.Layout.WidgetPrefs GetDefaultPrefs()
        {
            return new Models.ApplicationSettings.Layout.WidgetPrefs(true,false,new Vector2(0f,0.1f));
        }
    }
}
