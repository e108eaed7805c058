/*
 * Builds the user settings dock panel. InitPanel instantiates the content prefab, makes it the
 * panel body and wires the panel to the session manager. The current user's details fill the
 * header fields at init and again on every open. The company user list is rebuilt each time the
 * session manager reports users, and profile picture updates refresh the avatar. The two event
 * subscriptions are removed in OnDestroying. SetTheme restyles the prefab, the tenant logo and the
 * existing user rows, and is hooked to OnSetTheme.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ApplicationSettings = Dorvorio.Startup.ApplicationSettings;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel
{
    public class UserPanel : UiPanel
    {
        /// <summary>
        /// The instantiated content holding every text, image, list and button this panel fills.
        /// </summary>
        private UserPanelPrefab _panelPrefab;
        /// <summary>
        /// Copy of the session's current user, read when the header and avatar are drawn.
        /// </summary>
        private DorvorioUserInfo _info;

        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.User;

        protected override string InitialPanelName { get { return "User Settings"; } }
        /// <summary>
        /// The panel cannot be resized below 190 by 400.
        /// </summary>
        public override Vector2 MinimumSize => new Vector2(190,400);

        public override UiPanel InitPanel()
        {
            _panelPrefab = Instantiate(UiManager.Instance.UiContainer.Panels.UserPanelContentPrefab);

            InitUiPanel(_panelPrefab.RectTr());

            // The user info arrives through the callback. OnUsersUpdated is subscribed before
            // GetUsers is called, so the list that request produces reaches SetUsersList.
            SessionManager.Instance.GetUserInfo(SetUserInfo);
            SessionManager.Instance.OnCurrentUserProfilePictureUpdated += SetCurrentUserProfileImage;
            SessionManager.Instance.OnUsersUpdated += SetUsersList;
            SessionManager.Instance.GetUsers();
            
            // Refetches the user info on every open, so changed details show without rebuilding
            // the panel.
            OnOpen += () =>
            {
                SessionManager.Instance.GetUserInfo(SetUserInfo);
            };
            OnDestroying += () =>
            {
                SessionManager.Instance.OnCurrentUserProfilePictureUpdated -= SetCurrentUserProfileImage;
                SessionManager.Instance.OnUsersUpdated -= SetUsersList;
            };

            // Development builds use the fixed dev admin address. Other builds put the current
            // tenant code into the admin address as its subdomain.
            var url = SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Development
                ? DorvorioConstants.DorvorioDevAdminPanelUrl
                : "https://" + SessionManager.Instance.CurrentUserTenantCode + ".admin.tenant-portal.example";
            _panelPrefab.ManageAccountButton.OpenURLOnClick(url);

            // Hooked for later style changes and applied once now.
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }
        
        private void SetUsersList(List<DorvorioUserInfo> users)
        {
            // Removes every existing row before rebuilding. Destroy takes effect at the end of the
            // frame, so old and new rows coexist in the hierarchy briefly.
            foreach (Transform child in _panelPrefab.UserList.transform.Children())
            {
                Destroy(child.gameObject);
            }
            
            foreach (var user in users)
            {
                // One row per user. Each row subscribes to its own user's update event.
                var instance = Instantiate(_panelPrefab.UserItemPrefab, _panelPrefab.UserList.transform);
                instance.Init(user);
            }
        }

        private void SetUserInfo(DorvorioUserInfo info)
        {
            _info = SessionManager.Instance.CurrentUserInfo;
            _panelPrefab.NameText.text = _info.Name + " " + _info.Surname;
            _panelPrefab.RoleText.text = "Username: " + _info.UserName;
            _panelPrefab.CompanyNameText.text = _info.CompanyName;
            _panelPrefab.EmailText.text = _info.EmailAddress;
           
            // The placeholder stays for a null or empty number. A whitespace-only number is shown
            // as it is.
            var phone = "Phone number not added.";
            if (_info.PhoneNumber != null && _info.PhoneNumber.Equals(string.Empty) is false)
            {
                phone = _info.PhoneNumber;
            }

            _panelPrefab.PhoneText.text = phone;
            _panelPrefab.UserListHeader.text = "Users in " + info.CompanyName;
            SetCurrentUserProfileImage(_info.ProfileImage);
        }

        private void SetCurrentUserProfileImage(Texture2D image)
        {
            // Uses the icon when _info or its profile image is null. EnvelopeParent makes the
            // picture cover its frame, cropping any overflow.
            _panelPrefab.ProfileImage.sprite = _info?.ProfileImage == null ? ApplicationSettings.Theme.UiStyle.UiIcons.User : _info.ProfileImage.GetSprite();
            _panelPrefab.ProfileImage.SetAspectRatio(AspectRatioFitter.AspectMode.EnvelopeParent);
        }

        private void SetTheme(IUiStyle style)
        {
            _panelPrefab?.SetTheme(style);
            _panelPrefab.TenantLogo.sprite = SessionManager.Instance.CompanyLogo;
            
            // White leaves the logo sprite's own colours untinted.
            _panelPrefab.TenantLogo.color = Color.white;
            _panelPrefab.TenantLogo.SetAspectRatio(AspectRatioFitter.AspectMode.FitInParent);
            // Restyles only rows that already exist. Rows created later style themselves in their
            // own Init.
            if (_panelPrefab != null && _panelPrefab.UserList.transform.childCount > 0)
            {
                var itemPrefabs = _panelPrefab?.UserList.transform.Children();
                foreach (var itemPrefab in itemPrefabs)
                {
                    itemPrefab.GetComponent<UserItemPrefab>().SetTheme(style);
                }
            }
        }
    }
}
