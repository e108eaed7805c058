/*
 * Shows a filterable, sortable list of profile sets and their production profiles, with one pooled
 * row item per set under a content container. InitBase wires the column sort buttons and the
 * search box. InitProductionLayout then clears the rows, wraps each incoming set in a
 * PermissionProfileSet and passes each one to UpdateProfileSet, which rebuilds rows, reapplies the
 * search and sorts again only once the last set of the batch has arrived. Row selection goes
 * through HandleSelectionChange, so at most one set shows as selected, and the result is raised on
 * OnProfileSelectedChanged. The owning AttachmentSectionDrawer receives the row count and a forced
 * layout rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class AttachmentProductionLayout : MonoBehaviour
    {
        [SerializeField] private RectTransform _topContent;

        [SerializeField] private TMP_InputField _searchInputField;
        [SerializeField] private Button _resetSearchButton;

        [Space]
        [SerializeField] private RectTransform _headerRow;
        [SerializeField] private TMP_Text _profileSetsHeader;
        [SerializeField] private TMP_Text _productionProfileHeader;
        [SerializeField] private TMP_Text _sheetName;
        [SerializeField] private TMP_Text _resourceClassHeader;
        [SerializeField] private TMP_Text _originalFileHeader;
        [SerializeField] private TMP_Text _sourceHeader;
        [SerializeField] private TMP_Text _yearRangeHeader;
        [SerializeField] private TMP_Text _dateUpdated;
        [FormerlySerializedAs("ownerHeader")] [SerializeField] private TMP_Text _ownerHeader;
        [SerializeField] private Button _profileSetButton;
        [SerializeField] private Button _productionProfileButton;
        [SerializeField] private Button _sheetNameButton;
        [SerializeField] private Button _resourceClassButton;
        [SerializeField] private Button _originalFileButton;
        [SerializeField] private Button _sourceButton;
        [SerializeField] private Button _yearRangeButton;
        [SerializeField] private Button _dateUpdatedButton;
        [SerializeField] private Button _ownerButton;

        [Space]
        [SerializeField] private RectTransform _content;
        [SerializeField] private Image _contentBackground;
        [SerializeField] private RectTransform _addFileButtonContainer;

        /// <summary>
        /// Prefab for each row; the pool's factory instantiates it under _content.
        /// </summary>
        [FormerlySerializedAs("productionUiPrefab")] [FormerlySerializedAs("_productionUiPrefab")] [Header("Prefab")]
        public InfoPanelProfileSetItem profileSetUiPrefab;

        /// <summary>
        /// Rows keyed by the ContentId of their set. AddFile adds an entry after taking a row from
        /// the pool, and RemoveFile removes it after returning the row.
        /// </summary>
        private readonly Dictionary<Guid, InfoPanelProfileSetItem> _files = new();
        /// <summary>
        /// Sets of the current batch with the profiles to show. The keys are PermissionProfileSet
        /// instances, so lookups by id scan the keys with First and compare ContentId.
        /// </summary>
        private readonly Dictionary<PermissionProfileSet, ProductionProfile[]> _profileSets = new();
        /// <summary>
        /// Profile names per set ContentId, filled in SyncList with TryAdd, so an id already
        /// present keeps its first name array until the dictionary is cleared.
        /// </summary>
        public Dictionary<Guid, string[]> ExistingProfileName = new();

        private Pool<InfoPanelProfileSetItem> _fileItemPool;

        /// <summary>
        /// Built lazily on first use from three delegates: one instantiates the prefab under
        /// _content, one activates a row and one deactivates it.
        /// </summary>
        private Pool<InfoPanelProfileSetItem> FileItemPool => _fileItemPool ??= new Pool<InfoPanelProfileSetItem>(
            () => Instantiate(profileSetUiPrefab, _content),
            t => t.gameObject.SetActive(true),
            t => t.gameObject.SetActive(false));

        /// <summary>
        /// Column currently sorted on; ProfileName orders the rows by ProfileSetName in GetSorted.
        /// </summary>
        private ProdSortType _sortType = ProdSortType.ProfileName;
        private bool _reverseSort;

        private AttachmentSectionDrawer _drawer;

        private ProdLayoutType LayoutType { get; set; }

        private IMapObjectIdentifier _mapObject;

        /// <summary>
        /// Static, so the popup found by the first lookup is shared by every instance of this
        /// layout.
        /// </summary>
        private static OptionsPopup _optionsPopup;

        private static OptionsPopup OptionsPopup =>
            _optionsPopup ??= UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();

        /// <summary>
        /// Re-entry guard for HandleSelectionChange.
        /// </summary>
        private bool _selectionHandlingInProgress;

        public Action<ProfileSet> OnProfileSelectedChanged;

        /// <summary>
        /// Each call adds another listener to every button and to the search field, so it belongs
        /// once per instance. The profile set and sheet sort buttons get listeners only in the
        /// InfoPanel layout. It ends by hiding the header and pushing the current row count to the
        /// drawer, if one was given.
        /// </summary>
        public void InitBase(AttachmentSectionDrawer drawer, ProdLayoutType layoutInfo)
        {
            _drawer = drawer;

            _productionProfileButton.onClick.AddListener(() => SetSorting(ProdSortType.ProfileName));

            if (layoutInfo == ProdLayoutType.InfoPanel)
            {
                _sheetNameButton.onClick.AddListener(() => SetSorting(ProdSortType.SheetNumber));
                _profileSetButton.onClick.AddListener(() => SetSorting(ProdSortType.ProfileSetName));
            }

            _resourceClassButton.onClick.AddListener(() => SetSorting(ProdSortType.ResourceClassName));
            _sourceButton.onClick.AddListener(() => SetSorting(ProdSortType.Source));
            _originalFileButton.onClick.AddListener(() => SetSorting(ProdSortType.FileName));
            _yearRangeButton.onClick.AddListener(() => SetSorting(ProdSortType.YearRange));
            _ownerButton.onClick.AddListener(() => SetSorting(ProdSortType.Owner));
            _dateUpdatedButton.onClick.AddListener(() => SetSorting(ProdSortType.DateUpdated));

            _searchInputField.onValueChanged.AddListener(SearchFiles);
            _resetSearchButton.onClick.AddListener(ResetSearchFiles);

            SetHasData(false);

            RefreshDataCount();
        }

        /// <summary>
        /// Number of sets in the current batch, and how many of them UpdateProfileSet has handled
        /// so far; the view is rebuilt when the two match.
        /// </summary>
        private int _profileSetCount = 0;
        private int _profileWithPermissionCount = 0;
        /// <summary>
        /// Raised with true when a batch starts loading permissions. It is raised with false when
        /// the last set reports its permissions loaded, or at once for an empty batch.
        /// </summary>
        public Action<bool> OnLoadingPermissions;

        /// <summary>
        /// Clear runs first, so the rows, sets and names of any previous batch are dropped and the
        /// rows go back to the pool before the new batch is added.
        /// </summary>
        public void InitProductionLayout(Dictionary<ProfileSet, ProductionProfile[]> profilesDict,
            IMapObjectIdentifier mapObject, ProdLayoutType layoutType)
        {
            Clear();

            // Each call gets its own counter, captured by the handlers of this batch only.
            int profileSetCount = 0;

            _profileSetCount = profilesDict.Keys.Count();
            _profileWithPermissionCount = 0;
            _mapObject = mapObject;
            LayoutType = layoutType;

            OnLoadingPermissions?.Invoke(true);
            foreach (var profs in profilesDict.Keys)
            {
                var productionProfiles = profilesDict[profs];
                var ps = new PermissionProfileSet(profs);
                ps.PermissionLoader.OnPermissionsLoaded += () =>
                {
                    // The counter is shared by all the handlers, so only the last set to finish
                    // its permissions sends the end signal. An empty dictionary subscribes nothing
                    // and sends false straight after the loop.
                    if (++profileSetCount != profilesDict.Keys.Count()) return;
                    OnLoadingPermissions?.Invoke(false);
                };

                // UpdateProfileSet is called synchronously inside the loop, not from the
                // permission callbacks, so the rows are built when the loop reaches the last set.
                UpdateProfileSet(ps, productionProfiles);
            }

            if (!profilesDict.Keys.Any())
                OnLoadingPermissions?.Invoke(false);

            // Header and top content show whenever the batch has at least one set, even if every
            // set is then left out for having no profiles.
            SetHasData(profilesDict.Keys.Any());

            // The original file column exists only in the InfoPanel layout.
            _originalFileButton.gameObject.SetActive(layoutType == ProdLayoutType.InfoPanel);
        }


        /// <summary>
        /// Records one set of the batch and rebuilds the view on the call that brings
        /// _profileWithPermissionCount up to _profileSetCount. For example, a batch of 3 sets
        /// returns early on the first two calls. The third call syncs the rows, updates the count,
        /// reapplies the current search text and sort, then rebuilds the drawer layout.
        /// </summary>
        private void UpdateProfileSet(PermissionProfileSet profileSet, ProductionProfile[] profiles)
        {
            // Always show file and subItems when there is no map object because user is uploading new files
            //or if the layout contains files and the file has production profiles
            if (_mapObject?.Reference == null || LayoutType == ProdLayoutType.Import)
            {
                // With no map object reference, or in the import (also for an asset drawn on the
                // map), a set with no profiles is still kept, with an empty array, so that it can
                // take a first profile while uploading.
                _profileSets.TryAdd(profileSet, profiles.HasContent() ? profiles : Array.Empty<ProductionProfile>());
            }
            else if (profiles.HasContent())
            {
                // With a map object reference outside the import layout, a set with no profiles is
                // left out and gets no row, but it still counts toward the batch total below.
                _profileSets.TryAdd(profileSet, profiles);
            }

            _profileWithPermissionCount++;
            if (_profileSetCount != _profileWithPermissionCount)
            {
                return;
            }

            // The background shows only when there is no map object reference.
            _contentBackground.enabled = _mapObject?.Reference == null;
            SyncList();
            RefreshDataCount();


            // Reapplying the text already in the search box and the current sort makes the new
            // rows follow the same filter and order as the old ones did.
            SearchFiles(_searchInputField.text);
            RefreshDataFilesOrder();

            if (_drawer != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(_drawer.transform.RectTr());
        }

        /// <summary>
        /// Brings the rows in line with _profileSets. The sets' ContentIds are the wanted ids,
        /// _files.Keys are the current rows, and AddFile and RemoveFile are the callbacks given to
        /// SyncCollection. It then records the profile names per set.
        /// </summary>
        private void SyncList()
        {
            _profileSets.Keys.Select(f => f.ProfileSet.ContentId).SyncCollection(
                _files.Keys,
                AddFile,
                RemoveFile);

            if (_profileSets.Count > 0)
            {
                foreach (var profilesParent in _profileSets.Keys)
                    ExistingProfileName.TryAdd(profilesParent.ProfileSet.ContentId,
                        _profileSets[profilesParent].Select(f => f.Name).ToArray());
            }
            else
                ExistingProfileName.Clear();

            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        /// <summary>
        /// Builds the row for one set id; the id must belong to a key of _profileSets, since First
        /// throws otherwise.
        /// </summary>
        private void AddFile(Guid fileId)
        {
            var profileSet = _profileSets.Keys.First(f =>
                f.ProfileSet.ContentId == fileId);

            var fileUi = FileItemPool.Get()
                .Init(profileSet, _profileSets[profileSet], OptionsPopup, LayoutType, _mapObject);
            // Reparent and reset the scale after taking the row from the pool.
            fileUi.transform.SetParent(_content);
            fileUi.transform.localScale = Vector3.one;

            // RemoveFile unsubscribes this handler before the row goes back to the pool, so a
            // reused row does not carry it twice.
            fileUi.OnProfileSelected += HandleSelectionChange;
            // Assigned rather than added, so a reused row's old delete callback is replaced.
            fileUi.OnDeleted = () => DeleteSingleFileItem(fileUi);

            // A set with an empty profile array, which is kept only when there is no reference or
            // in the import layout, gets a row whose visibility is toggled off.
            fileUi.ToggleVisibility(_profileSets[profileSet].Length > 0);

            _files.Add(profileSet.ProfileSet.ContentId, fileUi);
        }

        /// <summary>
        /// The id must be a key of _files, since the indexer throws otherwise. The row is detached
        /// from both callbacks before it goes back to the pool.
        /// </summary>
        private void RemoveFile(Guid fileId)
        {
            var item = _files[fileId];
            item.OnDeleted = null;

            _files[fileId].OnProfileSelected -= HandleSelectionChange;
            FileItemPool.Return(item);
            _files.Remove(fileId);
        }

        /// <summary>
        /// Handles a row's own delete. Only the row is removed; the set stays in _profileSets and
        /// ExistingProfileName until the next Clear. Header visibility and the count then follow
        /// the remaining rows.
        /// </summary>
        private void DeleteSingleFileItem(InfoPanelProfileSetItem item)
        {
            RemoveFile(item.ProfileSet.ContentId);

            SetHasData(_files.Count > 0);
            RefreshDataCount();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        /// <summary>
        /// Child index 1 of each sort button is taken as its sort icon image, the same child that
        /// RefreshDataFilesOrder shows, hides and flips. The profile set and sheet columns are
        /// styled only in the InfoPanel layout.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _contentBackground.color = style.UiLight.Alpha(0.75f);

            _searchInputField.StyleInputField(style, false);
            _resetSearchButton.SetSelectableColors(SelectableStyle.Icon);

            new[] { _productionProfileHeader, _resourceClassHeader, _originalFileHeader, _sourceHeader, _yearRangeHeader, _dateUpdated, _ownerHeader }
                .StyleText(TextType.Menu);

            foreach (var sortButton in new[]
                         { _productionProfileButton, _resourceClassButton, _originalFileButton, _yearRangeButton, _dateUpdatedButton, _sourceButton, _ownerButton})
            {
                sortButton.transform.GetChild(1).gameObject.GetComponent<Image>().color = style.IconColor;
            }

            if (LayoutType == ProdLayoutType.InfoPanel)
            {
                _profileSetsHeader.StyleText(TextType.Menu);
                _sheetName.StyleText(TextType.Menu);

                foreach (var sortButton in new[] { _profileSetButton, _sheetNameButton })
                {
                    sortButton.transform.GetChild(1).gameObject.GetComponent<Image>().color = style.IconColor;
                }
            }

            foreach (var file in _files.Values)
            {
                file.SetTheme(style);
            }
        }

        #region sorting and searching

        private void ResetSearchFiles()
        {
            _searchInputField.text = string.Empty;
            SearchFiles(string.Empty);
        }

        /// <summary>
        /// Blank or whitespace input shows every row and clears each row's inner filter. Otherwise
        /// matching is case-insensitive through ToLower. A row whose ProfileSetName contains the
        /// text stays shown and its inner filter is not called. Any other row stays shown only if
        /// its own SearchFiles returns non-zero. For example, "gas" shows a set named "Gas North"
        /// whole, and shows a set "Oil" only if its SearchFiles reports a match.
        /// </summary>
        private void SearchFiles(string search)
        {
            var isNullOrWhiteSpace = search.IsNullOrWhitespace();

            _resetSearchButton.gameObject.SetActive(!isNullOrWhiteSpace);
            if (isNullOrWhiteSpace)
            {
                foreach (var file in _files.Values)
                {
                    file.SearchFiles(string.Empty);
                    file.gameObject.SetActive(true);
                }
            }
            else
            {
                var lowerSearch = search.ToLower();
                foreach (var fileEntry in _files)
                {
                    if (fileEntry.Value.ProfileSetName.ToLower().Contains(lowerSearch))
                    {
                        fileEntry.Value.gameObject.SetActive(true);
                        continue;
                    }

                    fileEntry.Value.gameObject.SetActive(fileEntry.Value.SearchFiles(lowerSearch) != 0);
                }
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        /// <summary>
        /// Clicking the active column flips the direction, and clicking another column switches to
        /// it in ascending order. For example, clicking Owner twice gives Owner descending, and
        /// clicking Source next gives Source ascending.
        /// </summary>
        private void SetSorting(ProdSortType type)
        {
            if (type == _sortType)
            {
                _reverseSort = !_reverseSort;
            }
            else
            {
                _reverseSort = false;
            }

            _sortType = type;
            RefreshDataFilesOrder();
        }

        /// <summary>
        /// Shows the sort icon only on the active column, flipped by a y scale of -1 when the order
        /// is reversed, then applies the order.
        /// </summary>
        private void RefreshDataFilesOrder()
        {
            void SetSortButton(Button button, ProdSortType sort)
            {
                var icon = button.transform.GetChild(1).gameObject;
                icon.SetActive(sort == _sortType);
                icon.transform.localScale = new Vector3(1, _reverseSort ? -1 : 1, 1);
            }

            SetSortButton(_productionProfileButton, ProdSortType.ProfileName);

            if (LayoutType == ProdLayoutType.InfoPanel)
            {
                SetSortButton(_sheetNameButton, ProdSortType.SheetNumber);
                SetSortButton(_profileSetButton, ProdSortType.ProfileSetName);
            }

            SetSortButton(_resourceClassButton, ProdSortType.ResourceClassName);
            SetSortButton(_originalFileButton, ProdSortType.FileName);
            SetSortButton(_sourceButton, ProdSortType.Source);
            SetSortButton(_ownerButton, ProdSortType.Owner);
            SetSortButton(_yearRangeButton, ProdSortType.YearRange);
            SetSortButton(_dateUpdatedButton, ProdSortType.DateUpdated);

            // Enumerating GetSorted runs its lazy ordering. Only the ProfileName sort moves rows.
            // For other columns, the enumeration runs the key selector, which reorders the
            // profiles inside each row while the rows keep their sibling order.
            foreach (var file in GetSorted())
            {
                if (_sortType == ProdSortType.ProfileName)
                    file.transform.SetAsLastSibling();
            }

            // Keeps the add-file container below all the rows.
            _addFileButtonContainer.SetAsLastSibling();
        }

        /// <summary>
        /// For ProfileName, rows are ordered by ProfileSetName in the chosen direction. For any
        /// other column, rows are still keyed by ProfileSetName, and the key selector calls
        /// RefreshProductionProfileOrder on each row. None of this runs until the result is
        /// enumerated.
        /// </summary>
        private IEnumerable<InfoPanelProfileSetItem> GetSorted()
        {
            if (_sortType == ProdSortType.ProfileName)
                return _reverseSort
                    ? _files.OrderByDescending(p => p.Value.ProfileSetName).Select(p => p.Value)
                    : _files.OrderBy(p => p.Value.ProfileSetName).Select(p => p.Value);

            //If you want to change this too, make sure to have the sort also sort the production profile set item
            // Because the search results are based on production profile item and not the profile item itself
            return _reverseSort
                ? _files.OrderByDescending(p =>
                {
                    p.Value.RefreshProductionProfileOrder(_sortType, _reverseSort);
                    return p.Value.ProfileSetName;
                }).Select(p => p.Value)
                : _files.OrderBy(p =>
                {
                    p.Value.RefreshProductionProfileOrder(_sortType, _reverseSort);
                    return p.Value.ProfileSetName;
                }).Select(p => p.Value);
        }

        #endregion

        /// <summary>
        /// Writes the row count to the drawer's counter and does nothing without a drawer.
        /// </summary>
        private void RefreshDataCount()
        {
            if (_drawer == null || _files == null)
                return;
            _drawer.FileCount = _files.Count;
        }

        /// <summary>
        /// The search field is turned on in both cases; only the header row and the top content
        /// follow hasData.
        /// </summary>
        private void SetHasData(bool hasData)
        {
            _searchInputField.gameObject.SetActive(true);
            _headerRow.gameObject.SetActive(hasData);
            _topContent.gameObject.SetActive(hasData);
        }

        /// <summary>
        /// Makes the row with the given id the only selected one, or deselects every row when
        /// isSelected is false. It then raises OnProfileSelectedChanged with the matching set, or
        /// null. The flag makes any call that arrives while the loop runs return at once. The id
        /// must belong to a set in _profileSets, since First throws otherwise.
        /// </summary>
        private void HandleSelectionChange(Guid profileContentId, bool isSelected)
        {
            if (_selectionHandlingInProgress)
                return;

            _selectionHandlingInProgress = true;

            foreach (var ui in _files.Values)
            {
                var shouldBeSelected = ui.ProfileSet.ContentId == profileContentId && isSelected;
                ui.SetSelectedVisuals(shouldBeSelected);
            }

            _selectionHandlingInProgress = false;

            var profileSet = _profileSets.Keys.First(f =>
                f.ProfileSet.ContentId == profileContentId).ProfileSet;
                
            OnProfileSelectedChanged?.Invoke(isSelected ? profileSet : null);
        }

        /// <summary>
        /// The keys are copied with ToList because RemoveFile removes entries from _files during
        /// the loop.
        /// </summary>
        private void Clear()
        {
            _profileSets.Clear();
            ExistingProfileName.Clear();
            foreach (var fileData in _files.Keys.ToList())
            {
                RemoveFile(fileData);
            }
        }
    }
}
