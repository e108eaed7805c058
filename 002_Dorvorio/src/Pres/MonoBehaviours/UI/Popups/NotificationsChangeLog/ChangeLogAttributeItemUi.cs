/*
 * Fills one changelog line with an attribute name and its old and new values, formatted for the
 * given data type, then applies the current theme's text styles.
 */
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.NotificationsChangeLog
{
    public class ChangeLogAttributeItemUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private TMP_Text _attributeNameText;
        [SerializeField] private TMP_Text _oldValueText;
        [SerializeField] private TMP_Text _newValueText;
        [SerializeField] private TMP_Text[] _text;
        
        /// <summary>
        /// Both values pass through AttributesVisualizerUtility with the data type and attribute
        /// name, and the theme is reapplied so a pooled item is restyled each time it is reused.
        /// </summary>
        public void Init(DataType dataType, ChangelogItem change)
        {
            _attributeNameText.text  = change.AttributeName;

            _oldValueText.text = AttributesVisualizerUtility.GetPrettifiedToString(dataType, 
                change.AttributeName, change.OldValue);
            _newValueText.text = AttributesVisualizerUtility.GetPrettifiedToString(dataType, 
                change.AttributeName, change.NewValue);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(new[] { _attributeNameText, _oldValueText, _newValueText }, TextType.Regular);
        
            // Set after StyleText, so the old value ends up dimmed to 0.8 alpha while the new
            // value keeps the style's full alpha.
            _oldValueText.SetAlpha(.8f);

            // The extra labels in _text are all styled as regular text and dimmed to half alpha.
            foreach (var text in _text)
            {
                text.StyleText(TextType.Regular);
                text.SetAlpha(.5f);
            }
        }
    }
}
