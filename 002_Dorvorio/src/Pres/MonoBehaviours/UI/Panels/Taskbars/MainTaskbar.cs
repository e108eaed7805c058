/*
 * Drives the top taskbar. Init connects the menu, search, canvas-size and theme radio groups, the
 * secondary taskbars and the presentation buttons to manager singletons and watchables. SetTheme
 * passes one style's colours down to every child element. TotalTaskbarHeight adds this bar's fixed
 * height to the active heights of the three secondary taskbars and is recomputed whenever any of
 * those heights changes. The user's profile image arrives later through a SessionManager callback,
 * and IsHovered follows the pointer entering and leaving the bar.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Selection;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Application;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
    public class MainTaskbar : TaskbarBase, IPointerEnterHandler, IPointerExitHandler
    {
        public Image MainTaskbarBg;
        public Image MainTaskbarBorder;
        public Image TaskbarsBg;
        public SoftShadow BgShadow;
        public RectTransform RightLayout;
        public FadeableElement Fader;

        [Header("Logo:")] public Image DorvorioLogo;

        [Header("Menu:")] public MenuBar MenuBar;
        
        [Header("Search:")]
        public TopBarSearch Search;

        [Header("Canvas scale:")] public RadioButtonGroup ResolutionSizesButtonGroup;
        
        [Header("User:")]
        public Button ProfileButton;
        public Image ProfileButtonIcon;
        public Image ProfileImageTarget;
        public Image CompanyImage;

        [Header("Presentation")]
        [SerializeField] private RectTransform _presentationButtonsContainer; 
        [SerializeField] private Button _presentationTaskbarButton;
        [SerializeField] private Button _presentationModeButton;

        [Header("Theme")]
        [SerializeField] private RadioButtonGroup _themeRadioButtons; 

        [Header("Secondary taskbars")]
        public ViewTaskbars ViewTaskbars;
        public PresentationTaskbar PresentationTaskbar;
        public SelectionTaskbar SelectionTaskbar;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _text;
        [Header("Sprites")]
        [SerializeField] private Sprite _lockedSprite;
        [SerializeField] private Sprite _unlockedSprite;
        [SerializeField] private Sprite _roundedBottomShape;

        /// <summary>
        /// A new array is built on every access. Its three entries are the bars whose heights are
        /// summed and subscribed to in Init.
        /// </summary>
        private TaskbarBase[] SecondaryTaskbars => new TaskbarBase[] { ViewTaskbars, PresentationTaskbar, SelectionTaskbar };
        public override float TaskbarHeight => 24;

        private DorvorioUserInfo _dorvorioUserInfo;
        /// <summary>
        /// For example, if only one secondary bar shows an ActiveHeight of 30, the total is 24 + 30
        /// = 54.
        /// </summary>
        public readonly FloatWatchable TotalTaskbarHeight = new FloatWatchable();
        public readonly BoolWatchable IsHovered = new BoolWatchable();
        private bool _hasUserImage;
        
        private void RefreshTotalTaskbarHeight()
        {
            TotalTaskbarHeight.Value = TaskbarHeight + SecondaryTaskbars.Select(t => t.ActiveHeight.Value).Sum();
        }
        
        public void Init()
        {
            ProfileButton.onClick.AddListener(OpenWebAdminPanel);
            // The profile image is filled in only when this callback runs, not during Init.
            SessionManager.Instance.GetUserInfo(SetUserInfo);

            MenuBar.Init();
            Search.Init();

            // The canvas-size group is set up only once UiManager reports that it is initialized,
            // because its handler reaches the main canvas through UiManager.Instance. Each button
            // index is cast straight to Size, so the button order must match that enum.
            UiManager.IsInitialized.OnTrue += () =>
            {
                ResolutionSizesButtonGroup.InspectorInit();
                // The handler is attached after Value is set, so this initial selection never
                // reaches SetCanvasResolution.
                ResolutionSizesButtonGroup.Value = (int)MainCanvas.CanvasSize;
                ResolutionSizesButtonGroup.OnValueChanged +=
                    (index) => UiManager.Instance.Canvases.MainCanvas.SetCanvasResolution((Core.Utils.Size)index);
            };

            _themeRadioButtons.InspectorInit();
            // The theme index selects an entry in MainSceneInit.Themes through
            // ActivateThemeByIndex. It is set before subscribing for the same reason as the
            // canvas-size group.
            _themeRadioButtons.Value = ApplicationSettings.Theme.Index;
            _themeRadioButtons.OnValueChanged += ActivateThemeByIndex;

            ViewTaskbars.Init();
            PresentationTaskbar.Init();
            SelectionTaskbar.InitBase();
            // The total is computed once here and then again on every secondary height change.
            RefreshTotalTaskbarHeight();
            foreach (var t in SecondaryTaskbars)
                t.ActiveHeight.OnValueChanged += RefreshTotalTaskbarHeight;

            var presMan = PresentationManager.Instance;

            _presentationTaskbarButton.onClick.AddListener(() => PresentationTaskbar.SetActive(!PresentationTaskbar.IsActive));
            _presentationModeButton.onClick.AddListener(() => presMan.PresentationModeActive.Value = !presMan.PresentationModeActive.Value);
            PresentationTaskbar.IsActive.OnValueChanged += RefreshPresentationButtons;
            presMan.PresentationModeActive.OnValueChanged += RefreshPresentationButtons;
            presMan.HasActivePresentation.OnChanged += hasActive => _presentationModeButton.interactable = hasActive;
            RefreshPresentationButtons();

            // Besides enabling or disabling the mode button, this turns presentation mode off when
            // no presentation remains. It is called once straight away so the starting state
            // matches.
            Action<bool> onHasPresentationChanged = hasPres =>
            {
                _presentationModeButton.interactable = hasPres;
                if (!hasPres)
                    presMan.PresentationModeActive.Value = false;
            };
            presMan.HasActivePresentation.OnChanged += onHasPresentationChanged;
            onHasPresentationChanged(presMan.HasActivePresentation);
        }

        public void SetTheme(IUiStyle style)
        {
            MainTaskbarBg.color = style.UiDark;
            MainTaskbarBorder.color = style.UiBorderColor;
            TaskbarsBg.color = style.UiMediumDark;
            // The shadow uses the dark colour at 20% alpha.
            BgShadow.effectColor = style.UiDark.Alpha(0.2f);

            MenuBar.SetTheme(style);
            DorvorioLogo.sprite = style.EnvironmentIcon;

            _presentationButtonsContainer.GetComponent<Graphic>().color = style.UiMedium;
            _presentationTaskbarButton.SetSelectableColors(SelectableStyle.Icon);
            _presentationModeButton.SetSelectableColors(SelectableStyle.Icon);
            _presentationTaskbarButton.GetComponent<Image>().color = style.UiMedium;
            _presentationModeButton.GetComponent<Image>().color = style.UiMedium;

            ViewTaskbars.SetTheme(style);
            PresentationTaskbar.SetTheme(style);
            SelectionTaskbar.SetTheme(style);
            Search.SetTheme(style);

            ProfileButton.SetSelectableColors(SelectableStyle.Icon, ProfileButtonIcon);

            ResolutionSizesButtonGroup.SetTheme(style);
            _themeRadioButtons.SetTheme(style);

            _text.StyleText(TextType.Regular);
        }

        private void SetUserInfo(DorvorioUserInfo userInfo)
        {
            _dorvorioUserInfo = userInfo;

            // The handler ignores its argument and rereads _dorvorioUserInfo. A new handler is
            // added on each call to SetUserInfo.
            userInfo.OnUserInfoUpdated += _ => { RefreshUserImage(); };
            RefreshUserImage();
        }

        private void RefreshUserImage()
        {
            // A null sprite shows the fallback icon and hides the image target. White keeps the
            // sprite untinted.
            var img = _dorvorioUserInfo.ProfileImage.GetSprite();
            _hasUserImage = img != null;
            ProfileButtonIcon.gameObject.SetActive(!_hasUserImage);
            ProfileImageTarget.gameObject.SetActive(_hasUserImage);
            ProfileImageTarget.sprite = img;
            ProfileImageTarget.color = Color.white;
        }

        private void SetCompanyLogo()
        {
            CompanyImage.sprite = SessionManager.Instance.CompanyLogo;
            CompanyImage.color = Color.white;
        }

        /// <summary>
        /// Opens the admin page in the browser, using the current user's tenant code as the
        /// subdomain.
        /// </summary>
        private void OpenWebAdminPanel()
            => Application.OpenURL("https://" + SessionManager.Instance.CurrentUserTenantCode + ".admin.dorvorio.example");

        private void OpenProfilePanel()
        {
            SessionManager.Instance.WebClient.GetUserProfileImage();
            MainPanels.OpenPanel<UserPanel>();
        }

        private void RefreshPresentationButtons()
        {
            // These widths are 40 normally and 70 when the presentation taskbar is open. The
            // height stays at 25.
            const float normalButtonsWidth = 52 - 12;
            const float presActiveButtonsWidth = 82 - 12;
            bool presActive = PresentationTaskbar.IsActive;
            var targetButtonsWidth = presActive ? presActiveButtonsWidth : normalButtonsWidth;

            var presentationModeFader = _presentationModeButton.EnsureComponent<FadeableElement>();
            const float presentationModeAnimSeconds = 0.2f;

            // When the taskbar opens, the container widens first and the mode button fades in only
            // when the tween completes. When it closes, the button fades out first and the shrink
            // starts in the fade's callback. Either way the button is never visible inside a
            // container too narrow for it. Each tween frame rebuilds RightLayout so that
            // neighbouring elements reflow during the animation.
            if (presActive)
                _presentationButtonsContainer.parent.RectTr().DOSizeDelta(new Vector2(targetButtonsWidth, 25), presentationModeAnimSeconds)
                    .OnComplete(() =>
                    {
                        presentationModeFader.SetVisible(true);
                    })
                    .OnUpdate(() => LayoutRebuilder.ForceRebuildLayoutImmediate(RightLayout));
            else
                presentationModeFader.SetVisible(
                    false,
                    () =>
                        _presentationButtonsContainer.parent.RectTr().DOSizeDelta(new Vector2(targetButtonsWidth, 25), presentationModeAnimSeconds)
                            .OnUpdate(() => LayoutRebuilder.ForceRebuildLayoutImmediate(RightLayout)));

            // This runs on changes to both the taskbar's IsActive and PresentationModeActive, so
            // the icon shows the locked sprite whenever presentation mode is on.
            _presentationModeButton.image.sprite = PresentationManager.Instance.PresentationModeActive.Value ? _lockedSprite : _unlockedSprite;
        }

        private void ActivateThemeByIndex(int index)
        {
            // The scene is searched for MainSceneInit on every call. The selected theme asset is
            // wrapped together with its index so ApplicationSettings can record both.
            var scriptableTheme = new ThemeFromScriptableObject(FindObjectOfType<MainSceneInit>().Themes[index], index);
            ApplicationSettings.ActivateTheme(scriptableTheme);
        }

        #region Input
        
        /// <summary>
        /// Enter sets IsHovered true, and OnPointerExit sets it back to false.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered.Value = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHovered.Value = false;
        }
        
        #endregion
    }
}
