/*
 * Shows one ownership set as a draggable row: a toggle bound to the set's IsActive, a label with
 * its name, a background at half alpha when the set is off or unused, and a hover info icon whose
 * tooltip lists the related assets. BaseInit wires the toggle, fader, hover icon and theme; Init
 * binds or rebinds the row to an OwnershipSetState by moving its watcher subscriptions, after
 * which those watchers drive the visuals. A static field records which row is being dragged, so
 * other rows keep their grab area hidden while it is held.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership
{
    public class OwnershipSourceUi : MonoBehaviour, IRearrangableItem, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Shared by all rows; cleared and refilled on each tooltip build, then copied out with
        /// ToArray so the returned array does not change when the list is reused.
        /// </summary>
        private static readonly List<ILabelPair> _tooltipCache = new();
        
        public const float Height = 20f;
        private RectTransform _rectTr;
        [SerializeField] private Toggle _includeToggle;
        [SerializeField] private TMP_Text _sourceLabel;
        [SerializeField] private Image _infoIndicator;
        [SerializeField] private FadeableElement _fader;
        [SerializeField] private Image _bg;
        [SerializeField] private DragHandler _dragHandler;
        [SerializeField] private Image _grabVisualizer;
        
        /// <summary>
        /// Target of the toggle listener added in BaseInit; Init points it at the bound set's
        /// IsActive.Set, so a click writes straight into the state.
        /// </summary>
        private System.Action<bool> _onToggled;
        /// <summary>
        /// The data state the object is bound to
        /// </summary>
        private OwnershipSetState _subscribedSet;
        /// <summary>
        /// Which owner source is currently being dragged
        /// </summary>
        internal static OwnershipSourceUi _grabbedController;

        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        public Button MoveUpButton { get; }
        public Button MoveDownButton { get; }
        public DragHandler DragHandler => _dragHandler;
        
        public void BaseInit()
        {
            // Calls through the field instead of a fixed target, so rebinding in Init changes
            // where clicks go without adding listeners again.
            _includeToggle.onValueChanged.AddListener(isOn => _onToggled?.Invoke(isOn));

            _fader.HiddenAlpha = 0.5f;
            _fader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            
            _grabVisualizer.gameObject.SetActive(false);

            
            var hoverActionController = RectTr.EnsureComponent<HoverActionController>();
            
            var indicatorFader = _infoIndicator.EnsureComponent<FadeableElement>();
            indicatorFader.HideImmediate();
            // The info icon starts hidden and is then shown and hidden by the hover controller as
            // the pointer enters and leaves the row.
            hoverActionController.Init(indicatorFader.Show, 0f, indicatorFader.Hide, 0.2f);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void Init(OwnershipSetState setState)
        {
            _sourceLabel.text = setState?.Set.Name ?? string.Empty;
            
            // Unsubscribe and subscribe from the data state
            if (_subscribedSet != null)
            {
                // Without detaching here, a reused row would still repaint for its old set and its
                // toggle would still write into the old set's IsActive.
                _subscribedSet.IsActive.OnValueChanged -= SetIsActiveVisuals;
                _subscribedSet.IsUsed.OnValueChanged -= RefreshIsUsedVisuals;
                _subscribedSet.AssetsUsingSource.OnValueChanged -= RefreshTooltip;
                _onToggled -= _subscribedSet.IsActive.Set;
            }

            if (setState != null)
            {
                setState.IsActive.OnValueChanged += SetIsActiveVisuals;
                setState.IsUsed.OnValueChanged += RefreshIsUsedVisuals;
                setState.AssetsUsingSource.OnValueChanged += RefreshTooltip;
                // Plain assignment replaces any earlier handler, so only the current set receives
                // toggle changes.
                _onToggled = setState.IsActive.Set;
            }
            
            _subscribedSet = setState;
            // Paints current values right away; with a null state the toggle is left off, the row
            // faded and the tooltip removed.
            SetIsActiveVisuals();
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiDark;
            _includeToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            _sourceLabel.StyleText(TextType.Regular);
            _infoIndicator.StyleIcon(style);
            _grabVisualizer.color = Color.Lerp(style.IconColor, style.UiDark, .5f);
        }

        private void SetIsActiveVisuals()
        {
            var isActive = _subscribedSet?.IsActive ?? false;
            _includeToggle.SetIsOnWithoutNotify(isActive);
            _includeToggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();

            // Chains to RefreshIsUsedVisuals and then RefreshTooltip, so a change of IsActive also
            // updates the fade and the tooltip.
            RefreshIsUsedVisuals();
        }

        private void RefreshIsUsedVisuals()
        {
            _fader.SetVisible(GetIsUsed());

            RefreshTooltip();

            bool GetIsUsed()
            {
                if (_subscribedSet == null) return false;
                // Full opacity needs both flags; a set that is active but unused, or used but
                // switched off, shows at half alpha.
                return _subscribedSet.IsActive && _subscribedSet.IsUsed;
            }
        }

        private void RefreshTooltip()
        {
            // The icon only catches the pointer while a set is bound.
            _infoIndicator.raycastTarget = _subscribedSet != null;
            _infoIndicator.rectTransform.SetTooltip(TryGetInfoTooltip(_subscribedSet), Alignment.Top);
        }
        
        /// <summary>
        /// Different visuals while something is being dragged
        /// </summary>
        public void SetIsGrabbedVisuals(bool isGrabbed)
        {
            // Releasing any row clears the shared field, whichever row held it.
            _grabbedController = isGrabbed ? this : null;
            UpdateGrabAreaVisible();
        }
        
        public void OnReturnedToPool()
        {
            
        }

        private ILabelPair[] TryGetInfoTooltip(OwnershipSetState source)
        {
            // No state or no related assets gives null, so the icon gets no tooltip.
            if (source is not { RelatedAssets: { Length: > 0 } })
                return null;
            
            _tooltipCache.Clear();

            _tooltipCache.Add(new LabelContentPair(
                new IconLabelPair(source.Set.Name, null),
                source.IsUsed.Value ? string.Empty : "Not applied"
            ));
            _tooltipCache.Add(new LabelContentPair("Assets with ownership from this set:", $"{source.RelatedAssets.Length}"));
            _tooltipCache.Add(Separator.Line);

            // The explicit element type makes foreach cast each IMapObjectIdentifier to
            // MapObjectIdentifier.
            foreach (MapObjectIdentifier asset in source.RelatedAssets)
            {
                // AssetsUsingSource starts as null; comparing with true turns that into false, so
                // every asset then shows an empty note.
                var assetIsUsing = source.AssetsUsingSource.Value?.Contains(asset) == true;
                _tooltipCache.Add(new LabelContentPair(new MapObjectLabelPair(asset),
                    assetIsUsing ? "Uses this set" : string.Empty));
            }
            return _tooltipCache.ToArray();
        }

        private bool _isHovered;
        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            UpdateGrabAreaVisible();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            UpdateGrabAreaVisible();
        }


        private void UpdateGrabAreaVisible()
        {
            _grabVisualizer.EnsureComponent<FadeableElement>().SetVisible(GetVisible());

            bool GetVisible()
            {
                // No-one else being dragged- Show if dragged, otherwise maybe show
                if (_grabbedController == this) return true; // is being dragged
                // E.g. while row A is dragged, hovering row B leaves B's grab area hidden.
                if (_grabbedController != null) return false; // Something else is being dragged
                return _isHovered;
            }
        }
    }
}
