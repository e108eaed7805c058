/*
 * Builds and runs the settings panel for one line tool object, along with a set of world-space
 * control buttons under the tool's label. InitSettingsPanel must be called first: it names the
 * panel, builds the content, wires events and the label hover triggers, hides the controls, closes
 * the panel, sizes it and applies the theme. Hovering the label or the controls shows them.
 * Leaving starts a 0.5 s coroutine hosted on InputHandler that fades them out unless the pointer
 * is over the controls, which is tracked in _ctrlIsHovered. SetOpen passes each real change of
 * open state to the callback given at init, and AddGeoPointsLayout can append a latitude and
 * longitude section later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Startup;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    /// <summary>
    /// Settings panel for line tool objects.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ToolSettingsPanel : UiPanel
    {
        /// <summary>
        /// The LineToolObject for which the panel is created.
        /// </summary>
        public LineToolObjectBase LineToolObject { get; private set; }

        /// <summary>
        /// Name input field.
        /// </summary>
        public TMP_InputField NameInput { get; private set; }
        
        /// <summary>
        /// Button for deleting the tool object.
        /// </summary>
        public Button DeleteButton { get; private set; }

        /// <summary>
        /// Button for saving the tool object to the cloud.
        /// </summary>
        public Button SaveButton { get; private set; }

        /// <summary>
        /// Null until AddGeoPointsLayout runs, which is why SetTheme checks it before styling.
        /// </summary>
        public GeoPointsLayout GeoPointsLayout { get; private set; }
        /// <summary>
        /// Labels restyled on every theme change, keeping their current font size.
        /// </summary>
        public readonly List<TMP_Text> InputLabels = new List<TMP_Text>();

        /// <summary>
        /// Instantiated under the tool's label. Child 0 is the drag handle and child 1 opens the
        /// panel; the root needs an Image and a CanvasGroup for theming and fading.
        /// </summary>
        public GameObject WorldspaceButtons { get; private set; }

        private ScrollRect _scrollRect;
        public RectTransform Content  { get; private set; }

        /// <summary>
        /// Invoked when the panel is opened or closed.
        /// </summary>
        private event Action<bool> OnSetOpen;

        /// <summary>
        /// Used when scaling the size if in ortho.
        /// <br/>
        /// Keeps it relative to the size of the points.
        /// </summary>
        private float _baseScale => new BaseOrthoScale(0.0035f).Value;
        
        /// <summary>
        /// Handle of the pending hide coroutine, which is started on InputHandler's object rather
        /// than on this panel.
        /// </summary>
        private Coroutine _ctrlHideTimer;
        /// <summary>
        /// True while the pointer is over the control buttons; it blocks ShowControllers(false)
        /// from hiding them.
        /// </summary>
        private bool _ctrlIsHovered;

        protected override string InitialPanelName => "Tool settings";

        /// <summary>
        /// Min size of the panel.
        /// </summary>
        public override Vector2 MinimumSize => new Vector2(200, 400);
        
        /// <summary>
        /// Set to false so that it doesn't destroy when closed.
        /// </summary>
        public override bool DestroyOnClose => false;

        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Ignore;

        /// <summary>
        /// Initializes the panel.
        /// </summary>
        /// <param name="lineToolObject"> The line tool object</param>
        /// <param name="onSetOpen"> Invoked when the panel is opened or closed</param>
        public void InitSettingsPanel(LineToolObjectBase lineToolObject, Action<bool> onSetOpen)
        {
            // The panel title is copied once here; later edits through NameInput write only to the
            // tool's Name.
            PanelName.Value = lineToolObject.Name.Value;
            GetComponent<UiPanel>().InitUiPanel();
            
            // Must be set before SetContent and SetEvents, which read its Label and Name.
            LineToolObject = lineToolObject;
            
            transform.localPosition.SetY(0.1f);
            
            gameObject.layer = ToolsManager.ToolsGameObjectLayer;
            
            // SetContent creates NameInput and DeleteButton, which SetEvents then subscribes to,
            // so the order matters.
            SetContent();
            SetEvents();
            
            // A GraphicRaycaster on the label lets its graphics receive pointer events, which the
            // EventTrigger added next depends on.
            LineToolObject.Label.gameObject.AddComponent<GraphicRaycaster>();
            
            var ctrlButtonsTrigger = LineToolObject.Label.gameObject.AddComponent<EventTrigger>();
            ctrlButtonsTrigger.SetTriggerEvent(EventTriggerType.PointerEnter, () =>
            {
                ShowControllers(true);
            });
            // Leaving the label starts the timer instead of hiding at once, giving the pointer 0.5
            // s to reach the buttons, whose hover-enter stops the timer.
            ctrlButtonsTrigger.SetTriggerEvent(EventTriggerType.PointerExit, StartHideTimer);
            
            ShowControllers(false);

            OnDestroying += RemoveListeners;
            OnSetOpen += onSetOpen;
            
            // The panel starts closed; because DestroyOnClose is false it stays alive for the
            // details button to reopen.
            Close();
            
            GetComponent<UiPanel>().SetAutoPositionAndSize();
            
            SetLinearSize(Alignment.Left, Width);
            SetLinearSize(Alignment.Bottom, Height);

            // Subscribes for later theme changes, then applies the current style immediately.
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetContent()
        {
            WorldspaceButtons = Instantiate(UiManager.Instance.UiContainer.ToolsWorldspaceButtonsPrefab,
                LineToolObject.Label.transform);
            var ctrlButtonsTrigger = WorldspaceButtons.AddComponent<EventTrigger>();

            ctrlButtonsTrigger.SetTriggerEvent(EventTriggerType.PointerEnter, OnCtrlHoverEnter);
            ctrlButtonsTrigger.SetTriggerEvent(EventTriggerType.PointerExit, OnCtrlHoverExit);
            
            var detailsButton = WorldspaceButtons.transform.GetChild(1).GetComponent<Button>();
            
            detailsButton.gameObject.AddComponent<EventTrigger>();

            // Opens through this class's SetOpen so the OnSetOpen callback fires.
            detailsButton.onClick.AddListener(() => SetOpen(true));
            
            var dragTrigger = WorldspaceButtons.transform.GetChild(0).GetComponent<Button>().gameObject.AddComponent<EventTrigger>();
            // Repositioning stays active from pointer-down to pointer-up on the drag handle.
            dragTrigger.SetTriggerEvent(EventTriggerType.PointerDown, () =>
            {
                LineToolObject.SetRepositioningActive(true);
            });
            dragTrigger.SetTriggerEvent(EventTriggerType.PointerUp, () =>
            {
                LineToolObject.SetRepositioningActive(false);
            });

            Content = ContentBlock;

            // Lays the content out vertically with 8 units of padding and spacing; forced height
            // expansion lets the children's layout elements share the height.
            var listLayout = Content.gameObject.AddComponent<VerticalLayoutGroup>();
            listLayout.padding = new RectOffset(8, 8, 8, 8);
            listLayout.spacing = 8;
            listLayout.childControlHeight = true;
            listLayout.childForceExpandHeight = true;
            
            var inputField = Instantiate(UiManager.Instance.UiContainer.LabeledInputFieldTmp, Content);
            inputField.RectTr().SetLayoutElement(minHeight: 40, flexibleHeight: 40);
            inputField.Label = "Set name";

            NameInput = inputField.InputFieldTmp;
            NameInput.text = LineToolObject.Name.Value;
            
            // A 2x2 texture is used as the button sprite; SetTheme then assigns the delete icon on
            // child 0.
            DeleteButton = UiSetupProvider.NewButtonObject("Discard", Content, new Texture2D(2, 2).GetSprite(), "Discard");
            DeleteButton.RectTr().SetLayoutElement(24, 24, 24, 24);

            SaveButton =
                UiSetupProvider.NewButtonObject("Save to cloud", Content, new Texture2D(2, 2).GetSprite(), "Save to cloud");
            SaveButton.RectTr().SetLayoutElement(24, 24, 24, 24);
            
            NameInput.transform.SetAsLastSibling();
            // Moving each to the end in turn leaves the name input, then save, then discard as the
            // last children.
            SaveButton.transform.SetAsLastSibling();
            DeleteButton.transform.SetAsLastSibling();
        }

        private void SetEvents()
        {
            // Each keystroke writes straight into the tool's Name.
            NameInput.onValueChanged.AddListener(LineToolObject.Name.Set);
            
            DeleteButton.onClick.AddListener(() =>
            {
                // The tool is deleted only if the warning modal is confirmed; DeleteTool is passed
                // as the confirm action.
                UiManager.Instance.Modals.GetModal<WarningModal>().SetWarning($"Are you sure you want to delete '{LineToolObject.Name}'?", LineToolObject.DeleteTool);
            });
        }

        private void SetTheme(IUiStyle style)
        {
            Header.SetIcon(style.UiIcons.SettingsPrimary);
            
            NameInput.StyleInputField(style);
            
            // Both buttons are expected to have an icon Image at child 0 and a legacy Text at
            // child 1.
            DeleteButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.Delete;
            DeleteButton.SetSelectableColors(SelectableStyle.Standard);
            DeleteButton.transform.GetChild(1).GetComponent<Text>().StyleTextKeepSize();
            
            SaveButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.Save;
            SaveButton.SetSelectableColors(SelectableStyle.Standard);
            SaveButton.transform.GetChild(1).GetComponent<Text>().StyleTextKeepSize();

            if (GeoPointsLayout)
            {
                GeoPointsLayout.SetTheme(style);
                
                var img = GeoPointsLayout.GetComponent<Image>();
                img.sprite = style.UiElements.ScrollListBackground;
                img.color = style.UiLight;
            }
            
            foreach (var label in InputLabels)
                label.StyleTextCustomSize((int) label.fontSize);

            // The control strip gets a half-transparent dark background, and every child must have
            // a Button.
            WorldspaceButtons.GetComponent<Image>().color = style.UiDark.Alpha(0.5f);
            foreach (Transform child in WorldspaceButtons.transform)
                child.GetComponent<Button>().SetSelectableColors(SelectableStyle.Icon);
        }

        public void AddGeoPointsLayout()
        {
            var labels = UiSetupProvider.NewRectTransformObject("GeoLabels", Content);
            labels.SetLayoutElement(minHeight: 10, flexibleHeight: 10);

            // A row of two TMP labels sits above the geo points layout, spread horizontally by the
            // next call.
            var latLabel = UiSetupProvider.NewTextObjectTMP("Latitude", labels,
                "Latitude").rectTransform;
            var lonLabel = UiSetupProvider.NewTextObjectTMP("Longitude", labels,
                "Longitude").rectTransform;

            UiSetupProvider.SetSimpleHorizontalLayout(new[] { latLabel, lonLabel });

            foreach (var label in new[]{latLabel, lonLabel})
                label.offsetMin = Vector2.down * -5f;
            
            InputLabels.Add(latLabel.GetComponent<TextMeshProUGUI>());
            InputLabels.Add(lonLabel.GetComponent<TextMeshProUGUI>());
            
            GeoPointsLayout = Instantiate(UiManager.Instance.UiContainer.GeoPointsLayoutPrefab, Content);
            GeoPointsLayout.EnsureComponent<Image>().type = Image.Type.Tiled;
            GeoPointsLayout.RectTr.SetLayoutElement(null, 40, null, null, null, 10000);
            // The layout is given the tool object so it can show that tool's points.
            GeoPointsLayout.Init(LineToolObject);
            
            // Reapplies the style so the new labels and layout match the current theme.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetOpen(bool open)
        {
            // Skipping an unchanged state keeps the callback from firing twice for the same open
            // or close.
            if (IsOpen == open)
                return;

            base.SetOpen(open);
            
            OnSetOpen?.Invoke(open);
        }

        /// <summary>
        /// Hides the save button.
        /// </summary>
        public void HideSaveButton()
        {
            SaveButton.gameObject.SetActive(false);
        }

        private void ShowControllers(bool show)
        {
            // Cancelling the pending hide first keeps a running timer from fading out controls
            // that were just shown.
            StopHideTimer();

            if (!show && _ctrlIsHovered)
                return;
            
            var canvasGroup = WorldspaceButtons.GetComponent<CanvasGroup>();
            canvasGroup.DOFade(show ? 1 : 0, 0.2f);
            // Interactability switches at once, while the alpha takes 0.2 s to fade.
            canvasGroup.interactable = show;
        }

        private void OnCtrlHoverEnter()
        {
            _ctrlIsHovered = true;
            
            StopHideTimer();
        }
        
        private void OnCtrlHoverExit()
        {
            _ctrlIsHovered = false;
            
            StartHideTimer();
        }
        
        /// <summary>
        /// Starts a timer that fades out the controls. Is cancelled if one control is hovered.
        /// </summary>
        public void StartHideTimer()
        {
            // Restarting cancels the previous countdown, so repeated exits always give a fresh 0.5
            // s.
            StopHideTimer();
            // Running on InputHandler's object means the timer does not depend on this panel's
            // GameObject being active.
            _ctrlHideTimer = InputHandler.Instance.StartCoroutine(HideTimer());
        }
        
        public void StopHideTimer()
        {
            if (_ctrlHideTimer != null)
                InputHandler.Instance.StopCoroutine(_ctrlHideTimer);
        }

        private IEnumerator HideTimer()
        { 
            yield return new WaitForSeconds(0.5f);
            
            ShowControllers(false);
        }
        
        /// <summary>
        /// Registered on OnDestroying; it removes the trigger from the control buttons if they
        /// still exist, and the label's trigger is left in place.
        /// </summary>
        public void RemoveListeners()
        {
            if (WorldspaceButtons)
                Destroy(WorldspaceButtons.GetComponent<EventTrigger>());
        }
    }
}
