/*
 * Shows one parent entry of the hierarchy with a collapsible list of child attribute buttons. Init
 * sorts the child names and creates a button per child, labelled with the section ColorManager
 * maps it to, or "Not mapped". A button click records it as active and raises
 * OnAttributeItemSelected with the parent label and the child text, then
 * OnAttributeButtonSelected. The active button is static, so one highlight is shared by every list
 * item. Expanding or collapsing raises OnHierarchyUpdated so the enclosing view can rebuild its
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.HierarchyView
{
    public class HierarchyListItem : MonoBehaviour
    {
        [SerializeField] private Toggle _hierarchyParenttToggle;
        [SerializeField] private AttributeItemButton _attributeListItemPrefab;
        [SerializeField] private RectTransform _expandToggleArrow;
        [SerializeField] private TMP_Text _hierarchyParentlabel;
        [SerializeField] private RectTransform _attributeListItemContainer;
        public List<AttributeItemButton> AttributesButtonList;
        public Action<string, string> OnAttributeItemSelected;
        public Action OnAttributeButtonSelected;
        public Action OnHierarchyUpdated;

        /// <summary>
        /// Static, so it is shared across all HierarchyListItem instances and survives a rebuild of
        /// the list.
        /// </summary>
        private static AttributeItemButton _activeAttributeButton;
        
        public void Init(string parentLabel, List<string> childOptions)
        {
            _hierarchyParentlabel.text = parentLabel;
            _expandToggleArrow.gameObject.SetActive(childOptions.HasContent());
            // Sorts the caller's list in place, which also orders the buttons alphabetically.
            childOptions.Sort();
            foreach (var item in childOptions)
            {
                var colorAttributeName = Singleton<ColorManager>.Instance.ColorAttributeName(item);
                string colorOption = Singleton<ColorManager>.Instance.ColorSections.Contains(colorAttributeName) ? colorAttributeName : "Not mapped";  
                
                // With worldPositionStays set to true, the instance can pick up a scale from its
                // new parent, so the next line resets it to 1.
                var attributeItemButton = Instantiate(_attributeListItemPrefab, _attributeListItemContainer, true);
                attributeItemButton.transform.localScale = new Vector3(1, 1, 1);
                attributeItemButton.Init(item, colorOption);
                attributeItemButton.gameObject.SetActive(true);
                attributeItemButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _activeAttributeButton = attributeItemButton;
                    // The second argument is read from the button's first child's TMP_Text, so the
                    // prefab's label must stay at child index 0.
                    OnAttributeItemSelected?.Invoke(_hierarchyParentlabel.text, attributeItemButton.transform.GetChild(0).GetComponent<TMP_Text>().text);
                    OnAttributeButtonSelected?.Invoke();
                });
                AttributesButtonList.Add(attributeItemButton);
            }
            
            // The list starts collapsed, and OnHierarchyUpdated fires here before any subscriber
            // is attached by HierarchyView.
            SetExpanded(false);
            
            // Added after the initial SetExpanded call, so repeated Init calls would stack further
            // listeners.
            _hierarchyParenttToggle.onValueChanged.AddListener(SetExpanded);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _hierarchyParenttToggle.SetSelectableColors(SelectableStyle.Icon);
            _hierarchyParentlabel.StyleText(TextType.Regular);
            
            foreach (var item in AttributesButtonList)
            {
                item.GetComponent<AttributeItemButton>().SetTheme(style);
            }

            // Re-applies the highlight after restyling so a theme change keeps the active button
            // marked.
            if (_activeAttributeButton != null)
            {
                RefreshButtonIndicator();
            }
        }

        public void RefreshButtonIndicator()
        {
            foreach (AttributeItemButton item in AttributesButtonList)
            { 
                if (item == _activeAttributeButton)
                {
                    // The active button gets the theme's active color and all others the main font
                    // color, so only one row per list stays highlighted.
                    item.GetComponent<AttributeItemButton>().AttributeLabel.color = ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                    item.GetComponent<AttributeItemButton>().SectionLabel.color = ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                }
                else
                {
                    item.GetComponent<AttributeItemButton>().AttributeLabel.color = ApplicationSettings.Theme.UiStyle.UiMainFontColor;
                    item.GetComponent<AttributeItemButton>().SectionLabel.color = ApplicationSettings.Theme.UiStyle.UiMainFontColor;
                }
            }
        }

        private void SetExpanded(bool open)
        {
            // The arrow turns to -90 degrees when open and back to 0 when closed, over 0.1
            // seconds.
            _expandToggleArrow.transform.DORotate(new Vector3(0, 0, open ? -90 : 0), 0.1f);
            _attributeListItemContainer.gameObject.SetActive(open);
            // The layout is rebuilt right away only on open, so the shown children are sized
            // before the view recomputes its own height.
            if (open) LayoutRebuilder.ForceRebuildLayoutImmediate(_attributeListItemContainer);
            OnHierarchyUpdated?.Invoke();
            
        }

        public AttributeItemButton GetFirstAttributeItem() => AttributesButtonList.FirstOrDefault();

        public string GetListItemHeader() => _hierarchyParentlabel.text;

        private void OnDestroy()
        {
            foreach (AttributeItemButton attribute in AttributesButtonList)
            {
                attribute.GetComponent<Button>().onClick.RemoveAllListeners();
                Destroy(attribute);
            }
            AttributesButtonList.Clear();
        }
    }
}
