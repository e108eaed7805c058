/*
 * Holds the Inspector references for the advanced filter editor modal and applies a UI style to
 * them. SetTheme styles the dropdowns, inputs, buttons, scroll rects and texts. It restyles each
 * filter row already placed under the filter content container. It also copies three style colors
 * into the message color fields.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor;

public class AdvancedFilterModalContent : MonoBehaviour
{
    // Inspector Fields
    [Header("Filter initialization")]
    public LabeledElement _dataTypeDropdown = null!;
    public LabeledElement _contentTypeDropdown = null!;

    [Header("Custom Filter Parameters")]
    public LabeledElement _attributeTypeDropdown = null!;
    public Button _addAttributeButton = null!;
    public Button _restartButton = null!;
    public RectTransform _filterContainer = null!;
    public Transform _filterContent = null!;
    public ScrollRect _filterContentScrollRect = null!;

    [Header("Attribute Selector")]
    public TMP_InputField SearchInputField = null!; 
    public Button ClearButton = null!;
    public ScrollRect AttributeItemScrollRect = null!;
    public AttributeGroupPrefab AttributeGroupItem = null!;

    [Header("Create Filter Parameters")]
    public TMP_Text _filterValidationText = null!;
    public LabeledElement _nameInput = null!;
    public LabeledElement _filterDescriptionInput = null!;
    public Button _createButton = null!;
    public TMP_Text _createButtonLabel = null!;
    public Image _createButtonIcon = null!;

    [Header("Edit Filter Parameters")] 
    public Button _EditButton = null!;
    public TMP_Text _EditButtonLabel = null!;
    public Image _EditButtonIcon = null!;
    
    public CanvasGroup _filterCanvasGroup = null!;
    
    public FilterRowInitializer FilterParameterPrefab = null!;

    public Image LoadingIndicator = null!;
    public TMP_Text ErrorMessage = null!;
    
    public Color MessageColorIdle;
    public Color MessageColorSuccess;
    public Color MessageColorWarning;
    

    /// <summary>
    /// Only children under _filterContent at the moment of the call are restyled, and each child
    /// must carry a FilterRowInitializer, since its GetComponent result is used without a check.
    /// </summary>
    public void SetTheme(IUiStyle style)
    {
        _dataTypeDropdown.SetTheme(style);
        _attributeTypeDropdown.SetTheme(style);
        
        _nameInput.SetTheme(style);
        _filterDescriptionInput.SetTheme(style);
        
        _filterValidationText.StyleText(TextType.Regular);
        
        // The loading indicator takes the style's icon color with Alpha(0.75f) applied, so it
        // follows the theme while staying partly see-through.
        LoadingIndicator.color = style.IconColor.Alpha(0.75f);

        // The four action buttons share the same Standard selectable style with the same flag.
        _addAttributeButton.StyleButton(style, SelectableStyle.Standard, true);
        _createButton.StyleButton(style, SelectableStyle.Standard, true);
        _EditButton.StyleButton(style, SelectableStyle.Standard, true);
        _restartButton.StyleButton(style, SelectableStyle.Standard, true);
        
        _filterContentScrollRect.StyleScrollRect(style);
        
        
        //Init Error Message
        ErrorMessage.StyleText(TextType.Regular);
        
        
        //Init SearchInputField
        SearchInputField.StyleInputField(style);
        
        
        
        //Init FilterContent
        foreach (Transform child in _filterContent)
            child.gameObject.GetComponent<FilterRowInitializer>().SetTheme(style);
        
        //Init scrolarect
        AttributeItemScrollRect.StyleScrollRect(style);
        // The attribute selector's scroll rect must also carry an Image on the same object; its
        // background is set to the style's UiLight color.
        AttributeItemScrollRect.GetComponent<Image>().color = style.UiLight;
        
        // These colors are only stored here and no text is recolored by this method, so whatever
        // reads them later gets the colors of the last style passed in.
        MessageColorIdle = style.UiMainFontColor;
        MessageColorSuccess = style.UiGreen;
        MessageColorWarning = style.UiOrange;
        
    }
}
