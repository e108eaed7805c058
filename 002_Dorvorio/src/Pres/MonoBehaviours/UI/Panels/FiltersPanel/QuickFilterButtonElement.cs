/*
 * Shows a labelled button that asks ContentManager to check the filter status when clicked. Init
 * sets the header text and the button's label and applies the current theme. The click listener is
 * attached in OnEnable.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel
{
	public class QuickFilterButtonElement : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _header;
        [SerializeField] private Button _button;
        
        
        public void Init(string headerText, string buttonText)
        {
            _header.text = headerText;
            // The button must have a legacy UI Text child, which GetComponentInChildren finds to
            // set the label.
            _button.GetComponentInChildren<Text>().text = buttonText;
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _header.font = style.MediumUiFontTmp;
            // The header size is fixed at 12 points, whatever the theme.
            _header.fontSize = 12f;
            _header.color = style.UiMainFontColor;
            _button.SetSelectableColors(SelectableStyle.Standard);
            _button.SetButtonSprite();
            _button.SetSelectableFontFromTheme(style);
            _button.SetSelectableFontColor(style.UiMainFontColor);
        }
        
        [UsedImplicitly] private void OnEnable()
        {
            _button.onClick.AddListener(Singleton<ContentManager>.Instance.CheckFilterStatus);
        }

	}

}
