/*
 * Builds and wires the main application UI. Init sets up the child components in order and
 * subscribes to changes in modals, taskbar hover and height, mouse-move graphics visibility,
 * camera view type and theme. It also applies the saved canvas size and ruler-frame preferences,
 * then returns the canvas. The taskbar and the modals container swap sibling positions so the
 * taskbar is drawn above or below modals, as the TaskbarOverModals watchable decides. Canvas size
 * presets map to reference-resolution multipliers, and the chosen size and scale are kept in
 * static fields and in user preferences.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.RulerFrame;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Notifications;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases {
	public class MainCanvas : MonoBehaviour {
		/// <summary>
		/// Base resolution that SetCanvasResolution multiplies by a preset scale.
		/// </summary>
		public Vector2 _referenceResolution = new Vector2(960, 720);

		/// <summary>
		/// True when the taskbar should sit above the modals; every change is handled by
		/// SetTaskbarOrder.
		/// </summary>
		public readonly BoolWatchable TaskbarOverModals = new BoolWatchable();
		/// <summary>
		/// Sibling index of the lower member of the taskbar/modals pair; the other member goes at
		/// index + 1. In Unity UI, later siblings draw on top.
		/// </summary>
		private int _backIndex = 2;

		/// <summary>
		/// Static copy of this canvas's local x scale, refreshed in
		/// OnRectTransformDimensionsChange.
		/// </summary>
		public static float CanvasScale = 1f;



		#region Root objects

		[Header("Root objects")]
		[SerializeField] private DockGroup _dockedPanelsRoot;

		[SerializeField] private RectTransform _freePanelsRoot;
		[SerializeField] private RectTransform _closedPanelsRoot;
		[SerializeField] private UiEmptySpace _uiEmptySpace;

		[Space]
		public RectTransform UiFront;

		public MainTaskbar MainTaskbar;
		public ModalsContainer ModalsContainer;
		public PopupsContainer PopupsContainer;
		public RectTransform UiBehind;

		#endregion

		public FadeableElement WidgetContainer;
		private RectTransform _rectTr;

		public DockGroup DockedPanelsRoot => _dockedPanelsRoot;
		public RectTransform FreePanelsRoot => _freePanelsRoot;
		public RectTransform ClosedPanelsRoot => _closedPanelsRoot;
		public UiEmptySpace UiEmptySpace => _uiEmptySpace;
		/// <summary>
		/// Fetched on first access and cached.
		/// </summary>
		public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

		public NotificationsLayout Notifications;

		[SerializeField] private RectTransform _innerMapContainer;
		[SerializeField] private MapRulerFrame _mapRulerFrame;

		#region Utility

		[Header("Utility")]
		public HoveredMapObjectList HoveredMapObjectList;
		public Tooltip Tooltip;
		public GameObject GraphTooltip;
		public TMP_Text HiddenTextOverlay;
		public WhereDidItGo WhereDidItGo;
		public DeleteWarning DeleteWarning;
		private DockHighlight _dockHighlight;
		public ClusterController ClusterController;
		public ToolEditIndicator ToolEditIndicator;
		public InternetConnectionMessageUi InternetConnectionMessage;
		public PopupNotification PopupNotification;
		#endregion
		
		#region Views UI overlay

		[Header("Views UI overlay")]
		public ScreenOverlay WellViewScreenOverlay;

		public PolygonEditViewUi PolygonEditView;

		#endregion

		public event Action OnScreenResize;

		private CanvasScaler _canvasScaler;
		private CanvasScaler CanvasScaler => _canvasScaler ??= GetComponent<CanvasScaler>();

		/// <summary>
		/// A new dictionary is built on every access. These are multipliers for the reference
		/// resolution: with the 960 by 720 default, Small gives 1401.6 by 1051.2 and Large gives
		/// 998.4 by 748.8.
		/// </summary>
		public Dictionary<Size, float> ResolutionScales => new Dictionary<Size, float> {
			{ Size.Small, 1.46f },
			{ Size.Medium, 1.18f },
			{ Size.Large, 1.04f }
		};
		
		/// <summary>
		/// Size last applied by SetCanvasResolution, held statically.
		/// </summary>
		public static Size CanvasSize;

		/// <summary>
		/// Order matters here. ModalsContainer is set up before its event is subscribed, and
		/// OnModalOpen(null) and OnTaskbarHeightChanged lay out the taskbar before any modal opens.
		/// _dockHighlight is created before the final SetTheme call, which themes it. The theme is
		/// applied now and again on every later ApplicationSettings.OnSetTheme.
		/// </summary>
		public MainCanvas Init() {
			_uiEmptySpace.Init();

			MainTaskbar.Init();
			HoveredMapObjectList.gameObject.SetActive(false);

			Tooltip.Init();

			DockedPanelsRoot.Init(AlignmentAxis.Horizontal);

			ClusterController.Init();

			Notifications.BaseInit();

			_mapRulerFrame.BaseInit();

			PopupNotification.Init();

			ToolEditIndicator.HideIndicator();
			InternetConnectionMessage.BaseInit();

			PolygonEditView.gameObject.SetActive(false);

			ModalsContainer.Init();
			ModalsContainer.OnOpenModalChanged += OnModalOpen;
			OnModalOpen(null);
			TaskbarOverModals.OnChanged += SetTaskbarOrder;
			MainTaskbar.IsHovered.OnValueChanged += RefreshTaskbarOrder;
			InputHandler.Instance.MouseMoveGraphicsVisible.OnValueChanged += RefreshTaskbarOrder;

			MainTaskbar.TotalTaskbarHeight.OnChanged += OnTaskbarHeightChanged;
			OnTaskbarHeightChanged(MainTaskbar.TotalTaskbarHeight);

			WhereDidItGo.gameObject.SetActive(false);
			DeleteWarning.gameObject.SetActive(false);

			HiddenTextOverlay.transform.parent.gameObject.SetActive(false);
			_dockHighlight = new DockHighlight().Init();

			var preferences = ApplicationSettings.UserPreferences;
			SetRulerFrameVisible(preferences.DisplayMapRulerFrame);
			SetRulerFrameCoordinateFormatting(preferences.MapRulerFrameFormatting);

			SetViewUi(CameraManager.Instance.CurrentViewType.Value);
			CameraManager.Instance.CurrentViewType.OnChanged += SetViewUi;

			// The saved scale is mapped back to a preset and reapplied, which rewrites the stored
			// scale to that preset's exact value. For example, a stored 1.2 becomes Medium and is
			// saved again as 1.18.
			Size size = GetCanvasSizeEstimateFromScaleFactor(preferences.CanvasScale);
			SetCanvasResolution(size);
			// Called directly so that CanvasScale is set and OnScreenResize is raised once at
			// startup; Unity sends this message only when the dimensions change.
			OnRectTransformDimensionsChange();

			ApplicationSettings.OnSetTheme += theme => { SetTheme(theme.UiStyle); };
			SetTheme(ApplicationSettings.Theme.UiStyle);

			return this;
		}

		public void SetTheme(IUiStyle style) {
			MainTaskbar.SetTheme(style);
			HoveredMapObjectList.SetTheme(style);
			Tooltip.SetTheme(style);

			GraphTooltip.GetComponent<Image>().color = style.UiDark.Alpha(0.8f);
			GraphTooltip.transform.GetChild(0).GetComponent<TMP_Text>().StyleText(TextType.Regular);
			WhereDidItGo.SetTheme(style);
			HiddenTextOverlay.transform.parent.GetComponent<Image>().color = style.UiDark.Alpha(0.5f);
			HiddenTextOverlay.color = style.UiMainFontColor;

			InternetConnectionMessage.SetTheme(style);
			DeleteWarning.SetTheme(style);
			Notifications.SetTheme(style);
			_mapRulerFrame.SetTheme(style);
			PopupNotification.SetTheme(style);
			ToolEditIndicator.SetTheme(style);
			ModalsContainer.SetTheme(style);
			PopupsContainer.SetTheme(style);
			_dockHighlight.SetTheme(style);
			PolygonEditView.SetTheme(style);
		}

		/// <summary>
		/// The Wellbore view shows its overlay and hides the widgets. The ruler frame shows only in
		/// the Map view and only when the user preference is on; this isn't saved, so switching
		/// views leaves the preference as it was.
		/// </summary>
		private void SetViewUi(ViewType view) {
			var wellbore = view == ViewType.Wellbore;
			WellViewScreenOverlay.gameObject.SetActive(wellbore);
			SetRulerFrameVisible(view == ViewType.Map && ApplicationSettings.UserPreferences.DisplayMapRulerFrame, false);
			WidgetContainer.SetVisible(wellbore == false);
		}

		[UsedImplicitly]
		private void OnRectTransformDimensionsChange() {
			OnScreenResize?.Invoke();

			CanvasScale = RectTr.localScale.x;
		}

		/// <summary>
		/// The thresholds are the preset scales: 1.46 or more is Small, 1.04 or less is Large, and
		/// anything in between, such as 1.2, is Medium.
		/// </summary>
		public Size GetCanvasSizeEstimateFromScaleFactor(float scale) {
			if (scale >= ResolutionScales[Size.Small])
				return Size.Small;
			if (scale <= ResolutionScales[Size.Large])
				return Size.Large;
			return Size.Medium;
		}

		/// <summary>
		/// Sets the scaler's reference resolution to the base times the preset and saves that
		/// multiplier as the preference. OnScreenResize is raised through
		/// InputHandler.CallNextFrame rather than at once, so listeners run after this call has
		/// returned.
		/// </summary>
		public void SetCanvasResolution(Size size) {
			CanvasSize = size;
			
			var newScale = ResolutionScales[size];
			
			var w = _referenceResolution.x * newScale;
			var h = _referenceResolution.y * newScale;

			CanvasScaler.referenceResolution = new Vector2(w, h);
			ApplicationSettings.UserPreferences.CanvasScale = newScale;
			
			InputHandler.Instance.CallNextFrame(() => {
				OnScreenResize?.Invoke();
			}, 1);
		}

		/// <summary>
		/// Lowers the top edge of the free panels' parent by the taskbar height and sizes the
		/// taskbar to match; a height of 40 gives offsetMax (0, -40). The modals container gets the
		/// same inset only while an open modal asks for TaskbarSettings.Above; otherwise it spans
		/// the full height.
		/// </summary>
		private void OnTaskbarHeightChanged(float height) {
			FreePanelsRoot.parent.RectTr().offsetMax = Vector2.down * height;
			MainTaskbar.RectTr.sizeDelta = Vector2.up * height;
			
			var modalsVisible = ModalsContainer.HasOpenModal &&
				ModalsContainer.CurrentOpenModal.Taskbar == ModalBase.TaskbarSettings.Above;
			ModalsContainer.RectTr.offsetMax = Vector2.down * (modalsVisible ? height : 0);
		}

		/// <summary>
		/// Runs on every change of the open modal. Offsets are recomputed first because they depend
		/// on the new modal's taskbar setting. With no modal, the taskbar is shown and reordered.
		/// OverlayOnMouseMove lets RefreshTaskbarOrder raise the taskbar while mouse-move graphics
		/// are visible, and any other setting value throws.
		/// </summary>
		private void OnModalOpen(ModalBase modal) {
			OnTaskbarHeightChanged(MainTaskbar.TotalTaskbarHeight);

			if (modal == null) {
				TaskbarOverModals.Value = false;
				ResetTaskbar();
				return;
			}

			switch (modal.Taskbar) {
				case ModalBase.TaskbarSettings.Default:
				case ModalBase.TaskbarSettings.Above:
					_orderTaskbarOnMouseMove = false;
					TaskbarOverModals.Value = false;
					break;
				case ModalBase.TaskbarSettings.OverlayOnMouseMove:
					_orderTaskbarOnMouseMove = true;
					TaskbarOverModals.Value = false;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void ResetTaskbarOrder() {
			_orderTaskbarOnMouseMove = false;
			TaskbarOverModals.Value = false;
			RefreshTaskbarOrder();
		}

		/// <summary>
		/// To raise the taskbar, it fades in from hidden and moves above the modals. To lower it
		/// under a modal that isn't Above, it fades out first and is reordered in the fade
		/// callback. That callback checks TaskbarOverModals again in case the taskbar was raised in
		/// the meantime. In every other case the order changes at once.
		/// </summary>
		private void SetTaskbarOrder(bool taskbarOverModals) {
			if (taskbarOverModals) {
				MainTaskbar.Fader.HideImmediate();
				MainTaskbar.Fader.SetVisible(true);

				ModalsContainer.RectTr.SetSiblingIndex(_backIndex);
				MainTaskbar.RectTr.SetSiblingIndex(_backIndex + 1);
			}
			else {
				if (ModalsContainer.HasOpenModal &&
					ModalsContainer.CurrentOpenModal.Taskbar != ModalBase.TaskbarSettings.Above) {
					MainTaskbar.Fader.SetVisible(false, () => {
						if (TaskbarOverModals.Value) return;
						
						MainTaskbar.RectTr.SetSiblingIndex(_backIndex);
						ModalsContainer.RectTr.SetSiblingIndex(_backIndex + 1);
					});
				}
				else {
					MainTaskbar.RectTr.SetSiblingIndex(_backIndex);
					ModalsContainer.RectTr.SetSiblingIndex(_backIndex + 1);
				}
			}
		}

		private void ResetTaskbar() {
			MainTaskbar.Fader.ShowImmediate();

			ResetTaskbarOrder();
		}

		private bool _orderTaskbarOnMouseMove;

		/// <summary>
		/// The taskbar goes above modals when it is hovered, or when the open modal allows overlay
		/// on mouse move and mouse-move graphics are visible. For example, such a modal with a
		/// still mouse and no hover gives false.
		/// </summary>
		private void RefreshTaskbarOrder() {
			TaskbarOverModals.Value = (_orderTaskbarOnMouseMove &&
									   InputHandler.Instance.MouseMoveGraphicsVisible) ||
									  MainTaskbar.IsHovered.Value;
		}

		public void SetRulerFrameVisible(bool visible) => SetRulerFrameVisible(visible, true);

		private bool _rulerFrameActive;

		/// <summary>
		/// A visible frame insets the inner map container by MapRulerFrame.RulerSize on both axes;
		/// a hidden frame sets the inset to zero. The preference is written only when saveToPrefs
		/// is true.
		/// </summary>
		public void SetRulerFrameVisible(bool visible, bool saveToPrefs) {
			_rulerFrameActive = visible;
			
			_innerMapContainer.SetOffset(
				visible ? Vector2.one * MapRulerFrame.RulerSize : Vector2.zero);

			_mapRulerFrame.gameObject.SetActive(visible);

			if (saveToPrefs) {
				ApplicationSettings.UserPreferences.DisplayMapRulerFrame = visible;
			}
		}

		/// <summary>
		/// Applies the format to the frame and stores it as the user preference.
		/// </summary>
		public void SetRulerFrameCoordinateFormatting(CoordinateFormatting formatting) {
			_mapRulerFrame.SetCoordinateFormatting(formatting);
			ApplicationSettings.UserPreferences.MapRulerFrameFormatting = formatting;
		}

		/// <summary>
		/// Reads the frame's own active flag, so it reflects view switches as well as the
		/// preference.
		/// </summary>
		public bool MapRulerFrameOn => _mapRulerFrame.gameObject.activeSelf;
	}
}
