/*
 * Holds several small UI helpers. The helpers are: a tweened indicator that moves between two
 * rects, a styler for dropdown-like selectables, click and drag handlers, and a single shared dock
 * highlight configured from a DockValidation. The file ends with an editable table row that shows
 * a map point's latitude and longitude and parses typed coordinates back into the point. The dock
 * highlight keeps all its objects and colours in static fields, so every DockHighlight instance
 * drives the same on-screen highlight. GeoPositionInput and its GeoPoint hold references to each
 * other, and SubscribePoint keeps that link and the position-update handler in step.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Views;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using MapTools = Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using PolygonEditView = Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Animates a copy of the `from` rect's pivot, position and size into the `to` rect, then hides
    /// itself and returns under _parent.
    /// </summary>
    public class WhereDidItGo : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        [SerializeField] private RectTransform _parent;
        [SerializeField] private Image _image;
        [SerializeField] private Sprite _defaultBgShape;
        
        public const float TransitionTime = 0.5f;
        private Tween _tween;
        private float _transitionTimer;

        public void SetTheme(IUiStyle style)
        {
            _image.color = style.UiDark;
        }

        public void SetIndicatorDefaultShape(RectTransform from, RectTransform to)
        {
            SetIndicator(from, to, _defaultBgShape);
        }
        
        /// <summary>
        /// Starts at `from`'s values and kills any running tween first, so a new call restarts the
        /// move instead of running two tweens on the same rect. The setter reads both rects on
        /// every step, so the target is followed even if it moves. With InOutQuart the eased value
        /// at half the duration (0.25 s) is 0.5, so the rect sits halfway between the two.
        /// </summary>
        public void SetIndicator(RectTransform from, RectTransform to, Sprite bgShape)
        {
            _image.sprite = bgShape;
            RectTr.pivot = from.pivot;
            RectTr.position = from.position;
            RectTr.sizeDelta = from.sizeDelta;
            _transitionTimer = 0;
            _tween?.Kill();
            _tween = DOTween.To(
                    () => _transitionTimer,
                    time =>
                    {
                        _transitionTimer = time;
                        RectTr.pivot = Vector3.Lerp(from.pivot, to.pivot, time);
                        RectTr.position = Vector3.Lerp(from.position, to.position, time);
                        RectTr.sizeDelta = Vector3.Lerp(from.sizeDelta, to.sizeDelta, time);
                    }, 1, TransitionTime)
                .SetEase(Ease.InOutQuart)
                .OnStart(() => gameObject.SetActive(true))
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    RectTr.SetParent(_parent);
                });
        }
    }

    /// <summary>
    /// Styles a selectable whose background is a sliced fill, either as a tinted regular control or
    /// as a secondary control with a separate outline image.
    /// </summary>
    public class BorderFillSelectableStyler : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and cleared at the start of each call. It is copied with
        /// ToArray before being handed to the tint component, so reusing it does not change targets
        /// assigned earlier.
        /// </summary>
        private static readonly System.Collections.Generic.List<TintTarget> _tintTargetCache = new();
        private Image _outline = null;
        public BorderFillSelectableStyler Style(Selectable selectable, Image background, IUiStyle style, DropdownStyle type, params Graphic[] additionalGraphics)
        {
            _tintTargetCache.Clear();
            
            // The outline is created lazily on the first Secondary call and then reused. A styler
            // only ever called with Regular never creates one.
            if (type == DropdownStyle.Secondary && _outline == null)
            {
                _outline = UiSetupProvider.NewImageObject(
                    name: "Outline",
                    parent: background.rectTransform, 
                    imageColor: Color.white,
                    sprite: style.UiElements.ButtonOutline,
                    sliced: false);

                _outline.type = Image.Type.Sliced;
                
                // The outline is excluded from layout and stretched over the background as the
                // last child, so it draws on top without affecting the layout group.
                _outline.EnsureComponent<LayoutElement>().ignoreLayout = true;
                _outline.rectTransform.SetAsLastSibling();
                _outline.rectTransform.Stretch();
            }

            background.sprite = style.UiElements.InputElementFill;
            background.type = Image.Type.Sliced;
            
            // Union drops duplicates between the selectable's own graphics and the extra ones, and
            // a null params array counts as empty.
            var graphics = selectable.GetSubGraphics().Union(additionalGraphics ?? Array.Empty<Graphic>()).ToArray();
            foreach (var graphic in graphics)
            {
                if (graphic is TMP_Text text)
                    text.StyleText(TextType.Regular);
            }
            
            switch (type)
            {
                // Regular hides any existing outline and tints the background together with all
                // text and icon graphics through MultiGraphicsColorTintSelectable.
                case DropdownStyle.Regular:
                    _outline?.gameObject.SetActive(false);
                    selectable.targetGraphic = background;
                    _tintTargetCache.Add(new TintTarget(background, ComponentStyling.BackgroundColors.Standard));
                    _tintTargetCache.Add(new TintTarget(graphics: graphics, colors: ComponentStyling.GraphicsColors.HoverContrast));
                    selectable.EnsureComponent<MultiGraphicsColorTintSelectable>().TintTargets = _tintTargetCache.ToArray();
                    break;
                // Secondary makes the outline the transition target and dims the background to
                // UiDark at 60% alpha.
                case DropdownStyle.Secondary:
                    _outline.gameObject.SetActive(true);
                    selectable.targetGraphic = _outline;
                    _outline.sprite = style.UiElements.InputElementOutline;
                    background.color = style.UiDark.Alpha(.6f);
                    // Switching the object off and on again makes its components run OnDisable and
                    // OnEnable. This is done only when the selectable and the background share an
                    // object that is already active, so an inactive object is never switched on.
                    if (selectable.gameObject == background.gameObject && selectable.gameObject.activeSelf)
                    {
                        background.gameObject.SetActive(false);
                        background.gameObject.SetActive(true);
                    }
                    selectable.SetSelectableColors(SelectableStyle.Standard);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return this;
        }
    }

    /// <summary>
    /// Adds a click callback to HoverHandler. ClearAllEvents clears it together with the base
    /// class's events.
    /// </summary>
    public class ClickHandler : HoverHandler, IPointerClickHandler
    {
        public Action OnClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }
        
        public void ClearAllEvents()
        {
            OnClick = null;
            ClearEvents();
        }
    }

    public class CloseDropdown : MonoBehaviour
    {
        private TMP_Dropdown _dropdown => GetComponent<TMP_Dropdown>();

        public void Update()
        {
            UnityEngine.Input.GetKeyUp(KeyCode.Mouse0);
        }
    }

    /// <summary>
    /// Draws one shared highlight that shows where a dragged panel would dock: a box for the whole
    /// section or for one side, or a triangle for a corner.
    /// </summary>
    public class DockHighlight
    {
        private static RectTransform _rectTr;
        private static Image _boxImage;
        private static Image _triangleImage;
        private static Canvas _canvas;

        public const float DockSpace = 10;
        public const float DockSpaceVisuals = 15;

        /// <summary>
        /// The first read builds the highlight, so any member that uses RectTr creates it on
        /// demand.
        /// </summary>
        private static RectTransform RectTr => _rectTr ?? (_rectTr = HighlightConstructor());

        private static Color _validColor;
        private static Color _invalidColor;

        /// <summary>
        /// Creates the box under the main canvas's hidden panel root, starting inactive and with
        /// zero size. The box gets its own Canvas so SetHighlight can override its sorting order.
        /// The corner triangle is a child that ignores raycasts, so it does not block pointer
        /// events under it.
        /// </summary>
        private static RectTransform HighlightConstructor()
        {
            _boxImage = UiSetupProvider.NewImageObject("Dock highlight", HiddenRoot);

            _rectTr = _boxImage.rectTransform;
            _rectTr.gameObject.SetActive(false);
            _rectTr.sizeDelta = Vector2.zero;
            _canvas = _rectTr.gameObject.AddComponent<Canvas>();

            _triangleImage = UiSetupProvider.NewImageObject("Corner", _rectTr);
            _triangleImage.sprite = LocalApplicationSettings.UiElements.CornerTriangle;
            _triangleImage.raycastTarget = false;

            return _rectTr;
        }

        private static MainCanvas MainCanvas => UiManager.Instance.Canvases.MainCanvas;
        private static RectTransform HiddenRoot => MainCanvas.ClosedPanelsRoot;

        /// <summary>
        /// On every pointer release, the highlight is hidden and moved back under the hidden root,
        /// so it does not stay in a dock section after a drag ends.
        /// </summary>
        public DockHighlight Init()
        {
            InputHandler.OnPointerUp += () =>
            {
                SetHighlightActive(false);
                SetParent(HiddenRoot);
            };
            
            return this;
        }

        /// <summary>
        /// Sets the static colours used by every highlight: valid in UiActiveSecondary and invalid
        /// in UiRed, both at 25% alpha.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _validColor = style.UiActiveSecondary.Alpha(.25f);
            _invalidColor = style.UiRed.Alpha(.25f);
        }

        public static void SetHighlightActive(bool active)
        {
            // `!_rectTr` uses Unity's object test, so it is also true when the highlight was
            // destroyed.
            if (!_rectTr && !active) return; // Avoid initialization
            
            RectTr.gameObject.SetActive(active);
        }

        public static void SetParent(RectTransform parent) => RectTr?.SetParent(parent);
        
        /// <summary>
        /// Hides the highlight and stops when the validation is inactive. Otherwise it parents the
        /// highlight into the target section, colours it by validity, and shapes it from Alignment.
        /// </summary>
        public static void SetHighlight(DockValidation dockValidation)
        {
            SetHighlightActive(dockValidation.IsActive);
            if (!dockValidation.IsActive) return;
            
            SetParent(dockValidation.Section);
            // Sorting order 2 with override sorting draws the highlight above the section's
            // content.
            _canvas.overrideSorting = true;
            _canvas.sortingOrder = 2;
            _boxImage.color = dockValidation.IsValid ? _validColor : _invalidColor;
            _triangleImage.color = _boxImage.color;
            RectTr.ResetOffset();
            RectTr.eulerAngles = Vector3.zero;
            
            // Only one of the two images shows at a time: the box for None and the four sides, the
            // triangle for the four corners.
            bool isCorner = dockValidation.Alignment.IsCorner();
            _boxImage.enabled = !isCorner;
            _triangleImage.enabled = isCorner;
            
            if (!isCorner)
            {
                switch (dockValidation.Alignment)
                {
                    case CornerAlignment.None:
                        RectTr.Stretch();
                        return;
                    // Each side anchors to one edge of the section and makes a strip
                    // DockSpaceVisuals (15) units thick. For Top, the anchors are (0,1)-(1,1) and
                    // offsetMin.y is -15, giving a full-width strip 15 units down from the top
                    // edge.
                    case CornerAlignment.Top:
                        RectTr.anchorMin = new Vector2(0, 1);
                        RectTr.anchorMax = Vector2.one;
                        RectTr.offsetMin = new Vector2(0, -DockSpaceVisuals);
                        break;
                    case CornerAlignment.Left:
                        RectTr.anchorMin = Vector2.zero;
                        RectTr.anchorMax = new Vector2(0, 1);
                        RectTr.offsetMax = new Vector2(DockSpaceVisuals, 0);
                        break;
                    case CornerAlignment.Right:
                        RectTr.anchorMin = new Vector2(1, 0);
                        RectTr.anchorMax = Vector2.one;
                        RectTr.offsetMin = new Vector2(-DockSpaceVisuals, 0);
                        break;
                    case CornerAlignment.Bottom:
                        RectTr.anchorMin = Vector2.zero;
                        RectTr.anchorMax = new Vector2(1, 0);
                        RectTr.offsetMax = new Vector2(0, DockSpaceVisuals);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                Vector2 pivot;
                
                var triangleTr = _triangleImage.rectTransform;
                
                switch (dockValidation.Alignment)
                {
                    // Each corner rotates the triangle to face its corner and puts the pivot and
                    // anchors on that corner. For TopRight, pivot and anchors are (1,1), the
                    // triangle turns 90°, and the 100×100 box fills the section's top-right
                    // square.
                    case CornerAlignment.TopLeft:
                        triangleTr.eulerAngles = Vector3.forward * 180;
                        pivot = Vector2.up;
                        break;
                    case CornerAlignment.TopRight:
                        triangleTr.eulerAngles = Vector3.forward * 90;
                        pivot = Vector2.one;
                        break;
                    case CornerAlignment.BottomLeft:
                        triangleTr.eulerAngles = Vector3.forward * 270;
                        pivot = Vector2.zero;
                        break;
                    case CornerAlignment.BottomRight:
                        triangleTr.eulerAngles = Vector3.forward * 0;
                        pivot = Vector2.right;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(dockValidation.Alignment), dockValidation.Alignment, null);
                }

                RectTr.pivot = pivot;
                RectTr.SetAnchors(pivot);
                RectTr.ResetOffset();
                RectTr.anchoredPosition = Vector2.zero;
                RectTr.sizeDelta = Vector2.one * 100;
            }
        }

        /// <summary>
        /// Highlights a widget dock position on the main canvas's empty-space block. Every
        /// alignment except None is shown as valid, and None hides the highlight through
        /// SetHighlight's early return.
        /// </summary>
        public static void SetWidgetHighlight(CornerAlignment alignment)
        {
            bool active = alignment != CornerAlignment.None;
            
            SetHighlight(new DockValidation
            {
                IsActive = active,
                IsValid = active,
                Alignment = alignment,
                Section = MainCanvas.UiEmptySpace 
            });
        }
    }

    /// <summary>
    /// Describes a proposed dock: whether to show it, whether it is allowed, which edge or corner
    /// it uses, and which block it targets.
    /// </summary>
    public struct DockValidation
    {
        public bool IsActive;
        public bool IsValid;
        public CornerAlignment Alignment;
        public UiBlock Section;

        /// <summary>
        /// Only IsActive is set, so SetHighlight hides the highlight and reads no other field.
        /// </summary>
        public static readonly DockValidation None = new()
        {
            IsActive = false
        };
    }
    
    /// <summary>
    /// Marks the object as dragged from pointer-down until the next pointer release anywhere, which
    /// InputHandler reports, and raises start and stop callbacks as IsDragged changes.
    /// </summary>
    public class DragHandler : MonoBehaviour, IPointerDownHandler
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        public readonly BoolWatchable IsDragged = new();
        
        public Action OnDragStart;
        public Action OnDragStop;
        
        [UsedImplicitly]
        private void Start()
        {
            SetBaseEvents();
        }

        /// <summary>
        /// Subscribed once in Start. OnDragStart and OnDragStop are invoked from IsDragged's change
        /// event, so setting the value is the only way to raise them.
        /// </summary>
        private void SetBaseEvents()
        {
            IsDragged.OnChanged += isDragged =>
            {
                if (isDragged) OnDragStart?.Invoke();
                else OnDragStop?.Invoke();
            };
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            IsDragged.Value = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnGrabbed();
        }

        /// <summary>
        /// The release is watched through InputHandler instead of this object's own pointer-up, so
        /// a drop is caught even when the pointer is released outside the element.
        /// </summary>
        private void OnGrabbed()
        {
            IsDragged.Value = true;
            InputHandler.Instance.SubscribeNextPointerRelease(OnDropped);
        }

        private void OnDropped()
        {
            IsDragged.Value = false;
        }
    }
    
    /// <summary>
    /// One row of a coordinate table: latitude and longitude fields for a map point, a delete
    /// button shown on hover, and a two-way link to the point.
    /// </summary>
    public class GeoPositionInput : TableViewRow<MapTools.GeoPoint>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMP_InputField _latInputField;
        [SerializeField] private TMP_InputField _longInputField;
        [Space]
        [SerializeField] private Button _deleteButton;
        [SerializeField] private FadeableElement _deleteButtonFader;

        private MapTools.GeoPoint _geoPoint = null;
        private DecimalInputValidation _inputValidation;
        
        private bool _hasHoverEffect;
        private Color _backgroundColor;

        private bool _focusingLongitudeInput => _longInputField.isFocused;
        private bool _focusingLatitudeInput => _latInputField.isFocused;

        public Mapbox.Utils.Vector2d GeoPosition => _geoPoint.GeoPosition;
        
        private Image Background => GetComponent<Image>();

        private bool _baseInited;

        /// <summary>
        /// Guarded so the delete listener is added once, even when Init is called again to reuse
        /// the row for another point.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInited)
                return;
            _baseInited = true;

            // Delete goes through the main canvas's warning popup anchored at the button, which
            // receives DeletePoint as its action.
            _deleteButton.onClick.AddListener(() =>
            {
                UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(_deleteButton.RectTr(), DeletePoint, "Delete", "Cancel", "", 125);
            });
        }

        /// <summary>
        /// Can be called again on the same row. The onEndEdit listeners are removed before new ones
        /// are added, so edits do not fire stacked handlers.
        /// </summary>
        public override void Init(MapTools.GeoPoint geoPoint)
        {

            BaseInit();
            
            _deleteButtonFader.HideImmediate();

            _inputValidation = new DecimalInputValidation(7);

            var inputFields = new[] { _latInputField, _longInputField };
            foreach (var field in inputFields)
            {
                // A TMP character limit of 0 means no limit.
                field.characterLimit = 0;
                field.onEndEdit.RemoveAllListeners();
                // Each foreach iteration has its own `field` variable, so each listener reformats
                // the field it was added to.
                field.onEndEdit.AddListener(_ =>  ReformatInputField(field));
            }

            SubscribePoint(geoPoint);

            SetInputFields();

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        private void OnFormatChanged(int index)
        {
            SetInputFields();
        }

        /// <summary>
        /// Unhooks the previous point's update handler and its link back to this row before hooking
        /// the new point. A null argument only detaches.
        /// </summary>
        private void SubscribePoint(MapTools.GeoPoint geoPoint)
        {
            if (_geoPoint != null)
            {
                _geoPoint.OnPositionUpdate -= SetInputFields;
                _geoPoint.AssignInput(null);
            }

            if (geoPoint != null)
            {
                geoPoint.OnPositionUpdate += SetInputFields;
                geoPoint.AssignInput(this);
            }
            
            _geoPoint = geoPoint;
        }

        public override void SetTheme(IUiStyle style)
        {
            var inputFields = new[] { _latInputField, _longInputField };
            foreach (var field in inputFields)
            {
                field.textComponent.StyleText();
                field.selectionColor = style.UiActivePrimary;
            }
            
            // Keeps the hover colour in a field so SetHoverEffect can reuse it, and reapplies it
            // now if the row is hovered.
            _backgroundColor = style.UiActivePrimary.Alpha(.25f);
            Background.color = _hasHoverEffect ? _backgroundColor : Color.clear;

            _deleteButton.SetSelectableColors(SelectableStyle.Icon);
        }

        /// <summary>
        /// Does nothing while either field has focus, so position updates from the map do not
        /// overwrite text the user is typing. Position x is latitude and y is longitude.
        /// </summary>
        private void SetInputFields()
        {
            if (_latInputField.isFocused || _longInputField.isFocused)
                return;

            var geoPos = _geoPoint.GeoPosition;
            _latInputField.text = geoPos.x.Format(GlobeAxis.Latitude, PolygonEditView.PolygonEditViewTaskbar.CurrentCoordinateFormat, CoordinateConversions.NFI);
            _longInputField.text = geoPos.y.Format(GlobeAxis.Longitude, PolygonEditView.PolygonEditViewTaskbar.CurrentCoordinateFormat, CoordinateConversions.NFI);
        }

        /// <summary>
        /// Parses degrees, minutes and seconds separated by spaces or °, ' and " marks, with an
        /// optional trailing hemisphere token. For example, 12°30'36" S splits into 12, 30, 36, S,
        /// giving 12 + 30/60 + 36/3600 = 12.51; S on latitude then makes it -12.51. Any parse
        /// exception returns false.
        /// </summary>
        private bool TryParseSexagesimal(string input, GlobeAxis axis, out double decimalDegrees)
        {
            decimalDegrees = 0;
            try
            {
                // Remove symbols and split
                input = input.Replace("°", " ").Replace("'", " ").Replace("\"", " ");
                var parts = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) return false;

                double deg = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                double min = parts.Length > 1 ? double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0;
                double sec = parts.Length > 2 ? double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture) : 0;
                decimalDegrees = Math.Abs(deg) + min / 60.0 + sec / 3600.0;
                // Math.Abs above drops the degree sign so minutes and seconds add to the size of
                // the value. The sign is then restored from the text, so -12 30 gives -12.5.
                if (parts[0].StartsWith("-")) decimalDegrees = -decimalDegrees;

                // Handle S/W (negative) and N/E (positive)
                string hemisphere = parts[parts.Length - 1].ToUpperInvariant();
                if (hemisphere.EndsWith("S") && axis == GlobeAxis.Latitude) decimalDegrees = -Math.Abs(decimalDegrees);
                if (hemisphere.EndsWith("N") && axis == GlobeAxis.Latitude) decimalDegrees = Math.Abs(decimalDegrees);
                if (hemisphere.EndsWith("W") && axis == GlobeAxis.Longitude) decimalDegrees = -Math.Abs(decimalDegrees);
                if (hemisphere.EndsWith("E") && axis == GlobeAxis.Longitude) decimalDegrees = Math.Abs(decimalDegrees);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs when editing of a field ends. It parses the text in the current coordinate format
        /// and writes back only the edited axis.
        /// </summary>
        private void ReformatInputField(TMP_InputField field)
        {
            // Preserve the current value of the other axis
            var geoPos = _geoPoint.GeoPosition;
            // Starts from the stored value, so text that fails to parse leaves the coordinate
            // unchanged, and the field is then rewritten with that stored value.
            double decimalDegrees = field == _latInputField ? geoPos.x : geoPos.y;

            // Commas become points, so a decimal comma is accepted: 12,5 is read as 12.5.
            string input = field.text.Replace(',', '.');

            // Try parsing according to the current format
            if (PolygonEditView.PolygonEditViewTaskbar.CurrentCoordinateFormat == CoordinateFormatting.DD)
            {
                // Accepts only a leading sign and a decimal point in invariant culture. Thousands
                // separators and exponents fail, and the old value is kept.
                if (double.TryParse(input, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out double result))
                    decimalDegrees = result;
            }
            else // Sexagesimal
            {
                if (TryParseSexagesimal(input, field == _latInputField ? GlobeAxis.Latitude : GlobeAxis.Longitude, out double result))
                    decimalDegrees = result;
            }

            // Set the new geo position for the edited axis only
            if (field == _latInputField)
                _geoPoint.SetGeoPosition(new Mapbox.Utils.Vector2d(decimalDegrees, geoPos.y));
            else
                _geoPoint.SetGeoPosition(new Mapbox.Utils.Vector2d(geoPos.x, decimalDegrees));

            // Reformat the input field to normalized string
            field.text = decimalDegrees.Format(field == _latInputField ? GlobeAxis.Latitude : GlobeAxis.Longitude, PolygonEditView.PolygonEditViewTaskbar.CurrentCoordinateFormat, CoordinateConversions.NFI);
        }

        private void DeletePoint()
        {
            _geoPoint?.DeletePoint();
        }

        /// <summary>
        /// Detaches from the point so the point no longer calls back into, or keeps a link to, the
        /// destroyed row.
        /// </summary>
        public void OnDestroy()
        {
            if (_geoPoint)
            {
                _geoPoint.OnPositionUpdate -= SetInputFields;
            }
            SubscribePoint(null);
        }

        /// <summary>
        /// Hovering highlights both this row and its point on the map, and fades in the delete
        /// button.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            SetHoverEffect(true);
            _geoPoint.SetHoverEffect(true);
            _deleteButtonFader.SetVisible(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetHoverEffect(false);
            _geoPoint.SetHoverEffect(false);
            _deleteButtonFader.SetVisible(false);
        }

        /// <summary>
        /// Stores the hover state so a later SetTheme restores the matching background.
        /// </summary>
        public void SetHoverEffect(bool on)
        {
            _hasHoverEffect = on;
            Background.color = on ? _backgroundColor : Color.clear;
        }

        public void SetCanDelete(bool canDelete)
        {
            _deleteButton.interactable = canDelete;
        }
        
        /// <summary>
        /// Rounds to 3 decimals for display, so a latitude of 12.34567 prints as 12.346.
        /// </summary>
        public override string ToString()
        {
            var geoPos = GeoPosition;
            int decimals = 3;
            return $"lat: {Math.Round(geoPos.x, decimals)}, " +
                   $"long: {Math.Round(geoPos.y, decimals)}";
        }
    }
}
