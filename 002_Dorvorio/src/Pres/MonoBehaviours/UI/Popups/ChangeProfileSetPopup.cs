/*
 * Lets the user move one production profile into another profile set. InitProfileSet stores the
 * profile, requests the available sets and wires OnMoveProfileSet to upload the move; the returned
 * sets fill the layout as sets without profiles. Selecting a set asks the portfolio manager
 * whether a profile with the same name already exists there, and the reply decides the warning,
 * the move button and the confirm text. The move button opens a confirm overlay whose confirm
 * button raises OnMoveProfileSet, then clears the selection and hides the popup.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;

using JetBrains.Annotations;
using TMPro;
using Action = System.Action;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class ChangeProfileSetPopup : PopupPanel
    {
        [SerializeField, Space(8)]
        private TMP_Text _moveProfileSetHeader;
        [SerializeField]
        private TMP_Text _WarningText;
        [SerializeField]
        private TMP_Text _selectedProfileSetText;
        [SerializeField]
        private Image _warningIcon;
        [SerializeField]
        private Button _deselectProfileSetButton;
        [SerializeField]
        private Button _moveButton;
        [SerializeField]
        private AttachmentProductionLayout _profileLayout;

        [SerializeField, Space(8)]
        private FadeableElement _confirmOverlayFader;
        [SerializeField]
        private TMP_Text _confirmMoveSummaryText;
        [SerializeField]
        private Button _confirmMoveButton;
        [SerializeField]
        public UIManagerProgressBarLoop ProfileSetLoadingBar;
        [SerializeField]
        private ScrollRect scrollRect;

        public Action<ProfileSet> OnMoveProfileSet;
        private ProfileSet _selectedProfileSet;
        private ProductionProfile _profileToMove;
        private int _objectCount;
        private bool _baseInitialized;

        /// <summary>
        /// Guarded so listeners are attached only on the first call.
        /// </summary>
        public override void Init()
        {
            if (_baseInitialized)
            {
                return;
            }
            _baseInitialized = true;

            _profileLayout.InitBase(null, ProdLayoutType.MoveProfileSet);
            _WarningText.gameObject.SetActive(false);
            _warningIcon.gameObject.SetActive(false);

            _profileLayout.OnProfileSelectedChanged += OnSetSelectedProfileSet;
            _profileLayout.OnLoadingPermissions  += RefreshLoadingBar;
            _deselectProfileSetButton.onClick.AddListener(ClearSelection);
            _confirmMoveButton.onClick.AddListener(ConfirmMoveProfileSet);
            _moveButton.onClick.AddListener(_confirmOverlayFader.Show);

            // Any visibility change closes the confirm overlay at once.
            WIsVisible.OnValueChanged += () =>
            {
                _confirmOverlayFader.HideImmediate();
            };

        }

        protected override void SetTheme2(IUiStyle style)
        {
            ComponentStyling.StyleTextKeepSize(new[] { _moveProfileSetHeader, _selectedProfileSetText, _confirmMoveSummaryText });
            _deselectProfileSetButton.SetSelectableColors(SelectableStyle.Icon);

            _confirmMoveButton.StyleSelectable(style, DropdownStyle.Regular); 
            _profileLayout.SetTheme(style);
            _moveButton.StyleSelectable(style, DropdownStyle.Regular);
            this._confirmOverlayFader.GetComponent<Image>().color = style.UiDark;
            scrollRect.StyleScrollRect(style);
        }

        /// <summary>
        /// OnMoveProfileSet is reset before the single handler is added, so repeated calls do not
        /// stack uploads and outside subscribers are dropped. The cast leaves _profileToMove null
        /// if the profile is not a ProductionProfile.
        /// </summary>
        public void InitProfileSet(IProductionProfile productionProfile)
        {
            OnMoveProfileSet = null;
            DataManagerFactory.GetPortfolioManager().GetAvailableProfileSets(RefreshLayout);

            _profileToMove = productionProfile as ProductionProfile;

            OnMoveProfileSet += profileSet =>
            {
                MoveProfileSet(profileSet);
            };

            void MoveProfileSet(ProfileSet profileSet)
            {
                // Reads _profileToMove when the move runs, not when InitProfileSet was called; the
                // outcome is only logged.
                DataManagerFactory.GetPortfolioManager().MoveProfileToNewSetAndUpload(_profileToMove, profileSet,
                    (profile, success) =>
                    {
                        if (success)
                        {
                            Debug.Log($"Profile {profile.Name} moved to ProfileSet: {profileSet.Name}");
                        }
                        else
                        {
                            Debug.LogError($"Failed to move profile {profile.Name} to ProfileSet: {profileSet.Name}");
                        }
                    });
            }
        }

        /// <summary>
        /// On failure the previous layout stays. Each set is mapped to an empty profile array, so
        /// the layout lists sets with no profiles under them.
        /// </summary>
        private void RefreshLayout(ProfileSet[] profileSets, bool success)
        {
            if (!success)
            {
                return;
            }

            Clear();
            _selectedProfileSet = null;
            var dict = profileSets.ToDictionary(profileSet => profileSet, _ => Array.Empty<ProductionProfile>());
            _profileLayout.InitProductionLayout(dict, null, ProdLayoutType.MoveProfileSet);
        }
        
        private void RefreshLoadingBar(bool isLoading)
        {
            ProfileSetLoadingBar.gameObject.SetActive(isLoading);
        }

        /// <summary>
        /// The label updates at once, but the buttons and warning wait for the async name check.
        /// </summary>
        private void OnSetSelectedProfileSet(ProfileSet profileSet)
        {
            var hasProfileSet = profileSet != null;
            _selectedProfileSet = profileSet;
            _selectedProfileSetText.text = hasProfileSet ? profileSet.Name : "-- select ProfileSet --";
            DataManagerFactory.GetPortfolioManager().ProfileExistInProfileSet(_profileToMove, profileSet, CheckPortfolioForExistingProfileName);
            return;

            // A name clash shows the warning and makes the move button non-interactable. The
            // deselect and move buttons are shown only when a set is chosen, and the confirm text
            // is written only when a set is chosen with no clash.
            void CheckPortfolioForExistingProfileName(bool profileNameExist)
            {
                if (profileNameExist)
                {
                    _WarningText.text = $"Profile with the same name already exists in {profileSet?.Name}.\n Try renaming the profile first.";
                }
                _WarningText.gameObject.SetActive(profileNameExist);
                _warningIcon.gameObject.SetActive(profileNameExist);
                _moveButton.interactable = !profileNameExist;



                _deselectProfileSetButton.gameObject.SetActive(hasProfileSet);
                _moveButton.gameObject.SetActive(hasProfileSet);
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);

                if (!hasProfileSet || profileNameExist)
                    return;
                _confirmMoveSummaryText.text = $"Move {_profileToMove.Name} to ProfileSet:\n{profileSet?.Name}?";
            }
        }

        /// <summary>
        /// Clear runs after the invoke, so the handler receives the selected set before it is reset
        /// to null.
        /// </summary>
        private void ConfirmMoveProfileSet()
        {
            OnMoveProfileSet?.Invoke(_selectedProfileSet);
            Clear();
            SetVisibleForced(false);
        }
        
        /// <summary>
        /// Hides and disables the move button, since no target set remains selected.
        /// </summary>
        private void ClearSelection()
        {
            _selectedProfileSet = null;
            _moveButton.interactable = false;
            _moveButton.gameObject.SetActive(false);
            _WarningText.gameObject.SetActive(false);
            _selectedProfileSetText.text = "-- select ProfileSet --";
            _warningIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike ClearSelection, this leaves the move button visible but non-interactable, and
        /// leaves the deselect button as it was.
        /// </summary>
        private void Clear()
        {
            _selectedProfileSet = null; 
            _WarningText.gameObject.SetActive(false);
            _moveButton.interactable = false;
            _selectedProfileSetText.text = "-- select ProfileSet --";
            _warningIcon.gameObject.SetActive(false);
        }

        [UsedImplicitly]
        private void OnDisable() => Clear();
    }
}
