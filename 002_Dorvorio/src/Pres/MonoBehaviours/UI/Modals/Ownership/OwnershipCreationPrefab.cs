/*
 * Edits the list of participants, each a company with a share, that own one asset within one
 * ownership set. Init wires the buttons, picks read-only or editable from the loaded permissions,
 * builds participant rows from the given licensees and snapshots them into _originalLicensees. In
 * edit mode rows can be added, removed, copied from another ownership set or deleted, and every
 * change reruns CheckCreateButton, which only enables confirm for a non-empty, duplicate-free list
 * whose shares total 100. Confirming hands the rows to the parent asset and refreshes the
 * snapshot; leaving edit mode rebuilds the rows from that snapshot, so unconfirmed edits are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Ownership;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TextType = Dorvorio.Pres.Theme.TextType;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    public class OwnershipCreationPrefab : MonoBehaviour
    {
        /// <summary>
        /// Parent of the participant rows; ConfirmDeleteAssetLicensees clears its children but
        /// spares _noDataText if it sits here.
        /// </summary>
        public Transform ParticipantsContent;

        [SerializeField] private Button _buttonAddParticipant;
        [SerializeField] private Button _confirmCreateButton;
        [SerializeField] private Button _buttonDeleteOwnership;
        [SerializeField] private Button _buttonEditOwnership;
        [SerializeField] private Button _buttonCancelEdit;
        [SerializeField] private Button _buttonCopyFromExisting;

        [SerializeField] private ParticipantsOwnership _participantPrefab;
        [SerializeField] private TextMeshProUGUI _noDataText;

        private AssetOwnershipContent _parentAsset;
        private OwnershipSet _ownershipSet;
        private OwnershipSetDto _ownershipSetDto;
        /// <summary>
        /// Set by Init from the caller; if it is still empty on the first confirm,
        /// CreateAndPassAssetLicensees gives it a new Guid, which later saves and the delete then
        /// reuse.
        /// </summary>
        private Guid _contentId = Guid.Empty;
        /// <summary>
        /// Written only by IsEditable; when true, SetEditMode refuses to enter edit mode but can
        /// still leave it.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Snapshot of the last loaded or confirmed licensees; leaving edit mode rebuilds the rows
        /// from it, and an empty snapshot shows the no-data text outside edit mode.
        /// </summary>
        private List<GenericLicensee> _originalLicensees = new List<GenericLicensee>();
        /// <summary>
        /// Live rows in display order; validation, height and saving all read this list rather than
        /// the children of ParticipantsContent.
        /// </summary>
        private List<ParticipantsOwnership> _participants = new List<ParticipantsOwnership>();
        /// <summary>
        /// Supplied by the owner and invoked after the row count or the mode changes, so the
        /// surrounding layout can refresh.
        /// </summary>
        private Action _refreshUI;

        /// <summary>
        /// Cached by PrecalculateUIHeight and read by RefreshUIHeight to size the container by
        /// hand.
        /// </summary>
        private float _participantHeight;
        private float _participantSpacing;

        /// <summary>
        /// Static and lazily cached, so every instance shares the container resolved on first
        /// access.
        /// </summary>
        private static PopupsContainer Popups => _popups ?? (_popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer);
        private static PopupsContainer _popups;
        private InfoPopup _infoPopup => Popups.GetPopup<InfoPopup>();
        private HoverHandler _confirmButtonHoverHandler;
        private bool _createButtonRequirementMet = false;
        /// <summary>
        /// Reason from the last CheckCreateButton run; empty when the list is valid, in which case
        /// the hover text falls back to a generic prompt.
        /// </summary>
        private string _createButtonErrorMessage = "";

        /// <summary>
        /// Paired with the unsubscribe in OnDestroy, so a destroyed instance is not restyled.
        /// </summary>
        private void Start()
        {
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        /// <summary>
        /// Can run more than once on the same instance, which is why all listeners and the hover
        /// handler are removed first. Null permissions fall back to read-only. Rows come from
        /// licensees as read-only rows, and CheckCreateButton then sets the confirm state before
        /// the theme is applied.
        /// </summary>
        public void Init(AssetOwnershipContent parentAsset, OwnershipSet ownershipSet,
            PermissionOwnershipSet permissions, Guid contentId, List<GenericLicensee> licensees, Action refreshUI)
        {
            _parentAsset = parentAsset;
            _ownershipSet = ownershipSet;
            _refreshUI = refreshUI;

            // Clear listeners and default properties
            _buttonAddParticipant.onClick.RemoveAllListeners();
            _confirmCreateButton.onClick.RemoveAllListeners();
            _buttonDeleteOwnership.onClick.RemoveAllListeners();
            _buttonEditOwnership.onClick.RemoveAllListeners();
            _buttonCancelEdit.onClick.RemoveAllListeners();
            _buttonCopyFromExisting.onClick.RemoveAllListeners();
            _confirmCreateButton.gameObject.TryRemoveComponent<HoverHandler>();

            // Set listeners
            _buttonAddParticipant.onClick.AddListener(() =>
            {
                // New rows start editable with an empty company name, so the list stays invalid
                // until a company is chosen.
                var newParticipant = Instantiate(_participantPrefab, ParticipantsContent);
                // Handed to the row so edits inside it rerun validation.
                var refreshOwnershipSetProperties = new Action(CheckCreateButton);
                newParticipant.Init("", _parentAsset.GetCompanyNames(), refreshOwnershipSetProperties,
                    OnParticipantRemoved, true);
                _participants.Add(newParticipant);
                CheckCreateButton();
                RefreshUIHeight();
                _refreshUI?.Invoke();
            });

            _confirmCreateButton.onClick.AddListener(() =>
            {
                // The snapshot is refreshed before SetEditMode(false), because leaving edit mode
                // rebuilds rows from the snapshot; in the other order the rows just saved would be
                // replaced by the old ones.
                CreateAndPassAssetLicensees(_ownershipSet);
                _originalLicensees = _participants.Select(p => p.GetLicenseeData()).ToList();
                SetEditMode(false);
            });

            // CheckCreateButton enables this handler only while the list is invalid, so hovering
            // the disabled confirm button explains why it is disabled.
            _confirmButtonHoverHandler = _confirmCreateButton.gameObject.AddComponent<HoverHandler>();
            _confirmButtonHoverHandler.OnHoverEnter = () =>
            {
                var message = string.IsNullOrEmpty(_createButtonErrorMessage) ? "Please complete all requirements." : _createButtonErrorMessage;
                ILabelPair[] labelPair = { new IconLabelPair(message) };
                _infoPopup.InitInfo(labelPair);
                _infoPopup.TargetMultiple(_confirmCreateButton.GetComponent<RectTransform>());
                _infoPopup.SetVisibleForced(true);
            };
            _confirmButtonHoverHandler.OnHoverExit = () =>
            {
                _infoPopup.SetVisibleForced(false);
            };

            _buttonCopyFromExisting.onClick.AddListener(OnCopyFromExistingClicked);

            _buttonEditOwnership.onClick.AddListener(() => { SetEditMode(true); });

            _buttonCancelEdit.onClick.AddListener(() => { SetEditMode(false); });

            _buttonDeleteOwnership.onClick.AddListener(DeleteAssetLicensees);

            // Set editability
            if (permissions.PermissionLoader.Permissions == null)
            {
                Debug.LogWarning(
                    $"Permissions for OwnershipSet '{ownershipSet.Name}' are not loaded. Defaulting to read-only mode.");
                IsEditable(false);
            }
            else
            {
                IsEditable(permissions.PermissionLoader.Permissions.CanWrite);
            }

            _contentId = contentId;
            // isInEditMode defaults to false here, so the loaded rows start read-only and also
            // become the snapshot.
            PopulateParticipantsFromLicensees(licensees, _parentAsset.GetCompanyNames());
            CheckCreateButton();
            PrecalculateUIHeight();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Fetches all ownership sets asynchronously, drops the one being edited by ContentId, and
        /// offers the rest by name in a dropdown that preselects the first. Fetch failures are only
        /// logged; an empty result shows a message next to the copy button.
        /// </summary>
        private void OnCopyFromExistingClicked()
        {
            DataManagerFactory.GetPortfolioManager().GetAvailableOwnershipSets((allOwnershipSets, wasSuccessful) =>
            {
                if (!wasSuccessful)
                {
                    Debug.LogError("Failed to fetch available ownership sets.");
                    return;
                }

                var availableSets = allOwnershipSets.Where(o => o.ContentId != _ownershipSet.ContentId).ToList();

                if (availableSets.Count == 0)
                {
                    Debug.LogWarning("No other ownership sets are available to copy from.");
                    ShowInfoPopup("No other ownership sets are available to copy from.");
                    return;
                }

                var popup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                    .GetPopup<DropdownPopup>();
                var options = availableSets.Select(o => o.Name).ToArray();
                popup.SmartPositionOnUpdate = true;
                popup.InitDropdown("Copy from Ownership Set", options, options.FirstOrDefault());
                popup.TargetMultiple(_buttonCopyFromExisting.RectTr());
                popup.Show();

                // The dropdown reports a name, so OnOwnershipSetSelected maps it back to a set.
                popup.OnChanged = selectedName => OnOwnershipSetSelected(selectedName, availableSets);
            });
        }

        /// <summary>
        /// Resolves the chosen name to the first set with that name, fetches that set's asset
        /// ownerships and copies the licensees of the entry whose ReferenceContentId equals this
        /// asset's id into editable rows. Because PopulateParticipantsFromLicensees also replaces
        /// _originalLicensees, the copied rows become the snapshot that cancelling restores.
        /// </summary>
        private void OnOwnershipSetSelected(string selectedName, List<OwnershipSet> availableSets)
        {
            var selectedSet = availableSets.FirstOrDefault(o => o.Name == selectedName);
            if (selectedSet == null)
            {
                Debug.LogError($"Could not find the selected ownership set named '{selectedName}'.");
                return;
            }

            DataManagerFactory.GetPortfolioManager().GetAssetOwnershipInOwnershipSet(selectedSet,
                (assetOwnerships, wasSuccessful) =>
                {
                    if (!wasSuccessful)
                    {
                        Debug.LogError("Failed fetching asset ownerships in OwnershipCreationPrefab.");
                        return;
                    }

                    var assetOwnership = assetOwnerships.FirstOrDefault(a => a.ReferenceContentId == _parentAsset.AssetId);

                    if (assetOwnership != null)
                    {
                        PopulateParticipantsFromLicensees(assetOwnership.Licensees.ToList(),
                            _parentAsset.GetCompanyNames(), true);
                        CheckCreateButton();
                    }
                    else
                    {
                        ShowInfoPopup("No ownership data exists for this asset in the selected ownership set.");
                    }
                });
        }

        /// <summary>
        /// Anchors the shared info popup to the copy button and forces it visible; it is not hidden
        /// here.
        /// </summary>
        private void ShowInfoPopup(string message)
        {
            ILabelPair[] labelPair = { new IconLabelPair(message) };
            _infoPopup.InitInfo(labelPair);
            _infoPopup.TargetMultiple(_buttonCopyFromExisting.GetComponent<RectTransform>());
            _infoPopup.SetVisibleForced(true);
        }

        /// <summary>
        /// Read-only also hides the edit button, so edit mode cannot be entered from the UI.
        /// </summary>
        private void IsEditable(bool isEditable)
        {
            _isReadOnly = !isEditable;
            _buttonEditOwnership.gameObject.SetActive(isEditable);
        }

        /// <summary>
        /// For assets whose data type is "Licence" and content type "ApplicationArea", both
        /// entering and leaving route to a confirmation that opens a separate modal, and no buttons
        /// or rows change here. Otherwise the edit buttons swap with the edit button and every row
        /// takes the new editable state.
        /// </summary>
        private void SetEditMode(bool isEditing)
        {
            if (_isReadOnly && isEditing) return;

            // Show a modal dialog
            if (_parentAsset.AssetDataType == "Licence" &&
                _parentAsset.AssetContentType == "ApplicationArea")
            {
                SetOpenModalDialog(null);
                return;
            }

            _buttonAddParticipant.gameObject.SetActive(isEditing);
            _confirmCreateButton.gameObject.SetActive(isEditing);
            _buttonDeleteOwnership.gameObject.SetActive(isEditing);
            _buttonCancelEdit.gameObject.SetActive(isEditing);
            _buttonCopyFromExisting.gameObject.SetActive(isEditing);
            _buttonEditOwnership.gameObject.SetActive(!isEditing);

            // Editing always hides the no-data text; outside edit mode it follows the snapshot,
            // not the live rows.
            if (isEditing)
                _noDataText.gameObject.SetActive(false);
            else
                _noDataText.gameObject.SetActive(_originalLicensees.Count == 0);

            // Runs before SetEditable so the rebuilt rows also receive the read-only state.
            if (!isEditing)
                RestoreOriginalParticipants();

            _participants.ForEach(p => p.SetEditable(isEditing));
            _refreshUI?.Invoke();
        }

        /// <summary>
        /// Destroy only takes effect later in the frame, so the list is cleared explicitly to stop
        /// stale rows being counted. Each snapshot entry becomes a read-only row whose dropdown is
        /// set to its company name and whose share text is the share's ToString.
        /// </summary>
        private void RestoreOriginalParticipants()
        {
            foreach (var participant in _participants)
            {
                Destroy(participant.gameObject);
            }

            _participants.Clear();

            foreach (var licensee in _originalLicensees)
            {
                var newParticipant = Instantiate(_participantPrefab, ParticipantsContent);
                newParticipant.Init(licensee.CompanyName, _parentAsset.GetCompanyNames(), CheckCreateButton,
                    OnParticipantRemoved, false);
                newParticipant.ParticipantDropdown.TrySetValue(licensee.CompanyName, true);
                newParticipant.ParticipantShare.text = licensee.CompanyShare.ToString();
                _participants.Add(newParticipant);
            }

            RefreshUIHeight();
        }

        /// <summary>
        /// Called back by a row when it is removed; only drops it from the list, then revalidates
        /// and resizes.
        /// </summary>
        private void OnParticipantRemoved(ParticipantsOwnership participant)
        {
            _participants.Remove(participant);
            CheckCreateButton();
            RefreshUIHeight();
            _refreshUI?.Invoke();
        }

        /// <summary>
        /// Must run before RefreshUIHeight can produce row-based heights, since both cached values
        /// start at zero.
        /// </summary>
        private void PrecalculateUIHeight()
        {
            _participantHeight = _participantPrefab.GetComponent<LayoutElement>().preferredHeight;
            _participantSpacing = ParticipantsContent.GetComponent<VerticalLayoutGroup>().spacing;
        }

        /// <summary>
        /// Example: row height 40 and spacing 10 with three rows gives 40*3 + 10*2 = 140; no rows
        /// gives the fixed 24.
        /// </summary>
        private void RefreshUIHeight()
        {
            if (_participants.Count == 0)
            {
                ParticipantsContent.RectTr()
                    .SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 24);
                return;
            }

            var totalObjectsHeight = _participantHeight * _participants.Count;
            var totalSpacingHeight = _participantSpacing * (_participants.Count - 1);
            var totalHeight = totalObjectsHeight + totalSpacingHeight;

            ParticipantsContent.RectTr()
                .SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so the message names only the first
        /// problem: no rows, a row failing IsValid, then a repeated company name. The share total
        /// is checked last.
        /// </summary>
        private void CheckCreateButton()
        {
            var isValid = true;
            _createButtonErrorMessage = "";

            var participantCount = _participants.Count > 0;
            
            // Duplicate check
            var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            double totalShare = 0;

            if (!participantCount)
            {
                _createButtonErrorMessage = "Please add at least one participant.";
                isValid = false;
            }
            else
            {
                foreach (var p in _participants)
                {
                    if (!p.IsValid())
                    {
                        _createButtonErrorMessage = "All participants must have a company name.";
                        isValid = false;
                        break;
                    }
                    var name = p.ParticipantCompanyName;
                    if (!seenNames.Add(name))
                    {
                        _createButtonErrorMessage = $"Duplicate participant name found: '{name}'.";
                        isValid = false;
                        break;
                    }
                    totalShare += p.Share;
                }
            }

            // Only reached with a valid list, so an empty list reports the participant message,
            // not 0%. The tolerance absorbs floating sums; shares 60 and 30 fail with "Current:
            // 90.00%", while three shares of 33.33 total 99.99 and also fail.
            if (isValid && Math.Abs(totalShare - 100.0) > 0.0001)
            {
                _createButtonErrorMessage = $"Total shares must be equal to 100% (Current: {totalShare:F2}%).";
                isValid = false;
            }

            _createButtonRequirementMet = isValid;
            _confirmCreateButton.interactable = isValid;

            // Null only if this runs before Init creates the handler. Once valid, the popup is
            // forced hidden so a message shown during hover does not stay open.
            if (_confirmButtonHoverHandler != null)
            {
                _confirmButtonHoverHandler.enabled = !isValid;
                if (isValid)
                {
                    _infoPopup.SetVisibleForced(false);
                }
            }
        }

        /// <summary>
        /// Null licensees change nothing; an empty list clears the rows and shows the no-data text.
        /// The snapshot is built from new GenericLicensee objects carrying name, share and dates.
        /// </summary>
        private void PopulateParticipantsFromLicensees(List<GenericLicensee> licensees, string[] availableCompanyNames,
            bool isInEditMode = false)
        {
            if (licensees == null)
                return;

            _noDataText.gameObject.SetActive(licensees.Count == 0);

            foreach (var participant in _participants)
            {
                Destroy(participant.gameObject);
            }

            _participants.Clear();

            foreach (var licensee in licensees)
            {
                var newParticipant = Instantiate(_participantPrefab, ParticipantsContent);
                newParticipant.Init(licensee.CompanyName, availableCompanyNames, CheckCreateButton,
                    OnParticipantRemoved, isInEditMode);
                newParticipant.ParticipantShare.text = licensee.CompanyShare.ToString();
                _participants.Add(newParticipant);
            }

            _originalLicensees = licensees.Select(l => new GenericLicensee(l.CompanyName, l.CompanyShare, l.FromDate, l.ToDate)).ToList();
            RefreshUIHeight();
            _refreshUI?.Invoke();
        }

        /// <summary>
        /// Ensures a content id, builds a DataProvider with a fresh Guid and the current tenant
        /// name, and passes the rows' licensee data to the parent asset.
        /// </summary>
        private void CreateAndPassAssetLicensees(OwnershipSet _ownershipSet)
        {
            if (_contentId == Guid.Empty)
                _contentId = Guid.NewGuid();

            var dataProvider = new DataProvider(Guid.NewGuid(),
                AppManagers.SessionManager.Instance.CurrentUserTenantName, "", "", "");

            var participants = _participants
                .Select(p => p.GetLicenseeData())
                .ToList();

            _parentAsset.CreateAssetOwnership(_contentId, dataProvider, _ownershipSet, participants);
        }

        /// <summary>
        /// Only shows a confirmation next to the delete button; the deletion itself runs in
        /// ConfirmDeleteAssetLicensees if the user accepts.
        /// </summary>
        private void DeleteAssetLicensees()
        {
            var compName = _parentAsset.AssetName.text;

            var text = "You are about to delete all participants for '" + _ownershipSet.Name + "' in the asset '" +
                       compName +
                       "'.";

            AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                _buttonDeleteOwnership.RectTr(),
                ConfirmDeleteAssetLicensees,
                "Delete",
                "Cancel",
                text,
                125);
        }

        /// <summary>
        /// The rows and snapshot are cleared at once, before the remote calls finish, so the UI
        /// shows no participants even if deletion fails. Remotely, the licensee metadata item is
        /// deleted first and the content only after that succeeds; SetEditMode(false) then rebuilds
        /// from the now empty snapshot.
        /// </summary>
        private void ConfirmDeleteAssetLicensees()
        {
            foreach (var participant in _participants)
            {
                Destroy(participant.gameObject);
            }

            _participants.Clear();
            _originalLicensees.Clear();

            // Also removes any other children left under ParticipantsContent, keeping only the
            // no-data text.
            foreach (Transform child in ParticipantsContent)
            {
                if (child.gameObject != _noDataText.gameObject)
                {
                    Destroy(child.gameObject);
                }
            }

            AppManagers.SessionManager.Instance.WebClient.DeleteCosmosItem(_contentId,
                ContentTypeConstants.Licensees, FileNameConstants.MetaDataFileName,
                (req, res) =>
                {
                    if (res.IsSuccess)
                    {
                        AppManagers.SessionManager.Instance.WebClient.DeleteContent(_contentId, (_, res2) =>
                        {
                            if (res2.IsSuccess)
                            {
                                Debug.Log(
                                    $"Successfully deleted AssetLicensees and associated content with ContentId: {_contentId}");
                            }
                        });
                    }
                    else
                    {
                        Debug.LogWarning(
                            $"Failed to delete AssetLicensees with ContentId: {_contentId}. Error: {res.Message}");
                    }
                });

            SetEditMode(false);
            RefreshUIHeight();
            _refreshUI?.Invoke();
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        /// <summary>
        /// Shows a confirmation at the edit button; accepting looks up Application content, finds
        /// the first map object whose ContentId matches this asset and opens it in the
        /// ApplicationAreaDataModal.
        /// </summary>
        private void SetOpenModalDialog(PopupPanel popup)
        {
            var text =
                "To edit the Application Area, a new window will open and this one will close";

            AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning
                .SetWarning(_buttonEditOwnership.RectTr(),
                    () =>
                    {
                        DataTypeContent dataTypeContent;
                        Singleton<ContentManager>.Instance
                            .TryGetDataTypeContent(DataType.Application,
                                out dataTypeContent);
                        foreach (var mapObject in dataTypeContent.MapObjects)
                        {
                            if (mapObject.ContentId.Equals(_parentAsset.AssetId))
                            {
                                AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer
                                    .GetModal<ApplicationAreaDataModal>()
                                    .OpenAndSetCurrent(mapObject, true);
                                break;
                            }
                        }
                    },
                    "Open",
                    "Cancel",
                    text,
                    125);
        }

        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        /// <summary>
        /// Add and confirm use the standard button style; delete, edit, cancel and copy use the
        /// icon style.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            _buttonAddParticipant.StyleButton(style, SelectableStyle.Standard);
            _confirmCreateButton.StyleButton(style, SelectableStyle.Standard);
            _buttonDeleteOwnership.StyleButton(style, SelectableStyle.Icon);
            _buttonEditOwnership.StyleButton(style, SelectableStyle.Icon);
            _buttonCancelEdit.StyleButton(style, SelectableStyle.Icon);
            _buttonCopyFromExisting.StyleButton(style, SelectableStyle.Icon);
            _noDataText.StyleText(TextType.Regular);
        }
    }
}
