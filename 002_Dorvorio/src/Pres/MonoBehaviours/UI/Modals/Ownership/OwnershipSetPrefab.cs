/*
 * Displays one ownership set as a row with a name, a permission view, a remove button and an
 * options menu. Init stores the set, its permission wrapper and three callbacks, wires the remove
 * button and the menu trigger, and subscribes to theme changes, which OnDestroy removes. Opening
 * the menu builds rows from the loaded share level: a share entry in every case, and rename and
 * delete only for admins. Delete first shows a warning listing the affected assets, then asks the
 * portfolio manager to delete, and only on success fires the deleted callback and destroys the
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Ownership;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    public class OwnershipSetPrefab : MonoBehaviour
    {
        /// <summary>
        /// Shown only for admins in Init; also used as the anchor rectangle for the delete warning.
        /// </summary>
        [SerializeField] private Button _menuOwnershipButton;
        [SerializeField] private ClickHandler _menuOwnershipTrigger;
        /// <summary>
        /// Shared options popup taken from the main canvas in Init; the same instance is
        /// re-initialised on every menu opening.
        /// </summary>
        private OptionsPopup _menuPopup;

        [SerializeField] private TextMeshProUGUI _ownershipNameText;
        [SerializeField] private Button _removeOwnershipButton;
        [SerializeField] private PermissionVisualizer _permissionVisualizer;

        /// <summary>
        /// Replaced by a new instance on rename, so later menu actions and callbacks use the
        /// renamed set.
        /// </summary>
        private OwnershipSet _ownershipSet;
        private PermissionOwnershipSet _permissionOwnershipSet;

        [Header("Sprites")]
        [SerializeField] private Sprite _shareSprite;
        [SerializeField] private Sprite _deleteSprite;
        [SerializeField] private Sprite _renameSprite;

        /// <summary>
        /// Callbacks given by the owner of the row; each receives the set this row held at the time
        /// of the action.
        /// </summary>
        private Action<OwnershipSet> _onOwnershipRemoved;
        private Action<string, OwnershipSet> _onOwnershipRenamed;
        private Action<OwnershipSet> _onOwnershipDeleted;
        /// <summary>
        /// Resolved again on each access, so popups always come from the current main canvas.
        /// </summary>
        private PopupsContainer Popups => AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer;

        /// <summary>
        /// Each call adds a remove listener, a menu trigger and a theme subscription without
        /// clearing earlier ones. Permissions are read once here, so the menu button's visibility
        /// reflects the share level loaded at this point.
        /// </summary>
        public void Init(OwnershipSet ownershipSet, PermissionOwnershipSet permissionSet,
            Action<OwnershipSet> onOwnershipRemoved, Action<string, OwnershipSet> onOwnershipRenamed,
            Action<OwnershipSet> onOwnershipDeleted)
        {
            _ownershipSet = ownershipSet;
            _ownershipNameText.text = ownershipSet.Name;
            _onOwnershipRemoved = onOwnershipRemoved;
            _onOwnershipRenamed = onOwnershipRenamed;
            _onOwnershipDeleted = onOwnershipDeleted;
            _permissionOwnershipSet = permissionSet;
            _removeOwnershipButton.onClick.AddListener(() => RemoveOwnership());
            _menuPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            _permissionVisualizer.Init(_permissionOwnershipSet, false);
            
            // When permissions are not loaded yet, Permissions is null and the comparison is
            // false; the button is only switched on here, never off.
            if (_permissionOwnershipSet.PermissionLoader.Permissions?.ShareLevel == ShareLevel.Admin)
            {
                _menuOwnershipButton.gameObject.SetActive(true);
            }
            
            _menuPopup.AddTrigger(_menuOwnershipTrigger, OpenMenu);
            
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            // Applies the current theme immediately, since the subscription above only reacts to
            // later changes.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Only notifies the owner and removes the row; no portfolio manager call is made. Destroy
        /// takes effect at the end of the frame, after the callback has run.
        /// </summary>
        private void RemoveOwnership()
        {
            _onOwnershipRemoved?.Invoke(_ownershipSet);
            Destroy(gameObject);
        }

        /// <summary>
        /// Reached only from the successful server delete, so the row disappears only once the set
        /// is actually gone.
        /// </summary>
        private void DeleteOwnership()
        {
            _onOwnershipDeleted?.Invoke(_ownershipSet);
            Destroy(gameObject);
        }
        
        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }
        
        private void SetTheme(IUiStyle style)
        {
            _ownershipNameText.StyleText();
            _removeOwnershipButton.StyleButton(style, SelectableStyle.Icon, true);
            _menuOwnershipButton.StyleButton(style, SelectableStyle.Icon, true);
        }


        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }
        
        /// <summary>
        /// Does nothing until permissions have loaded. The description is always empty here, so the
        /// note row in Menu is skipped.
        /// </summary>
        private void OpenMenu()
        {
            string header = _ownershipSet.Name;
            string description = "";

            if (_permissionOwnershipSet.PermissionLoader.HasPermissionsLoaded)
            {
                _menuPopup.Init(Menu(), Alignment.Right, 130);
            }


            // Local iterator: its body runs when the popup enumerates the rows, so the share level
            // is read at that moment and falls back to the enum default when permissions are null.
            IEnumerable<IMenuRow> Menu()
            {
                ShareLevel shareLevel = _permissionOwnershipSet.PermissionLoader.Permissions?.ShareLevel ?? default;
                yield return new MenuRowText(header, MenuRowTextType.Header);
                if (!description.IsNullOrWhitespace() && description != header) yield return new MenuRowText(description, MenuRowTextType.Note);
             
 
                yield return new MenuRowSpacing(SpacingType.SeparatorLine);
                yield return new SubMenu($"{SharePopup.GetShareOptionName(shareLevel)}", _shareSprite, Popups.GetPopup<SharePopup>, p =>
                {
                    // Hides the rename and delete popups so only one of the three panels is open
                    // at a time; the other entries do the same for their own panels.
                    Popups.GetPopupNullable<RenameContentPopup>()?.Hide();
                    Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
                    (p as SharePopup).InitPermissions(_permissionOwnershipSet.PermissionLoader, _ownershipSet.Name, _ownershipSet.ContentId, Array.Empty<Guid>(), _permissionOwnershipSet.PermissionLoader.Permissions?.ShareLevel ?? default);
                });
                if (shareLevel == ShareLevel.Admin)
                {
                    yield return new SubMenu("Rename", _renameSprite, Popups.GetPopup<RenameContentPopup>, p =>
                    {
                        Popups.GetPopupNullable<SharePopup>()?.Hide();
                        Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();

                        (p as RenameContentPopup).InitOwnershipSet(_ownershipSet, (newName) =>
                        {
                            _ownershipNameText.text = newName;
                            // The old name is captured before the set is replaced, so the owner
                            // can find the entry stored under it.
                            string oldName = _ownershipSet.Name;
                            // The rebuilt set keeps the description, content id, data provider and
                            // audit info; only the name changes.
                            _ownershipSet = new OwnershipSet(newName, _ownershipSet.Description, _ownershipSet.ContentId, _ownershipSet.DataProvider, _ownershipSet.AuditInfo);
                            _permissionOwnershipSet = new PermissionOwnershipSet(_ownershipSet, false);
                            _onOwnershipRenamed?.Invoke(oldName, _ownershipSet);
                        });

                    });
                    yield return new LabeledAction("Delete", _deleteSprite, () =>
                    {
                        // Calls the overload with a popup parameter, which shows the confirmation
                        // rather than deleting; the argument is not used.
                        DeleteOwnershipSet(null);
                    });
                }
                else
                {
                    yield return new MenuRowText($"Only admin can delete", MenuRowTextType.Note);
                }
            }
        }

        /// <summary>
        /// Hides the share and rename popups, then asks for the asset ownerships in this set. On
        /// success with entries, the message lists each distinct ReferenceContentName; for example,
        /// entries named A, A and B give the lines "- A" and "- B". On failure or no entries, the
        /// default message is kept. In all cases the warning's confirm action is the parameterless
        /// overload.
        /// </summary>
        private void DeleteOwnershipSet(PopupPanel popup)
        {
            Popups.GetPopupNullable<SharePopup>()?.Hide();
            Popups.GetPopupNullable<RenameContentPopup>()?.Hide();

            string warningMessage = $"Deleting ownership set '{_ownershipSet.Name}' will also remove all attached ownership data.";
            if (_ownershipSet is not null)
                DataManagerFactory.GetPortfolioManager().GetAssetOwnershipInOwnershipSet(_ownershipSet, (assetsOwnership, success) =>
                {
                    if (success)
                    {
                        if (assetsOwnership.HasContent() && assetsOwnership != null && assetsOwnership.Length > 0)
                        {
                            IEnumerable<AssetOwnership> distinctAssets = assetsOwnership.DistinctBy(item => item.ReferenceContentName);

                            warningMessage = $"Warning! By deleting {_ownershipSet.Name}, you will also delete AssetsOwnership attached to: \n";
                            foreach (AssetOwnership asset in distinctAssets)
                            {
                                warningMessage += $"- {asset.ReferenceContentName}\n";
                            }
                        }
                        AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(_menuOwnershipButton.RectTr(), DeleteOwnershipSet, "Delete", "Cancel",
                        warningMessage, 125);

                    }
                    else
                    {
                        AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(_menuOwnershipButton.RectTr(), DeleteOwnershipSet, "Delete", "Cancel",
                            warningMessage, 125);
                    }
                });
        }

        private void DeleteOwnershipSet()
        {
            // Performs the actual delete; the row is destroyed only on success, and on failure the
            // server message is logged and the row stays.
            DataManagerFactory.GetPortfolioManager().DeleteOwnershipSet(_ownershipSet, (bool success, string message) =>
            {
                if (success)
                {
                    DeleteOwnership();
                    Debug.Log($"Successfully deleted {_ownershipSet.Name} AssetsOwnership");
                }
                else
                {
                    Debug.LogError($"Failed deleting AssetsOwnership. " + message);
                }
            });
        }
    }
}
