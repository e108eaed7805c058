/*
 * Holds the serialized references of the inspector content prefab, which InspectorPanel reads
 * directly after instantiating it. SetTheme applies the given UI style to the list, search field,
 * counter, background, dropdown and select-all button. DataTypeOptionsDrawerPrefab is only stored
 * here and is not styled.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector
{
    [UsedImplicitly]
    public class InspectorPanelContent : MonoBehaviour
    {
        public RectTransform InspectorContent;
        public TMP_Dropdown InspectorVisibility;
        public TMP_InputField SearchInputField;
        public Button ClearSearchButton;
        public MapObjectList MapObjectList;
        public Image ListBackground;
        [Space]
        public TextMeshProUGUI CounterText;
        public Button SelectAllButton;

        [Header("Prefabs")]
        public DataTypeOptionsDrawer DataTypeOptionsDrawerPrefab;

        public void SetTheme(IUiStyle style)
        {
            MapObjectList.SetTheme(style);
            SearchInputField.StyleInputField(style);
            // The clear button takes the fixed icon style instead of the style passed in.
            ClearSearchButton.SetSelectableColors(SelectableStyle.Icon);
            
            CounterText.StyleText();
            ListBackground.color = style.UiLight;
            
            InspectorVisibility.StyleDropdown(style, DropdownStyle.Secondary);
            SelectAllButton.StyleButton(style);
        }
    }
}
