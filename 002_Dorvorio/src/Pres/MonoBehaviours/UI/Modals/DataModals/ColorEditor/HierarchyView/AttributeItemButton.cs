/*
 * Labels one attribute value and its mapped section in the hierarchy list and styles its icon and
 * texts from the current theme.
 */
using DG.Tweening;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.HierarchyView
{
public class AttributeItemButton : MonoBehaviour
{
    [FormerlySerializedAs("_attributeLabel")] public TMP_Text AttributeLabel;
    [FormerlySerializedAs("_sectionLabel")] public TMP_Text SectionLabel;

    [SerializeField] private Image _icon;
    
    
    public void Init(string attributeValue, string sectionName)
    {
        RefreshLabel(attributeValue, sectionName); 
        SetTheme(ApplicationSettings.Theme.UiStyle);
    }

    public void SetTheme(IUiStyle style)
    {
        _icon.StyleIcon(style);
        AttributeLabel.StyleText(TextType.Regular);
        SectionLabel.StyleText(TextType.Regular);
    }

    public string GetAttributeItemButtonLabel() => AttributeLabel.text;

    public void RefreshLabel(string attributeValue, string sectionName)
    {
        AttributeLabel.text = attributeValue;
        SectionLabel.text = sectionName;
        // The text "Not mapped" comes from HierarchyListItem and is faded to half alpha over 0.9
        // seconds and italicized. Nothing here resets alpha or font style when a label is
        // refreshed later.
        if (SectionLabel.text == "Not mapped")
        {
            SectionLabel.CrossFadeAlpha(0.5f, 0.9f, true);
            SectionLabel.fontStyle = FontStyles.Italic;
        }
    }
}
}
