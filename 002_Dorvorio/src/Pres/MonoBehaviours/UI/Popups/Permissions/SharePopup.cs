/*
 * Popup that hosts the share-permissions interface, with a header and an info box that stays open
 * while either the info button or the box itself is hovered. Init captures the info text as a
 * template and refills it with the object name whenever the interface reports an update. Init also
 * clears the popup on every show or hide and asks SessionManager for users when it opens.
 * InitPermissions passes the target object to the interface and allows editing only at the Admin
 * share level.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    public class SharePopup : PopupPanel
    {
        [SerializeField] private TMP_Text _header;
        [SerializeField] private Button _infoButton;
        [SerializeField] private TMP_Text _infoText;
        [SerializeField] private FadeableElement _infoFader;
        [Space, SerializeField] private SharePermissionsInterface _shareInterface;
        
        /// <summary>
        /// Two separate flags are combined with OR, so moving the pointer from the button onto the
        /// box keeps the box visible.
        /// </summary>
        private readonly BoolWatchable _infoButtonHovered = new BoolWatchable();
        private readonly BoolWatchable _infoContentHovered = new BoolWatchable();

        private string _infoTextTemplate;
        
        private void RefreshInfoVisible()
        {
            _infoFader.SetVisible(_infoButtonHovered || _infoContentHovered);
        }

        public override void Init()
        {
            BaseInit();
            
            _shareInterface.Init();

            // Read before any replacement, so the template still holds "#OBJECTNAME"; reading it
            // later would get text that was already filled in.
            _infoTextTemplate = _infoText.text;
            _shareInterface.OnObjectUpdated += UpdateInfoText;
            
            //Info button hover
            _infoButton.EnsureComponent<HoverActionController>()
                .Init(() => _infoButtonHovered.Value = true, 0, () => _infoButtonHovered.Value = false, 0.2f);
            
            _infoFader.EnsureComponent<EventTrigger>()
                .SetHoverEvents(_infoContentHovered.Set);
            
            // The info box starts hidden until either hover flag turns true.
            _infoFader.HideImmediate();
            
            _infoButtonHovered.OnValueChanged += RefreshInfoVisible;
            _infoContentHovered.OnValueChanged += RefreshInfoVisible;
            
            PreferredAlignment = Core.Utils.Alignment.Right;
            // Clear runs on every visibility change, both when the popup opens and when it closes,
            // while users are requested only when it opens.
            WIsVisible.OnValueChanged += Clear;
            WIsVisible.OnTrue += SessionManager.Instance.GetUsers;

            SetTheme2(ApplicationSettings.Theme.UiStyle);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _header.StyleText(TextType.Header3);
            _shareInterface.SetTheme(style);
            _infoButton.SetSelectableColors(SelectableStyle.Icon);
            _infoFader.GetComponent<Image>().color = style.UiMedium;
            _infoText.StyleText(TextType.Regular);
        }

        public void InitPermissions(PermissionLoader permissionLoader, string objectName, Guid contentId, ShareLevel shareLevel)
        {
            // With no child objects an empty array is passed; only the Admin level makes the
            // interface editable.
            _shareInterface.SetPermissions(permissionLoader, objectName, contentId, Array.Empty<Guid>(), shareLevel == ShareLevel.Admin);
        }

        public void InitPermissions(PermissionLoader permissionLoader, string objectName, Guid contentId, Guid[] childObjects, ShareLevel shareLevel)
        {
            _shareInterface.SetPermissions(permissionLoader, objectName, contentId, childObjects, shareLevel == ShareLevel.Admin);
        }

        /// <summary>
        /// This popup always permits hiding.
        /// </summary>
        protected override bool CanHidePanelOverride()
        {
            return true;
        }

        private void UpdateInfoText(string objectName)
        {
            string text = _infoTextTemplate;
            // Each call starts again from the template, so repeated updates never stack: "Share
            // #OBJECTNAME" with "Map A" becomes "Share Map A".
            text = text.Replace("#OBJECTNAME", objectName);
            _infoText.text = text;
        }

        public void Clear()
        {
            _infoFader.HideImmediate();
            // Resetting both flags after HideImmediate keeps the next hover from finding a flag
            // that is still true.
            _infoButtonHovered.Value = false;
            _infoContentHovered.Value = false;
            _shareInterface.Clear();
        }

        public static string GetShareOptionName(ShareLevel shareLevel)
        {
            // Admin maps to "Share", and every other level maps to "View permissions".
            return shareLevel == ShareLevel.Admin ? "Share" : "View permissions";
        }
    }
}
