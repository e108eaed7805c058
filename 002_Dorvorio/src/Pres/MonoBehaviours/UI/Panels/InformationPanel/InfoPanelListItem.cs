/*
 * Shows one label/value row of the information panel and turns the value into a link where it can.
 * Init decides what the value is: a JSON map object reference, a URL, or plain text. For a
 * reference, its name is shown and the object is attached through SubscribeMapObject once the
 * reference resolves. Plain text is judged by HasData, and "Not set" is shown for empty
 * placeholders. While a referenced object is not loaded, the text is faded and a tooltip explains
 * it. The link indicator behind the text is refitted a frame later whenever the text rect changes
 * size.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Tooltip = Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public class InfoPanelListItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private TextMeshProUGUI _content;
        [SerializeField] private Button _linkButton;
        [SerializeField] private Image _fadeIndicator;
        [Space]
        [SerializeField] private Image _linkIndicator;
        [SerializeField]
        private RectTransform _contentArea;
        [Header("MapObject")]
        [SerializeField] private Image _dataTypeIcon;
        [SerializeField] private Button _optionsButton;
        [SerializeField] private EventTrigger _optionsTrigger;
        [SerializeField] private MapObjectActionLayout _optionsLayout;
        /// <summary>
        /// Driven by pointer enter and exit. Its IsOn change event is hooked only while a map
        /// object is subscribed.
        /// </summary>
        private readonly DelayedBool _showOptionsLayout = new DelayedBool(0f, 0.2f, false);
        private bool _hasLink;
        private bool _validLink;
        private bool _isUrl;
        public bool HasValue { get; private set; }
        
        /// <summary>
        /// Set only when the content parsed as a map object identifier. It keeps HasValue true even
        /// if the resolved name is empty.
        /// </summary>
        private bool _hasMapObjectLink;
        /// <summary>
        /// The unparsed content, kept so the "Not set" tooltip can show what was actually received.
        /// </summary>
        private string _contentRaw;
        private MapObjectIdentifier _mapObjectIdentifier;
        /// <summary>
        /// Set by RefreshFadedIndicator and reapplied in SetTheme, so a theme change keeps the
        /// faded alpha.
        /// </summary>
        private bool _fadeContentText;
        private Color _linkIdleColor;
        private Color _linkHoveredColor;
        /// <summary>
        /// Extra width added to the measured text when sizing the link indicator.
        /// </summary>
        private const float Spacing = 4f;
        /// <summary>
        /// Should run before SetTheme, because SetTheme reads _isUrl, _hasLink and _validLink.
        /// Without a URL, the button calls onClick instead of opening a link.
        /// </summary>
        public void Init(string label, string content, Action onClick, bool hasLink, bool validLink, string url)
        {
            _contentRaw = content;
            _linkIndicator.gameObject.SetActive(false);
            _dataTypeIcon.gameObject.SetActive(false);
            _optionsLayout.gameObject.SetActive(false);
            RefreshPendingLinkVisuals();
            // The watcher refits the link indicator whenever the content rect changes size.
            // SetHasInteraction disables it for rows without any link.
            _content.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged += DirtyFitInteractionIndicator;
            // Any brace is taken as a hint of JSON. The first attempt reads it as a map object
            // identifier and shows its NameRef instead of the raw JSON.
            if (content.Contains("{"))
            {
                var json = content;
                try
                {
                    _mapObjectIdentifier = JsonConvert.DeserializeObject<MapObjectIdentifierJson>(json).ToNiceObject();
                    content = _mapObjectIdentifier.NameRef;
                    // SubscribeMapObject runs once the referenced object is available. On removal
                    // the subscription is cleared, and SubscribeMapObject re-arms it for the next
                    // add.
                    _mapObjectIdentifier.CallOnReferenceAdded(SubscribeMapObject);
                    _mapObjectIdentifier.OnReferenceRemoved = ClearSubscribedMapObject;
                    DirtyFitInteractionIndicator();
                    _hasMapObjectLink = true;
                }
                catch (Exception)
                {
                    // If this fallback parse also fails, the raw content is shown as it is.
                    try
                    {
                        // Fallback for other JSON that shows only a "Label" entry. A missing entry
                        // leaves empty text, so HasValue becomes false.
                        var jDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                        content = jDict.TryGetValue("Label", out var labelObj) ? labelObj.ToString() : string.Empty;
                    }
                    catch (Exception) { }
                }
            }
            name = label + " " + content;
            HasValue = _hasMapObjectLink || HasData(content);
            RefreshFadedIndicator();
            _label.text = label;
            _content.text = HasValue ? content : "Not set";
            // Empty rows keep the received value reachable through a hover tooltip on the content
            // area.
            if (!HasValue) SetContentTooltip(_contentRaw);
            // Triggers and listeners are cleared first, so a reused item does not keep the
            // previous row's click action.
            _linkButton.GetComponent<EventTrigger>()?.RemoveAllTriggerEvents();
            _linkButton.onClick.RemoveAllListeners();
            if (HasValue)
            {
                // Content that looks like a web address overrides the url argument.
                if (content.Contains("www") || content.Contains("http")) url = content;
            }
            _isUrl = url != String.Empty;
            if (_isUrl) _linkButton.OpenURLOnClick(url);
            else _linkButton.onClick.AddListener(() => onClick());
            _hasLink = hasLink;
            _validLink = validLink;
            _linkButton.enabled = _hasLink;
            // The link indicator appears for ordinary links, URLs and map object references alike.
            SetHasInteraction(_hasLink || _isUrl || _hasMapObjectLink);
            // URL rows swap the horizontal layout for manual placement. The label sizes to its
            // text, and the content starts 2 units after the measured label width; for example, a
            // 60-wide label puts the content's left edge at 62.
            _label.GetComponent<ContentSizeFitter>().enabled = _isUrl;
            GetComponent<HorizontalLayoutGroup>().enabled = !_isUrl;
            if (_isUrl)
            {
                var labelWidth = TextSizeMeasurer.MeasureWidth(_label, _label.text);
                _label.rectTransform.Stretch();
                _content.rectTransform.Stretch();
                _content.rectTransform.SetOffsetMinX(labelWidth + 2);
            }
        }

        /// <summary>
        /// Returns false for whitespace, invalid dates and the listed placeholders, which are
        /// compared in lower case with spaces trimmed, so " Not Set " counts as empty. Anything
        /// else counts as a value.
        /// </summary>
        private bool HasData(string value)
        {
            if (value.IsNullOrWhitespace()) return false;
            // Non-numeric values matching the slash-dash pattern are accepted here, before the
            // date check below can reject them.
            if (!float.TryParse(value, out _) && IsWellOrDisc()) return true; // is well/discovery

            if (DateTime.TryParse(value, out DateTime dateTime) && !dateTime.IsValid()) return false;
            return value.ToLower().Trim(' ') switch
            {
                "notset" => false,
                "not set" => false,
                "?" => false,
                "-" => false,
                "--" => false,
                "01/01/0001" => false,
                "12/31/9999" => false,
                _ => true
            };

            bool IsWellOrDisc() {
                // Accepts text of at least 5 characters with exactly one slash. The part before
                // the slash must be 1 to 4 digits, and the part after must contain a dash with 1
                // or 2 digits before it. For example, "15/9-19" splits into "15" and "9-19", then
                // "9" and "19", and passes; "12345/1-A" fails on the first part's length.
                if (value.Contains("/") && value.Contains("-") && value.Length >= 5) {
                string[] split;

                split = value.Split('/');
                if (split.Length != 2) return false;
                if (split[0].Length < 1 || split[0].Length > 4 || !int.TryParse(split[0], out _)) return false;
                split = split[1].Split('-');
                if (split.Length < 2) return false;
                if (split[0].Length < 1 || split[0].Length > 2 || !int.TryParse(split[0], out _)) return false;
                return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The hovered link color is the idle color moved 20 percent toward the active primary
        /// color. Invalid links get the invalid-link colors instead of link styling.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _label.StyleText();
            _label.color = style.UiBlue;
            _fadeIndicator.color = style.UiMedium.Alpha(0.5f);
            _content.fontStyle = _isUrl ? FontStyles.Underline : FontStyles.Normal;
            _dataTypeIcon.color = style.IconColor;
            _optionsLayout.SetTheme(style);
            _linkIdleColor = style.UiMediumDark;
            _linkHoveredColor = Color.Lerp(_linkIdleColor, style.UiActivePrimary, 0.2f);
            RefreshLinkIndicatorHovered();
            
            _optionsButton.StyleButton(style, SelectableStyle.Icon);
            if (_hasLink)
            {
                if(_validLink) _linkButton.StyleLink(_content, style);
                else _linkButton.SetSelectableColors(SelectableStyle.InvalidLink);
            }
            else _content.StyleText();
            _content.SetAlpha(_fadeContentText ? 0.5f : 1f);
        }
        
        /// <summary>
        /// The dimension watcher only runs while there is an indicator to fit.
        /// </summary>
        private void SetHasInteraction(bool hasInteraction)
        {
            _linkIndicator.gameObject.SetActive(hasInteraction);
            _content.GetComponent<RectTransformDimensionChangeWatcher>().enabled = hasInteraction;
            if (hasInteraction) DirtyFitInteractionIndicator();
        }

        private MapObject _subscribedMapObject;
        private ClickHandler _contentClickHandler;
        private void ClearSubscribedMapObject() => SubscribeMapObject(null);
        /// <summary>
        /// Called with the resolved object, or with null when the reference goes away. A previously
        /// subscribed object's hover handler is detached first. The click handler's events are
        /// assigned rather than added, so they are replaced too.
        /// </summary>
        private void SubscribeMapObject(MapObject mapObject)
        {
            if (_subscribedMapObject != null)
            {
                _subscribedMapObject.IsHovered.OnValueChanged -= RefreshLinkIndicatorHovered;
                _showOptionsLayout.IsOn.OnChanged -= SetMapObjectActionButtonsVisible;
            }
            if (mapObject != null)
            {
                _contentClickHandler = _content.EnsureComponent<ClickHandler>();
                // Hovering the text hovers the map object, and the object's hover change retints
                // the indicator, so hovering either one lights up the row.
                _contentClickHandler.IsHovered.OnChanged = mapObject.IsHovered.Set;
                _contentClickHandler.IsHovered.OnValueChanged = RefreshLinkIndicatorHovered;
                // Clicking the name moves the camera to the object.
                _contentClickHandler.OnClick = () => CameraManager.Instance.FocusMapObject(mapObject);
                _dataTypeIcon.sprite = mapObject.Sprite;
                mapObject.IsHovered.OnValueChanged += RefreshLinkIndicatorHovered;
                _showOptionsLayout.IsOn.OnChanged += SetMapObjectActionButtonsVisible;
                SetMapObjectActionButtonsVisible(_showOptionsLayout.IsOn);
            }
            _subscribedMapObject = mapObject;
            
            var hasMapObject = mapObject != null;
            _dataTypeIcon.gameObject.SetActive(hasMapObject);
            _optionsButton.gameObject.SetActive(hasMapObject);
            // The text gets 16 units of left and right margin while the icon and options button
            // are shown.
            _content.margin = new Vector4(hasMapObject ? 16 : 0, 0, hasMapObject ? 16 : 0, 0);
            
            if (hasMapObject)
            {
                var popup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
                // The popup content is built from the object's options only when the trigger
                // fires.
                popup.AddTrigger(_optionsTrigger, () => popup.Init(mapObject.GetOptions(true, popup.RectTr), Alignment.Right, 130));
            }
            else _mapObjectIdentifier.CallOnReferenceAdded(SubscribeMapObject);
            RefreshFadedIndicator();
            DirtyFitInteractionIndicator();
            RefreshPendingLinkVisuals();
        }

        private bool _isDestroyed;
        /// <summary>
        /// This also runs a frame late via RefreshPendingLinkVisuals, which can land after
        /// destruction. The guard stops it from touching destroyed components.
        /// </summary>
        private void RefreshFadedIndicator()
        {
            if (_isDestroyed)
            {
                Debug.LogError("Trying to call RefreshFadedIndicator after being destroyed");
                return;
            }

            // Text is faded only for map object references whose object is not attached.
            _fadeContentText = _hasMapObjectLink && _subscribedMapObject == null;
            _content.SetAlpha(_fadeContentText ? 0.5f : 1f);
            _fadeIndicator.gameObject.SetActive(!HasValue);
        }
        
        private void RefreshPendingLinkVisuals()
        {
            // A link is pending when a reference was parsed but no object is attached. The content
            // area then carries a "not loaded" tooltip.
            var isPendingLink = _mapObjectIdentifier != null && _subscribedMapObject == null;
            _contentArea.gameObject.SetActive(isPendingLink);
            if (isPendingLink) SetContentTooltip(_mapObjectIdentifier.DataType.Name() + " " + _content.text + " isn't loaded");
            InputHandler.Instance.CallNextFrame(RefreshFadedIndicator);
            DirtyFitInteractionIndicator();
        }
        
        private void RefreshLinkIndicatorHovered()
        {
            var isHovered = _subscribedMapObject != null && _subscribedMapObject.IsHovered;
            _linkIndicator.DOColor(isHovered ? _linkHoveredColor : _linkIdleColor, 0.2f);
        }
        
        /// <summary>
        /// Fitting is deferred to the next frame under a key unique to this item.
        /// </summary>
        private void DirtyFitInteractionIndicator() =>
            InputHandler.Instance.CallNextFrameId($"{gameObject.GetInstanceID()}FitInteractionIndicator", FitInteractionIndicator);
        /// <summary>
        /// The text is measured with margins zeroed, then the real margins and Spacing are added
        /// back; for example, 100 of text with margins of 16 and 16 gives 136. If overflow hides
        /// text, the rect width is used alone, with no margins or Spacing. The content area is then
        /// sized to match the indicator.
        /// </summary>
        private void FitInteractionIndicator()
        {
            
            
            var properties = _content.GetProperties();
            
            properties.Margin = Vector4.zero;
            
            var textWidth = _content.HasHiddenText()
                ? _content.rectTransform.rect.width
                : TextSizeMeasurer.MeasureWidth(properties, _content.text)
                + _content.margin.x + _content.margin.z
                + Spacing;

            _linkIndicator.rectTransform.SetDeltaWidth(textWidth);
            _contentArea.SetDeltaWidth(_linkIndicator.rectTransform.Width());
        }

        /// <summary>
        /// Activates the content area, since the tooltip is attached to it.
        /// </summary>
        private void SetContentTooltip(string text)
        {
            _contentArea.gameObject.SetActive(true);
            _contentArea.SetTooltip(Tooltip.TooltipState.PointToRectTransform(text, _contentArea, Alignment.Top));
        }

        private void SetMapObjectActionButtonsVisible(bool visible)
        {
        }
        
        public void OnPointerEnter(PointerEventData eventData) => _showOptionsLayout.Set(true, true);

        public void OnPointerExit(PointerEventData eventData) => _showOptionsLayout.Set(false, true);
        
        [UsedImplicitly]
        private void OnDestroy()
        {
            // The flag guards the deferred RefreshFadedIndicator call. The object's hover handler
            // is detached and the identifier disposed.
            _isDestroyed = true;
            if (_subscribedMapObject != null) _subscribedMapObject.IsHovered.OnValueChanged -= RefreshLinkIndicatorHovered;
            _mapObjectIdentifier?.Dispose();
        }
    }
}
