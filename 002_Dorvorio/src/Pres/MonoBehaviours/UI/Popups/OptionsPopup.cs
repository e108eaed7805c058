using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;
using OptionsLayoutUi = Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout.OptionsLayout;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// The context menu: a popup showing menu rows through its OptionsLayout. Callers add a trigger
    /// and fill it with Init when it is shown; a clicked action closes it, a submenu becomes its
    /// child popup.
    /// </summary>
    public class OptionsPopup : PopupPanel
    {
        /// <summary>Width of the menu when the caller gives none.</summary>
        public const float DefaultWidth = 130f;

        [SerializeField] private OptionsLayoutUi _optionsLayout;

        private bool _baseInitialized;

        private void InitBase()
        {
            if (_baseInitialized)
            {
                return;
            }

            _baseInitialized = true;
            if (_optionsLayout == null)
            {
                _optionsLayout = GetComponentInChildren<OptionsLayoutUi>(true);
            }
            if (_optionsLayout == null)
            {
                var layoutObject = new GameObject("Options", typeof(RectTransform));
                layoutObject.AddComponent<VerticalLayoutGroup>();
                _optionsLayout = layoutObject.AddComponent<OptionsLayoutUi>();
                InitContent(_optionsLayout.RectTr);
            }
            BaseInit();
        }

        /// <summary>
        /// Shows the given rows, placed on the given side of the trigger, at the given width; the
        /// height follows the rows.
        /// </summary>
        public void Init(IEnumerable<IMenuRow> rows, Alignment alignment, float width = DefaultWidth)
        {
            InitBase();
            PreferredAlignment = alignment;
            ClearChildPopup();
            _optionsLayout.OnShowSubMenu = SetChildPopup;
            _optionsLayout.OnAnyAction = Hide;
            _optionsLayout.InitOptions(rows ?? new IMenuRow[0]);

            float height = LayoutUtility.GetPreferredHeight(_optionsLayout.RectTr) + 2 * ContentPadding;
            RectTr.sizeDelta = new Vector2(width, height);
        }

        /// <inheritdoc />
        protected override void SetTheme2(IUiStyle style)
        {
            if (_optionsLayout != null)
            {
                _optionsLayout.SetTheme(style);
            }
        }
    }
}
