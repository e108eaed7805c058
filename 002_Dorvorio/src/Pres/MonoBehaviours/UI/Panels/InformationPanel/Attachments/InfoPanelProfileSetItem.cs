/*
 * Shows one profile set as a row in a list, with a label, a permission badge, an expand toggle and
 * an options menu, and a child row for each of its production profiles. Init resets the row,
 * stores the set and its profiles, and hooks up the button, the toggle and a permission-loaded
 * event. Child rows are taken from a pool and returned to it, and are keyed by content id in a
 * dictionary. Share, rename and delete run from a popup menu that is built only after permissions
 * have loaded. Search, sorting, theming and hover or selection visuals then work on the child rows
 * held in that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class InfoPanelProfileSetItem : MonoBehaviour, IListItemSelectable, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Raised with the set's ContentId and true when the set's button is clicked, but only if
        /// the loaded permissions allow writing.
        /// </summary>
        public Action<Guid, bool> OnProfileSelected;
        public bool IsSelected = false;
        public Action<string> OnRenamed;
        [SerializeField] private CanvasGroup _canvasGroup;
        
        [FormerlySerializedAs("_productionProfileLabel")]
        [Header("ProductionInfo")]
        [SerializeField] private TMP_Text _profileSetLabel;
        
        // Parent content objects
        [FormerlySerializedAs("profileSetUiPrefab")]
        [Header("Prefab")]
        public InfoPanelProductionProfileItem _productionProfileUiPrefab;
        
        /// <summary>
        /// Child rows that are currently shown, keyed by production profile ContentId. SyncList and
        /// RemoveFile keep it matched to the pool's active items.
        /// </summary>
        readonly Dictionary<Guid, InfoPanelProductionProfileItem> _files = new Dictionary<Guid, InfoPanelProductionProfileItem>();
        [FormerlySerializedAs("_profileSetContainer")]
        [SerializeField]
        private RectTransform _profileContainer;

        [SerializeField] private Button _profileSetButton;
        
        [Header("Profile set toggle ")]
        [SerializeField] private Toggle _profileSetToggle;
        [SerializeField] private RectTransform _profileSetToggleIcon;
        [SerializeField] private Image _hoverBackground;
        [SerializeField] private Image _selectedIndicator;

        // Option menu
        [Header("Option menu")]
        [SerializeField] private FadeableElement _menuFader;
        [SerializeField] private Button _menuButton;
        [SerializeField] private ClickHandler _menuTrigger;
        
        // Sprites
        [Header("Sprites")]
        [SerializeField] private Sprite _shareSprite;
        [SerializeField] private Sprite _deleteSprite;
        [SerializeField] private Sprite _renameSprite;
        [SerializeField] private PermissionVisualizer _permissionVisualizer;
        
        /// <summary>
        /// Backing field for FileItemPool. It stays null until the pool is first used.
        /// </summary>
        private Pool<InfoPanelProductionProfileItem> _fileItemPool;
        /// <summary>
        /// The full list of the set's profiles. It is kept while the row is collapsed, so expanding
        /// can rebuild the rows from it, and single deletions filter it.
        /// </summary>
        private ProductionProfile[] _productionProfiles;
        
        public ProfileSet ProfileSet;
        public string ProfileSetName;
        public Action OnClicked { get; set; }
        public Action OnDeleted { get; set; }
        
        /// <summary>
        /// The pool is created lazily on first access. New items are instantiated under
        /// _profileContainer, items are activated when taken and deactivated when returned.
        /// </summary>
        private Pool<InfoPanelProductionProfileItem> FileItemPool => _fileItemPool ??= new Pool<InfoPanelProductionProfileItem>(
            () => Instantiate(_productionProfileUiPrefab, _profileContainer),
            t => t.gameObject.SetActive(true),
            t => t.gameObject.SetActive(false));
        
        private PopupsContainer Popups => UiManager.Instance.Canvases.MainCanvas.PopupsContainer;

        
        private OptionsPopup _menuPopup;
        private IMapObjectIdentifier _mapObject;
        /// <summary>
        /// The set whose permissions drive the menu and the select check. A rename replaces this
        /// object with a new PermissionProfileSet.
        /// </summary>
        private PermissionProfileSet _permissionProfileSet;
        /// <summary>
        /// Holds the set whose loader got OnMenuPermissionsLoaded, so Clear and OnDestroy can
        /// unsubscribe from the same loader even after _permissionProfileSet has been replaced.
        /// </summary>
        private PermissionProfileSet _menuLoaderProfileSet;
        private bool _isHovered;
        
        private ProdLayoutType LayoutType { get; set; }

        public RectTransform RectTr { get; }

        private bool _baseInitialized = false;
        /// <summary>
        /// Clear runs first, so a pooled row that is used again drops its old handlers and child
        /// rows before it takes new data. Returns this so callers can chain the call.
        /// </summary>
        public InfoPanelProfileSetItem Init(PermissionProfileSet profileSet, ProductionProfile[] productionProfiles, OptionsPopup optionsPopup, ProdLayoutType layoutType, IMapObjectIdentifier mapObjectIdentifier)
        {
            Clear();
            LayoutType = layoutType;
            _canvasGroup.interactable = true;
            _productionProfiles = productionProfiles;
            ProfileSet = profileSet.ProfileSet;
            _permissionProfileSet = profileSet;
            _profileSetLabel.text = ProfileSet.Name;
            ProfileSetName = ProfileSet.Name;
            _mapObject = mapObjectIdentifier;
            
            _permissionVisualizer.Init(_permissionProfileSet, true);
            // The toggle is wired, and the list is filled, only when there is at least one
            // profile. It starts expanded only in the InfoPanel layout.
            if (productionProfiles.Length > 0)
            {
                ToggleExpanded(LayoutType == ProdLayoutType.InfoPanel);
                _profileSetToggle.onValueChanged.AddListener(ToggleExpanded);
            }
            
            _menuPopup = optionsPopup;
            // The menu trigger stays hidden until the permission loader raises
            // OnPermissionsLoaded, which calls OnMenuPermissionsLoaded.
            _menuTrigger.gameObject.SetActive(false);
            _menuLoaderProfileSet = profileSet;
            profileSet.PermissionLoader.OnPermissionsLoaded += OnMenuPermissionsLoaded;

            _menuButton.gameObject.SetActive(layoutType != ProdLayoutType.MoveProfileSet);
            
            _profileSetToggle.gameObject.SetActive(productionProfiles.Length > 0);
            
            _profileSetButton.onClick.AddListener(OnProfileSetSelected);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Runs when permissions arrive. It shows the trigger for every layout except
        /// MoveProfileSet and registers OpenMenu as the trigger's action on the shared popup.
        /// </summary>
        private void OnMenuPermissionsLoaded()
        {
            _menuTrigger.gameObject.SetActive(LayoutType != ProdLayoutType.MoveProfileSet);
            _menuPopup.AddTrigger(_menuTrigger, OpenMenu);
        }

        /// <summary>
        /// Rebuilds the child container right away, then the RectTransform three levels above this
        /// row, so an expand, collapse or filter resizes the enclosing list in the same frame. The
        /// cast yields null if that ancestor is not a RectTransform.
        /// </summary>
        private void ForceUpdateLayout()
        {
            var rectTransform = transform.RectTr(); 
            LayoutRebuilder.ForceRebuildLayoutImmediate(_profileContainer);
            if (rectTransform.parent.parent.parent != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform.parent.parent.parent as RectTransform);
            }
        }


        /// <summary>
        /// Rotates the arrow (the two angles are passed to RotateArrowIcon) and collapses by
        /// syncing against an empty array, so collapsing returns every child row to the pool.
        /// </summary>
        private void ToggleExpanded(bool isExpanded)
        {
            ComponentStyling.RotateArrowIcon(_profileSetToggleIcon, isExpanded, 270, 180);
            SyncList(isExpanded ? _productionProfiles : Array.Empty<ProductionProfile>());


        }
        
                
        /// <summary>
        /// Passes SyncCollection the wanted ids, the current _files keys, a callback that builds a
        /// row for an id, and RemoveFile to drop one. For example, wanted {A,B} with shown {B,C}
        /// should add A and remove C.
        /// </summary>
        private void SyncList(ProductionProfile[] productionProfiles)
        {
            productionProfiles.Select(x => x.ContentId).SyncCollection(
                _files.Keys,
                (Guid fileId) =>
                {
                    // The id came from this same array, so First finds a match, but if ids repeat
                    // only the first profile with that id is used.
                    var productionProfileInfo = productionProfiles.First(f => f.ContentId == fileId);
                    var fileUi = FileItemPool.Get().Init(
                        productionProfileInfo, 
                        ProfileSet, 
                        LayoutType, 
                        null
                        );
                    var fileUiTransform = fileUi.transform;
                    // The pooled item may have been created elsewhere, so it is moved back under
                    // the container and its scale is reset to one.
                    fileUiTransform.SetParent(_profileContainer);
                    fileUiTransform.localScale = Vector3.one;

                    // Lets a child row remove itself. RemoveFile clears this delegate before the
                    // row goes back to the pool.
                    fileUi.OnDeleted = () => DeleteSingleFileItem(fileUi);
                    _files.Add(productionProfileInfo.ContentId, fileUi);
                },
                RemoveFile);
            
            ForceUpdateLayout();
        }
        
        /// <summary>
        /// A null loader or unloaded permissions fail the pattern check, so nothing is raised.
        /// </summary>
        private void OnProfileSetSelected()
        {
            var permissionLoader = _permissionProfileSet.PermissionLoader;
            var permissions = permissionLoader?.Permissions;
            if(permissions is { CanWrite: true }) OnProfileSelected?.Invoke(ProfileSet.ContentId, true);
        }

        public void ToggleVisibility(bool isVisible)
        {
            _profileSetToggle.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// The menu rows come from a lazy iterator, so the share level is read when the popup
        /// enumerates them, not when OpenMenu runs. If Permissions is null the level is the enum
        /// value cast from 0.
        /// </summary>
        private void OpenMenu()
        {
            var header = _permissionProfileSet.ProfileSet.Name;
            var description = "";
            IEnumerable<IMenuRow> Iter()
            {
                var shareLevel = (ShareLevel)(_permissionProfileSet.PermissionLoader.Permissions?.ShareLevel ?? 0);
                yield return new MenuRowText(header, MenuRowTextType.Header);
                if (!description.IsNullOrWhitespace() && description != header) yield return new MenuRowText(description, MenuRowTextType.Note);

                yield return new MenuRowSpacing(SpacingType.SeparatorLine);
                // Before the share popup is set up, the other content popups are hidden. The
                // refresh handler is removed and then added again, so repeated opening never
                // leaves it attached more than once.
                yield return new SubMenu(SharePopup.GetShareOptionName(shareLevel), _shareSprite, Popups.GetPopup<SharePopup>, popup =>
                {
                    Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
                    Popups.GetPopupNullable<RenameContentPopup>()?.Hide();
                    Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
                    Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();
                    
                    _permissionProfileSet.PermissionLoader.OnPermissionsLoaded -= RefreshProductionProfilePermission;
                    (popup as SharePopup).InitPermissions(
                        _permissionProfileSet.PermissionLoader,
                        ProfileSetName,
                        ProfileSet.ContentId,
                        _productionProfiles.Select(x => x.ContentId).ToArray(),
                        (ShareLevel)(_permissionProfileSet.PermissionLoader.Permissions?.ShareLevel ?? 0));
                    _permissionProfileSet.PermissionLoader.OnPermissionsLoaded += RefreshProductionProfilePermission;
                });
                // Only the Admin share level gets Rename and Delete. Every other level gets a note
                // row instead.
                if(shareLevel == ShareLevel.Admin)
                {
                    yield return new SubMenu("Rename", _renameSprite, Popups.GetPopup<RenameContentPopup>, popup =>
                    {
                        Popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
                        Popups.GetPopupNullable<SharePopup>()?.Hide();
                        Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
                        Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();

                        (popup as RenameContentPopup).InitProfileSet(_permissionProfileSet.ProfileSet, newName =>
                        {
                            _profileSetLabel.text = newName;
                            ProfileSetName = newName;
                            _permissionProfileSet = new PermissionProfileSet(ProfileSet);
                        });
                    });
                    yield return new LabeledAction("Delete", _deleteSprite, () =>
                    {
                        Popups.GetPopupNullable<SharePopup>()?.Hide();
                        Popups.GetPopupNullable<RenameContentPopup>()?.Hide();
                        Popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
                        Popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();

                        // The default warning, used when the lookup fails or when no profile
                        // points at another object.
                        var warningMessage = "Deleting a profile set will also delete the attached profiles";
                        if (ProfileSet != null)
                        {
                            DataManagerFactory.GetPortfolioManager().GetProductionProfilesInProfileSet(ProfileSet, (profiles, success) =>
                            {
                                if (success)
                                {
                                    if (profiles.HasContent())
                                    {
                                        // Profiles whose ReferenceContentId differs from the
                                        // current map object belong to other objects. They are
                                        // listed once per ReferenceContentName, so two profiles on
                                        // the same object give a single line.
                                        var linkedProductionProfiles = profiles.Where(item => item.ReferenceContentId != _mapObject.ContentId).ToArray();
                                        if (linkedProductionProfiles is { Length: > 0 })
                                        {
                                            var distinctProductionProfiles = linkedProductionProfiles.DistinctBy(item => item.ReferenceContentName);
                                            warningMessage =
                                                $"Warning! By deleting {ProfileSet.Name}, you will also delete profiles attached to: \n";

                                            foreach (var profile in distinctProductionProfiles)
                                                warningMessage += $"- {profile.ReferenceContentName}\n";
                                        }
                                    }

                                    // The confirm dialog is anchored to the menu button, and
                                    // DeleteProfileSet runs only if the user confirms.
                                    UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                                        _menuButton.RectTr(),
                                        DeleteProfileSet,
                                        "Delete",
                                        "Cancel",
                                        warningMessage, 125);
                                }
                                else
                                {
                                    UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                                        _menuButton.RectTr(),
                                        DeleteProfileSet,
                                        "Delete",
                                        "Cancel",
                                        warningMessage, 125);
                                }
                            });
                        }
                    });
                }
                else
                {
                    yield return new MenuRowText("Only admin can delete", MenuRowTextType.Note);
                }
            }

            // Without loaded permissions the call returns without showing any menu.
            if(_permissionProfileSet.PermissionLoader.HasPermissionsLoaded)_menuPopup.Init(Iter(), Alignment.Right, 130);
        }
        /// <summary>
        /// Throws if fileId is not in _files. The delegate is cleared before the row returns to the
        /// pool so a reused item cannot delete through this row.
        /// </summary>
        private void RemoveFile(Guid fileId)
        {
            var itemUi = _files[fileId];
            itemUi.OnDeleted = null;
            FileItemPool.Return(itemUi);
            _files.Remove(fileId);
        }

        /// <summary>
        /// Removes the row and drops the profile from _productionProfiles, so a later expand or
        /// sync does not bring it back. If it was the last row, OnDeleted is raised.
        /// </summary>
        private void DeleteSingleFileItem(InfoPanelProductionProfileItem item)
        {
            RemoveFile(item.ProductionProfileInfo.ContentId);
            _productionProfiles = _productionProfiles.Where(x => x.ContentId != item.ProductionProfileInfo.ContentId).ToArray();

            if (_files.Count == 0)
                OnDeleted?.Invoke();

            SyncList(_productionProfiles);
            ForceUpdateLayout();
        }

        /// <summary>
        /// Styles the row, its permission badge and every child row that is currently shown. The
        /// hover tint is 20% of the way from UiLight to UiActivePrimary.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(_profileSetLabel, TextType.Regular);
            ComponentStyling.SetSelectableColors(_menuButton, SelectableStyle.Icon);
            _permissionVisualizer.SetTheme(style);
            ComponentStyling.StyleIcon(_profileSetToggleIcon.GetComponent<Image>(), style);
            foreach (var profile in _files.Values)
            {
                profile.SetTheme(style);
            }
            _hoverBackground.color = Color.Lerp(style.UiLight, style.UiActivePrimary, 0.2f);
            _selectedIndicator.color = style.UiActivePrimary;
        }

        /// <summary>
        /// Shows only the child rows whose profile name contains the search text, ignoring case,
        /// and returns how many are visible. An empty or whitespace search shows them all. For
        /// example, "oil" against "Oil North" and "Gas" returns 1.
        /// </summary>
        public int SearchFiles(string search)
        {
            var searchIsNullOrWhitespace = search.IsNullOrWhitespace();
            var count = 0;
            if (searchIsNullOrWhitespace)
            {
                foreach (var obj in _files.Values)
                {
                    count++;
                    obj.gameObject.SetActive(true);
                }
            }
            else
            {
                var lowerSearch = search.ToLower();
                foreach (var prodData in _files)
                {
                    var nameContainsSearch = prodData.Value.ProductionProfileInfo.ProductionProfileName.ToLower().Contains(lowerSearch);
                    count += nameContainsSearch ? 1 : 0;
                    prodData.Value.gameObject.SetActive(nameContainsSearch);
                }
            }
            ForceUpdateLayout();
            return count;
        }

        /// <summary>
        /// Interaction is turned off while the request runs. On success OnDeleted is raised so the
        /// owner can remove the row. On failure interaction is turned back on and the message is
        /// logged.
        /// </summary>
        private void DeleteProfileSet()
        {
            _canvasGroup.interactable = false;
            DataManagerFactory.GetPortfolioManager().DeleteProfileSet(ProfileSet, (success, message) =>
            {
                if (success)
                {
                    OnDeleted?.Invoke();
                    Debug.Log($"Successfully deleted {ProfileSet.Name} production profile");
                }
                else
                {
                    _canvasGroup.interactable = true;
                    Debug.LogError($"Failed deleting production profile. {message}");
                }
            });
        }

        /// <summary>
        /// Moving each row to the last sibling in sorted order leaves the container's child order
        /// equal to the sort, e.g. sorted C, A, B ends as C, A, B.
        /// </summary>
        public void RefreshProductionProfileOrder(ProdSortType sortType, bool reverseSort)
        {
            foreach (var data in GetSorted(sortType, reverseSort))
            {
                data.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Each case sorts on one profile field, ascending or, when reverseSort is set, descending.
        /// Any value with no case, such as ProfileSetName, reaches the default and throws.
        /// </summary>
        private IEnumerable<InfoPanelProductionProfileItem> GetSorted(ProdSortType sortType, bool reverseSort)
        {
            switch (sortType)
            {
                case ProdSortType.ProfileName:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.ProductionProfileName).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.ProductionProfileName).Select(p => p.Value);
                case ProdSortType.ResourceClassName:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.ResourceClassName).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.ResourceClassName).Select(p => p.Value);
                case ProdSortType.SheetNumber:
                    return reverseSort ? _files.OrderByDescending(p => GetSheetNumber(p.Value.ProductionProfileInfo.SheetName)).Select(p => p.Value) : _files.OrderBy(p => GetSheetNumber(p.Value.ProductionProfileInfo.SheetName)).Select(p => p.Value);
                case ProdSortType.FileName:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.FileName).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.FileName).Select(p => p.Value);
                case ProdSortType.Source:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.Source).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.Source).Select(p => p.Value);
                case ProdSortType.Owner:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.Owner).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.Owner).Select(p => p.Value);
                case ProdSortType.YearRange:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.DateRange).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.DateRange).Select(p => p.Value);
                case ProdSortType.DateUpdated:
                    return reverseSort ? _files.OrderByDescending(p => p.Value.ProductionProfileInfo.DateModified).Select(p => p.Value) : _files.OrderBy(p => p.Value.ProductionProfileInfo.DateModified).Select(p => p.Value);
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortType), sortType, null);
            }
        }

        /// <summary>
        /// Attached while the share popup is set up, so reloaded permissions update each child
        /// row's badge.
        /// </summary>
        private void RefreshProductionProfilePermission()
        {
            foreach (var file in _files.Values)
            {
                file.RefreshPermissionVisualizer();
            }
        }

        /// <summary>
        /// Takes the second underscore-separated part as the number, e.g. "Sheet_12_A" gives 12. It
        /// returns 0 for null, empty, text containing "N/A", a name with no underscore, or a part
        /// that is not an integer.
        /// </summary>
        private int GetSheetNumber(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName) || sheetName.Contains("N/A"))
                return 0;

            var indexSheetNumber = 1;
            var words = sheetName.Split('_');
            return words.Length > indexSheetNumber && int.TryParse(words[indexSheetNumber], out var sheetNumber) ? sheetNumber : 0;
        }

        /// <summary>
        /// Unsubscribes from the earlier loader and button, and collapses the row, which syncs the
        /// list to empty and returns the child rows. It also resets the selection and hover
        /// visuals.
        /// </summary>
        private void Clear()
        {
            if (_menuLoaderProfileSet != null)
            {
                _menuLoaderProfileSet.PermissionLoader.OnPermissionsLoaded -= OnMenuPermissionsLoaded;
                _menuLoaderProfileSet = null;
            }
            _profileSetButton.onClick.RemoveListener(OnProfileSetSelected);
            
            // Because this sync removes every child row, _files is already empty when the loop
            // below runs.
            ToggleExpanded(false);
            foreach (var profileId in _files.Keys)
            {
                RemoveFile(profileId);
            }

            ProfileSet = null;
            _selectedIndicator.enabled = false;
            _hoverBackground.enabled = false;
            IsSelected = false;
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            if (_menuLoaderProfileSet != null)
            {
                _menuLoaderProfileSet.PermissionLoader.OnPermissionsLoaded -= OnMenuPermissionsLoaded;
            }
            // The Unity object bool check skips a popup that is unassigned or already destroyed.
            if (_menuPopup)
            {
                _menuPopup.RemoveTrigger(_menuTrigger, true);
            }
        }

        /// <summary>
        /// Ignored in the InfoPanel layout. Selecting also hides the hover background, so the two
        /// visuals never show at once.
        /// </summary>
        public void SetSelectedVisuals(bool isSelected)
        {
            if (LayoutType == ProdLayoutType.InfoPanel) return;
            
            _selectedIndicator.enabled = isSelected;
            _hoverBackground.enabled = false;
            IsSelected = isSelected;
        }

        /// <summary>
        /// Hover highlighting is off in the InfoPanel layout and while the row is selected.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (LayoutType == ProdLayoutType.InfoPanel) return;
            if (IsSelected) return;

            _isHovered = true;
            _hoverBackground.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if(LayoutType == ProdLayoutType.InfoPanel) return;
            if (IsSelected) return;
            
            _isHovered = false;
            _hoverBackground.enabled = false;
        }
    }

    /// <summary>
    /// Sort keys passed to RefreshProductionProfileOrder. Each maps to a field of the child rows'
    /// profile info.
    /// </summary>
    public enum ProdSortType
    {
        ProfileSetName,
        ProfileName,
        ResourceClassName,
        SheetNumber,
        FileName,
        Source,
        Owner,
        YearRange,
        DateUpdated
    }
}
