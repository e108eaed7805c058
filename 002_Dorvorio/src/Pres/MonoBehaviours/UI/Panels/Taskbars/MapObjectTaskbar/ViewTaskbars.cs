/*
 * Shows one view-specific sub-taskbar (only the wellbore one here) with an exit button and a
 * loading indicator. SetTheme caches the normal and loading background colors. SetActive(type,
 * onExit) shows the matching sub-taskbar and wires the exit button. Exit runs the callback, clears
 * the view and hides the bar. SetIsLoading only swaps between the cached colors, so SetTheme
 * should run before loading is shown.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar
{
    public class ViewTaskbars : TaskbarBase
    {
        public override float TaskbarHeight { get; } = 28f;
        /// <summary>
        /// A no-op default, so Exit can invoke the callback before any SetActive(type, onExit) call
        /// has replaced it.
        /// </summary>
        private Action _onExit = () => { };
        [SerializeField] private Button _exitButton;
        [SerializeField] private RectTransform _dataTypeContainer;

        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Image _bg;

        [Header("Taskbars")] 
        [SerializeField] private WellpathTaskbar _wellbore;
        public WellpathTaskbar Wellbore => _wellbore;

        private Color _mainColor;
        private Color _loadingColor;
        
        private bool _isLoading;

        private ViewTaskbar _activeViewTaskbar;
        public bool ViewTaskbarActive => _activeViewTaskbar != ViewTaskbar.None;

        public void Init()
        {
            Fader.RaycastSettings = FadeableElement.RaycastSetting.MatchVisibility;
            SetActive(false);
            SetIsLoading(false);
        }

        public void SetTheme(IUiStyle style)
        {
            _exitButton.SetSelectableColors(SelectableStyle.Icon);
            _exitButton.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).color = style.UiMainFontColor;

            _loadingBar.StyleProgressBarSubtile(style);
            _mainColor = style.UiDark;
            // The loading tint is 80% active primary and 20% icon color, since Lerp uses t = 0.2.
            _loadingColor = Color.Lerp(style.UiActivePrimary, style.IconColor, 0.2f);
            // Reapplying the background here lets a theme change during loading keep the loading
            // tint.
            _bg.color = _isLoading ? _loadingColor : _mainColor;

            GetComponent<SoftShadow>().effectColor = style.UiDark.Alpha(0.2f);
            _wellbore.SetTheme(style);
        }
        
        public void SetActive(ViewTaskbar type, Action onExit)
        {
            _wellbore.gameObject.SetActive(type == ViewTaskbar.Wellbore);

            _onExit = onExit;
            // Clearing first stops repeated SetActive calls from stacking Exit handlers, so one
            // click runs Exit once.
            _exitButton.onClick.RemoveAllListeners();
            _exitButton.onClick.AddListener(Exit);
            SetActive(true);
            _activeViewTaskbar = type;
        }

        public void Exit()
        {
            // Returns early while hidden, so a second Exit after the bar closes does not run the
            // callback again.
            if (!IsActive.Value) return;
            _onExit();
            _activeViewTaskbar = ViewTaskbar.None;
            SetActive(false);
        }

        public void SetIsLoading(bool loading)
        {
            _isLoading = loading;
            _loadingBar.gameObject.SetActive(loading);
            // Restyles from the application-wide theme on every toggle, not from the style last
            // passed to SetTheme.
            _loadingBar.StyleProgressBarSubtile(Dorvorio.Startup.ApplicationSettings.Theme.UiStyle);
            // Before SetTheme runs, both cached colors are default(Color), which is fully
            // transparent black.
            _bg.color = _isLoading ? _loadingColor : _mainColor;
        }
    }
}
