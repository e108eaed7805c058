/*
 * Holds Inspector-assigned references to the widgets of a user profile panel and applies one UI
 * style to all of them. SetTheme runs through each widget once: the manage-account button, the
 * header texts and images, the about-list contact rows with their icons, and the users list with
 * its scroll view.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel
{
    /// <summary>
    /// SetTheme dereferences every referenced field without checks, so each one must be assigned in
    /// the prefab before it is called.
    /// </summary>
    public class UserPanelPrefab: MonoBehaviour
    {
        public Button ManageAccountButton;
        public Image ProfileImage;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI RoleText;
        public Image AboutListBg;
        public Image TenantLogo;
        public TextMeshProUGUI CompanyNameText;
        public TextMeshProUGUI DepartmentText;
        public TextMeshProUGUI EmailText;
        public TextMeshProUGUI PhoneText;
        public Image CompanyIcon;
        public Image DepartmentIcon;
        public Image EmailIcon;
        public Image PhoneIcon;
        public TextMeshProUGUI UserListHeader;
        public Image UsersListBg;
        public ScrollRect UsersScrollRect;
        public VerticalLayoutGroup UserList;
        public UserItemPrefab UserItemPrefab;

        /// <summary>
        /// All fonts, colors and sprites come from the passed style, so calling this again with
        /// another style restyles the whole panel.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ManageAccountButton.SetButtonSprite();
            ManageAccountButton.SetSelectableColors(SelectableStyle.Standard);

            // top part
            ProfileImage.color = Color.white;
            // A white tint shows the profile sprite unchanged, while the tenant logo and
            // about-list background get Color.clear and stay invisible whatever sprite they hold.
            TenantLogo.color = Color.clear;
            NameText.StyleText(TextType.Header1);
            // These assignments come after StyleText, so they override any font or color it sets
            // for the name.
            NameText.font = style.MediumUiFontTmp;
            NameText.color = style.UiMainFontColor;
            RoleText.StyleText(TextType.Header2);
            RoleText.color = style.UiMainFontColor.Alpha(0.85f);
            AboutListBg.sprite = style.UiElements.ScrollListBackground;
            AboutListBg.color = Color.clear;
            // users list
            UsersListBg.sprite = style.UiElements.ScrollListBackground;
            UsersListBg.color = style.UiLight;
            UserListHeader.StyleText(TextType.Header2);
            // ui elements
            CompanyNameText.StyleText(TextType.Regular);
            DepartmentText.StyleText(TextType.Regular);
            EmailText.StyleText(TextType.Regular);
            // Email and phone text are recolored after StyleText, so they end up in the style's
            // blue.
            EmailText.color = style.UiBlue;
            PhoneText.StyleText(TextType.Regular);
            PhoneText.color = style.UiBlue;
            CompanyIcon.sprite = style.UiIcons.Company;
            // preserveAspect stops each icon sprite from being stretched to its Image rect.
            CompanyIcon.preserveAspect = true;
            CompanyIcon.color = style.IconColor;
            DepartmentIcon.sprite = style.UiIcons.Department;
            DepartmentIcon.preserveAspect = true;
            DepartmentIcon.color = style.IconColor;
            EmailIcon.sprite = style.UiIcons.Email;
            EmailIcon.preserveAspect = true;
            EmailIcon.color = style.IconColor;
            PhoneIcon.sprite = style.UiIcons.Phone;
            PhoneIcon.preserveAspect = true;
            PhoneIcon.color = style.IconColor;
            UsersScrollRect.StyleScrollRect(style, false);
        }
    }
}
