/*
 * Shows one user row made of an image and two text lines. It can be bound to a DorvorioUserInfo:
 * it then subscribes to that user's OnUserInfoUpdated event and redraws whenever it fires. It can
 * also be filled once from a sprite and two strings, with no subscription. Only one user is
 * subscribed at a time, and OnDestroy passes null to drop the handler so a destroyed row is not
 * called back.
 */
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ApplicationSettings = Dorvorio.Startup.ApplicationSettings;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel
{
    public class UserItemPrefab : MonoBehaviour
    {
        [SerializeField] private Image _userImage;
        [SerializeField] private TMP_Text _userNameText;
        [SerializeField] private TMP_Text _userEmailText;

        /// <summary>
        /// The user whose update event this row listens to. It is set only through
        /// SubscribeUserInfo.
        /// </summary>
        private DorvorioUserInfo _info;

        public void Init(DorvorioUserInfo info)
        {
            SubscribeUserInfo(info);
            UpdateUserInfo(info);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void Init(Sprite image, string mainInfo, string secondaryInfo)
        {
            // A null image falls back to the theme's generic user icon.
            _userImage.sprite = image == null ? ApplicationSettings.Theme.UiStyle.UiIcons.User : image;
            _userNameText.text = mainInfo;
            _userEmailText.text = secondaryInfo;
            // A blank secondary line is aligned to the midline, and filled text is aligned to the
            // top.
            _userEmailText.alignment = secondaryInfo.IsNullOrWhitespace() ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.TopLeft;
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _userNameText.StyleText(TextType.Regular);
            _userEmailText.StyleText(TextType.Regular);
            // Dims the secondary line to half opacity under the main line.
            _userEmailText.SetAlpha(0.5f);
            _userImage.preserveAspect = true;
        }

        /// <summary>
        /// Removes the handler from the previous user before adding it to the new one, so
        /// re-initialising with another user never leaves the row listening to both. Passing null
        /// only unsubscribes.
        /// </summary>
        private void SubscribeUserInfo(DorvorioUserInfo user)
        {
            if (_info != null)
            {
                _info.OnUserInfoUpdated -= UpdateUserInfo;
            }

            if (user != null)
            {
                user.OnUserInfoUpdated += UpdateUserInfo;
            }

            _info = user;
        }

        private void UpdateUserInfo(DorvorioUserInfo info)
        {
            _userImage.sprite = _info.ProfileImage == null ? ApplicationSettings.Theme.UiStyle.UiIcons.User : _info.ProfileImage.GetSprite();
            _userImage.SetAspectRatio(AspectRatioFitter.AspectMode.FitInParent);
            // Joins name and surname with one space. A null surname still leaves the trailing
            // space.
            _userNameText.text = info.Name + " " + info.Surname;
            _userEmailText.text = info.EmailAddress;
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Detaches from the bound user's event.
            SubscribeUserInfo(null);
        }
    }
}
