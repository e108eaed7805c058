/*
 * One comment row in the info panel. Init fills it from a Comment and keeps it restyled whenever
 * the application theme changes. Init may run repeatedly: it removes its earlier theme handler
 * before adding a new one, so each item holds at most one subscription. OnDestroy removes that
 * handler so ApplicationSettings no longer calls into a destroyed item.
 */
using System;
using Dorvorio.Core.Comments;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class InfoPanelCommentItem : MonoBehaviour
    {
        [SerializeField] private Image _bg;

        [SerializeField] private TMP_Text _commentText;
        [SerializeField] private TMP_Text _commentAuthor;
        [SerializeField] private TMP_Text _commentDate;
        [SerializeField] private Image _border;

        private Action<ITheme> _onSetTheme;

        /// <summary>
        /// Returns this so creation and filling can be chained. The date uses the current culture's
        /// short date format. Styling is applied at once, not only on the next theme change.
        /// </summary>
        public InfoPanelCommentItem Init(Comment comment)
        {
            _commentText.text = comment.CommentText;
            _commentAuthor.text = comment.AuditInfo.CreatedBy;
            _commentDate.text = comment.AuditInfo.DateCreated.ToShortDateString();

            if (_onSetTheme != null)
            {
                ApplicationSettings.OnSetTheme -= _onSetTheme;
            }

            _onSetTheme = theme => SetTheme(theme.UiStyle);
            ApplicationSettings.OnSetTheme += _onSetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        private void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMedium;
            _commentText.StyleText();
            _commentAuthor.StyleText();
            
            // The date uses a smaller label style and is dimmed to half opacity after styling.
            _commentDate.StyleText(TextType.SmallLabel);
            _commentDate.SetAlpha(0.5f);
            
            _border.StyleBorder(style);
        }

        public void OnDestroy()
        {
            if (_onSetTheme != null)
            {
                ApplicationSettings.OnSetTheme -= _onSetTheme;
                _onSetTheme = null;
            }
        }
    }
}
