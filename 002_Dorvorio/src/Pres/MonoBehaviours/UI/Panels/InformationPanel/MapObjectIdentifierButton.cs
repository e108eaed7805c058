/*
 * Shows a map object identifier as a label with an icon, and tracks whether its map object is
 * loaded. Init binds a new identifier and drops the previous identifier's events and any map
 * object bound before. SubscribeMapObject switches between an unloaded state, where the label is
 * faded and a tooltip area is shown, and a loaded state, where hover is shared with the map
 * object, a click calls CameraManager.FocusMapObject and an options popup is available.
 * SetFitToLabel lays out the icon, label and options button for either sizing mode.
 */
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
	public class MapObjectIdentifierButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private Image _dataTypeIcon;
		[SerializeField] private TextMeshProUGUI _label;
		[SerializeField] private ClickHandler _labelClickHandler;
		[SerializeField] private MapObjectActionLayout _actionLayout;
		[SerializeField] private Button _optionsButton;
		[SerializeField] private EventTrigger _optionsTrigger;
		[SerializeField, Space] private ContentSizeFitter _labelFitter;
		[SerializeField] private ContentSizeFitter _outerFitter;
		[SerializeField] private HorizontalLayoutGroup _outerLayoutGroup;
		[SerializeField, Space] private Image _linkIndicator;
		[SerializeField] private RectTransform _contentArea;
		private MapObjectIdentifier _mapObjectIdentifier;
		
		private readonly DelayedBool _showOptionsLayout = new DelayedBool(0f, .2f, false);
		private Color _linkIdleColor;
		private Color _linkHoveredColor;

		private TooltipState _tooltip;
		private MapObject _subscribedMapObject;
		private bool _fitToLabel;
		private RectTransform _rectTr;
		public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

		/// <summary>
		/// Creates the "not loaded" tooltip on the content area only on the first call; later Inits
		/// just change its text.
		/// </summary>
		private void InitBase()
		{
			if (_tooltip != null)
				return;
				
			_tooltip = TooltipState.PointToRectTransform("Not loaded",
				_contentArea, Alignment.Top);
			_contentArea.SetTooltip(_tooltip);
		}
		
		public void Init(MapObjectIdentifier identifier, bool fitToLabel = false)
		{
			InitBase();
			
			SetFitToLabel(fitToLabel);
			
			_label.text = identifier.NameRef;
			_dataTypeIcon.sprite = identifier.Sprite;
			
			_tooltip.Text = $"{identifier.NameRef} isn't loaded.";
			
			// Clears the handlers of the previously bound map object before the identifier's
			// events are swapped.
			SubscribeMapObject(null);
			
			if (_mapObjectIdentifier != null)
			{
				_mapObjectIdentifier.OnReferenceAdded -= SubscribeMapObject;
				_mapObjectIdentifier.OnReferenceRemoved -= ClearSubscribedMapObject;
			}
			
			if (identifier != null)
			{
				identifier.CallOnReferenceAdded(SubscribeMapObject);
				identifier.OnReferenceRemoved += ClearSubscribedMapObject;
			}

			_mapObjectIdentifier = identifier;
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}
		
		public void SetTheme(IUiStyle style)
		{
			_label.StyleTextKeepAlpha(TextType.Regular);
			
			_dataTypeIcon.color = style.IconColor;
			_actionLayout.SetTheme(style);
			
			_linkIdleColor = style.UiMediumDark;
			// The hovered colour is the idle colour moved 20% toward the active primary colour.
			_linkHoveredColor = Color.Lerp(_linkIdleColor, style.UiActivePrimary, .2f);
			RefreshLinkIndicatorHovered();
			
			_optionsButton.StyleButton(style, SelectableStyle.Icon);
		}

		private void ClearSubscribedMapObject()
		{
			SubscribeMapObject(null);
		}

		private void SubscribeMapObject(MapObject mapObject)
		{
			if (_subscribedMapObject != null)
			{
				_subscribedMapObject.IsHovered.OnValueChanged -= RefreshLinkIndicatorHovered;
				
				// The label handler's callbacks are assigned, not added, so setting them to null
				// fully detaches them from the old map object.
				_labelClickHandler.IsHovered.OnChanged = null;
				_labelClickHandler.IsHovered.OnValueChanged = null;
				_labelClickHandler.OnClick = null;
			}
			if (mapObject != null)
			{
				mapObject.IsHovered.OnValueChanged += RefreshLinkIndicatorHovered;
				
				// Hovering the label sets the map object's hovered flag, which fires
				// RefreshLinkIndicatorHovered through the subscription above. The label handler
				// also calls it directly.
				_labelClickHandler.IsHovered.OnChanged = mapObject.IsHovered.Set;
				_labelClickHandler.IsHovered.OnValueChanged = RefreshLinkIndicatorHovered;
				_labelClickHandler.OnClick = () => CameraManager.Instance.FocusMapObject(mapObject);
				
				_dataTypeIcon.sprite = mapObject.Sprite;
			}
			
			_subscribedMapObject = mapObject;
			
			var isLoaded = mapObject != null;
			
			_label.SetAlpha(isLoaded ? 1 : .5f);
			
			_optionsButton.gameObject.SetActive(isLoaded);
			_contentArea.EnsureComponent<TooltipHoverElement>().enabled = !isLoaded;
			_contentArea.gameObject.SetActive(!isLoaded);

			if (isLoaded)
			{
				var optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();

				// The options view model is built from this map object when the trigger fires, not
				// now.
				optionsPopup.AddTrigger(_optionsTrigger, () =>
				{
					var optionsVm = mapObject.GetOptions(true, optionsPopup.RectTr);
					optionsPopup.Init(optionsVm, Alignment.Right, 130);
				});
			}

			// Layout depends on whether the options button is active, which this method just
			// changed, so it is reapplied with the stored mode.
			RefreshFitToLabel();
		}

		private void RefreshLinkIndicatorHovered()
		{
			// Uses the hovered colour only while a map object is bound and reports being hovered;
			// the change fades over 0.2 seconds.
			var targetColor = _subscribedMapObject != null
			                  && _subscribedMapObject.IsHovered
				? _linkHoveredColor
				: _linkIdleColor;
			
			_linkIndicator.DOColor(targetColor, .2f);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			_showOptionsLayout.Set(true, true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_showOptionsLayout.Set(false, true);
		}

		private void RefreshFitToLabel() => SetFitToLabel(_fitToLabel);
		private void SetFitToLabel(bool fitToLabel)
		{
			_fitToLabel = fitToLabel;
			
			// The icon is pinned 4 units in from the left centre and the options button 4 units in
			// from the right centre, in both modes.
			var iconRectTr = _dataTypeIcon.rectTransform;
			iconRectTr.pivot = new Vector2(0, .5f);
			iconRectTr.SetAnchors(new Vector2(0, .5f), false);
			iconRectTr.anchoredPosition = Vector2.right * 4;
			
			var optionsRectTr = _optionsButton.RectTr();
			optionsRectTr.pivot = new Vector2(1, .5f);
			optionsRectTr.SetAnchors(new Vector2(1, .5f), false);
			optionsRectTr.anchoredPosition = Vector2.left * 4;
			
			var isOptionButtonActive = _optionsButton.gameObject.activeSelf;
			
			_labelFitter.enabled = fitToLabel;
			_outerFitter.enabled = fitToLabel;
			_outerLayoutGroup.enabled = fitToLabel;
			
			// Left padding is always 22. Right padding is 22 while the options button shows and 4
			// otherwise. Top and bottom padding are 2.
			var padding = new RectOffset(22, isOptionButtonActive ? 22 : 4, 2, 2);
			
			// Without fitting, the label is stretched over the button and inset by the padding.
			// With fitting, the fitters and the horizontal layout group size the button to the
			// label using the same padding.
			if (!fitToLabel)
			{
				var labelRectTr = _label.RectTr();
				labelRectTr.Stretch();
				labelRectTr.SetOffset(padding);
			}
			else
			{
				_outerLayoutGroup.padding = padding;
			}
			
			RectTr.RebuildLayout();
		}
	}
}
