/*
 * Fills a table row from a LabeledAction with an icon, a label and an optional click action, then
 * applies the current theme.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Basic table view list item, allows setting Text and Icon
    /// </summary>
    public class TableViewListItem : TableViewRow<LabeledAction>
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;

        #region Public - Unity Events

        public override void Init(LabeledAction content)
        {
            Init(content.Icon, content.Label, content.CallAction);
        }

        /// <summary>
        /// Removes the listeners added earlier from code before adding the new one, so each call
        /// leaves at most one action from this method on the button.
        /// </summary>
        public TableViewListItem Init(Sprite icon, string text, System.Action onClick = null)
        {
            _icon.sprite = icon;
            _label.text = text;

            // Label can be clicked if an action is provided
            var hasAction = onClick != null;
            // The label receives pointer events only when there is an action to run.
            _label.raycastTarget = hasAction;

            // Init action
            _button.onClick.RemoveAllListeners();
            if (hasAction)
                _button.onClick.AddListener(() => onClick());

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Tints the icon and styles the button together with its label.
        /// </summary>
        public override void SetTheme(IUiStyle style)
        {
            _icon.color = style.IconColor;
           _button.StyleLink(_label, style);
        }

        #endregion
    }
}
