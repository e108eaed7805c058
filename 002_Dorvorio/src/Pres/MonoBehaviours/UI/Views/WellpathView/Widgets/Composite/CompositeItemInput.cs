/*
 * Shows one composite entry as a clickable list item. Init fills the label, tints the fill and
 * outline with the entry's colour, derives a contrasting text colour and decides whether the lock
 * icon shows, then applies the current theme. SetTheme and SetSelectedVisuals share the stored
 * theme text colour, the element text colour and the last selection flag, so the theme can change
 * at any time and the selected or unselected look is rebuilt from that saved state.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Composite {
    
    public class CompositeItemInput : MonoBehaviour, IListItemSelectable
    {
        /// <summary>
        /// Looks up the RectTransform on first access and caches it in _rectTr.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        private RectTransform _rectTr;
        
        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _lockIcon;
        [SerializeField] private Image _bgbg;
        [SerializeField] private Image _bgFill;
        [SerializeField] private Image _bgOutline;
        [Space]
        [SerializeField] private CompositeItemInput _itemPrefab;
        [SerializeField] private TMP_Text _scaleTextPrefab;

        public Action OnClicked { get; set; }
     
        private readonly List<CompositeItemInput> _activeItems = new List<CompositeItemInput>();
        private readonly List<TMP_Text> _activeScaleText = new List<TMP_Text>();
        
        private Color _themeTextColor;
        private Color _elementTextColor;

        private bool _isSelected;

        /// <summary>
        /// Can run again on a reused instance: child items and scale labels are destroyed first,
        /// and click listeners added in code are replaced rather than stacked.
        /// </summary>
        public CompositeItemInput Init(CompositeItem element)
        {
            foreach (var item in _activeItems)
            {
                Destroy(item.gameObject);
            }
            
            foreach (var item in _activeScaleText)
            {
                Destroy(item.gameObject);
            }
            
            _activeItems.Clear();
            _activeScaleText.Clear();
            
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(()=>OnClicked?.Invoke());
            
            _text.text = element.Name;
            
            _bgFill.color = element.Color;
            _bgOutline.color = element.Color;
            
            // Must be set before the SetTheme call below, because SetTheme ends in
            // SetSelectedVisuals, which reads this colour for the selected state.
            _elementTextColor = ColorTools.GetTintedContrastColor(element.Color);
            
            // The lock is hidden only for a Single entry that is not a multi-part combo. A
            // non-Single type shows it, and so does a combo item with two or more parts.
            var single = element.CompositeType == CompositeType.Single;
            var isCombo = element is ComboCompositeItem combo	&& combo.Combo.Length > 1;

            _lockIcon.gameObject.SetActive(!single || isCombo);
            
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _themeTextColor = style.UiMainFontColor;
            
            _text.StyleText();
            _bgbg.color = style.UiDark;
            
            foreach (var i in _activeItems)
            {
                i.SetTheme(style);
            }
            
            _activeScaleText.StyleText();
            
            // Reapplies the stored selection so the text and lock colours pick up the new theme
            // colour.
            SetSelectedVisuals(_isSelected);
        }

        /// <summary>
        /// Selected shows the filled background with the contrast text colour. Unselected shows
        /// only the outline with the theme text colour. The lock icon always takes the text colour.
        /// </summary>
        public void SetSelectedVisuals(bool isSelected)
        {
            _isSelected = isSelected;
            _bgFill.gameObject.SetActive(isSelected);
            _bgOutline.gameObject.SetActive(!isSelected);
            _text.color = isSelected ? _elementTextColor : _themeTextColor;
            _lockIcon.color = _text.color;
            
            foreach (var i in _activeItems)
            {
                i.SetSelectedVisuals(isSelected);
            }
        }
    }
}
