/*
 * A clickable list entry for a plot source, made of a sprite icon or a periodic-type icon, a
 * label, a loading overlay and an error marker. BaseInit must be called before clicks reach
 * OnClick. IsLoading binds to a BoolWatchable, and while it is true the entry is faded and a
 * loading bar is shown. IsBroken and Interactable together decide whether the button accepts
 * clicks.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Models.WellLogs;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class PlotSourceItemUi : MonoBehaviour
    {
        private readonly static string _errorMessage = "Something went wrong loading this data. \nPlease contact support";

        [SerializeField] private FadeableElement _fader;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private Image _icon;
        [SerializeField] private PeriodicTypeIcon _plotTypeIcon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Button _button;
        [SerializeField] private Image _errorIndicator;

        private BoolWatchable _isLoading;

        /// <summary>
        /// The setter unsubscribes from the old watchable before subscribing to the new one and
        /// applies its current value at once. Assigning null only detaches, and the loading display
        /// keeps its last state.
        /// </summary>
        public BoolWatchable IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != null) _isLoading.OnChanged -= SetIsLoading;
                if (value != null)
                {
                    value.OnChanged += SetIsLoading;
                    SetIsLoading(value);
                }

                _isLoading = value;
            }
        }

        /// <summary>
        /// Shows the periodic-type icon instead of the sprite icon; PlotItemType.None hides both
        /// through SetHasIcon.
        /// </summary>
        public PlotItemType PlotType
        {
            set
            {
                _plotTypeIcon.SetIcon(value);
                _plotTypeIcon.gameObject.SetActive(true);
                _icon.gameObject.SetActive(false);
                SetHasIcon(value != PlotItemType.None);
            }
        }

        /// <summary>
        /// The reverse of PlotType: shows the sprite and hides the periodic-type icon, and a null
        /// sprite hides both.
        /// </summary>
        public Sprite Icon
        {
            get => _icon.sprite;
            set
            {
                _icon.sprite = value;
                _icon.gameObject.SetActive(true);
                _plotTypeIcon.gameObject.SetActive(false);
                SetHasIcon(value != null);
            }
        }

        public string Label
        {
            get => _label.text;
            set => _label.text = value;
        }

        private bool _isBroken;

        /// <summary>
        /// Setting it toggles the error marker, with its tooltip when broken. Interactable is then
        /// assigned again so the button state is worked out with the new flag.
        /// </summary>
        public bool IsBroken
        {
            get => _isBroken;
            set
            {
                _isBroken = value;
                if (!_errorIndicator) Debug.LogError(name);

                _errorIndicator.gameObject.SetActive(value);
                if (_isBroken)
                {
                    _errorIndicator.rectTransform.SetTooltip(
                        Utility.Tooltip.TooltipState.PointToRectTransform(
                            _errorMessage, _errorIndicator.rectTransform, Alignment.Top));
                }

                Interactable = Interactable;
            }
        }

        /// <summary>
        /// Null until Interactable is first set, so until then the getter reports the button's own
        /// state.
        /// </summary>
        private bool? _interactable;

        public bool Interactable
        {
            get => _interactable ?? _button.interactable;
            set
            {
                _interactable = value;
                // The button accepts clicks only when the entry is not broken and clicks are
                // requested, while label and icon alpha follow only the requested value. For
                // example, broken with Interactable true leaves the button disabled at full alpha.
                _button.interactable = !IsBroken & value;
                _label.SetAlpha(value ? 1 : .5f);
                _icon.SetAlpha(value ? 1 : .5f);
            }
        }

        public Action OnClick;

        public PlotSourceItemUi BaseInit()
        {
            // The listener reads OnClick when the click happens, so OnClick can be replaced or
            // cleared later without touching the button.
            _button.onClick.AddListener(() => { OnClick?.Invoke(); });

            _fader.RaycastSettings = FadeableElement.RaycastSetting.MatchVisibility;
            // While loading, the faded entry stays at half opacity instead of vanishing.
            _fader.HiddenAlpha = .5f;

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _button.SetSelectableColors(SelectableStyle.ListItem,
                _button.GetSubGraphics().Union(_plotTypeIcon.AllGraphic).ToArray());
            _loadingBar.StyleProgressBarSubtile(style);
            // The button state and the half-alpha dimming are applied again on top of the new
            // style.
            Interactable = Interactable;
        }

        private void SetHasIcon(bool hasIcon)
        {
            // The label starts 30 units in with an icon and 5 without.
            _label.rectTransform.offsetMin = Vector2.right * (hasIcon ? 30 : 5);
            
            if (!hasIcon)
            {
                _icon.gameObject.SetActive(false);
                _plotTypeIcon.gameObject.SetActive(false);
            }
        }

        private void SetIsLoading(bool isLoading)
        {
            _fader.SetVisible(!isLoading);
            _loadingBar.gameObject.SetActive(isLoading);
        }

        /// <summary>
        /// Drops only the click handler; icon, label, loading and broken state are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            OnClick = null;
        }
    }
}
