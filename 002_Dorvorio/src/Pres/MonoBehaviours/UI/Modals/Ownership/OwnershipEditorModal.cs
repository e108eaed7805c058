/*
 * Drives a modal for editing asset ownership: the user picks jurisdictions or oil and gas
 * contracts, either through a method call or a left-side list, then picks ownership sets from a
 * dropdown, and each asset row gets one column per chosen set filled with licensee shares fetched
 * from the web client. Init starts LoadInitialData, which loads company names, the available sets
 * and each set's permissions; SelectAssets and AddAssetsToViewAsync wait on that task before
 * building rows. Assets of other data types are first swapped for their owners through chunked
 * bulk requests, and the assets each row owns are listed in a right-side panel whose elements are
 * height-matched to the rows. Sets move from _availableOwnerships to _selectedOwnershipsSet when
 * added and back when removed or cleared, and two counters keep the loading bars up while
 * overlapping requests run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EGIS.ShapeFileLib;
using GeoJSON.Net.Feature;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Ownership;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.API;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataType = Dorvorio.Shared.Models.Internal.DataManagement.DataType;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    /// <summary>
    /// The UI is wired only on the first Init, while data is reloaded on every Init, so state in
    /// the dictionaries and lists below outlives reopening the modal until SelectAssets or ClearAll
    /// resets it.
    /// </summary>
    public class OwnershipEditorModal : ModalBase
    {
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Transform _contentOwnership;
        /// <summary>
        /// Its width is the minimum width RefreshUI gives the set header and the vertical scroll
        /// content, so the columns fill the visible area even when few sets are chosen.
        /// </summary>
        [SerializeField] private ScrollRect _scrollRectHorizontal;
        /// <summary>
        /// Resized horizontally by RefreshUI to the same width as the set header, so asset rows
        /// line up with the set columns above them.
        /// </summary>
        [SerializeField] private ScrollRect _scrollRectVertical;
        /// <summary>
        /// Instantiated once per asset under _contentOwnership; each instance holds one ownership
        /// row per selected set and is the value stored in _assetOwnerships.
        /// </summary>
        [SerializeField] private AssetOwnershipContent AssetOwnershipPrefab;
        [SerializeField] private OwnershipCreationPrefab rowPrefab;
        [SerializeField] private ParticipantsOwnership ParticipantLinePrefab;

        /// <summary>
        /// Instantiated into _ownershipSetContainer by AddOwnershipSet as the column header of a
        /// selected set; its RectTransform width is measured once in Init for the header width sum.
        /// </summary>
        [SerializeField] private OwnershipSetPrefab _ownershipSetPrefab;
        /// <summary>
        /// ClearAll destroys every child here except the dropdown's parent, so the dropdown and add
        /// button survive a full clear.
        /// </summary>
        [SerializeField] private Transform _ownershipSetContainer;

        [SerializeField] private Button _clearAllButton;
        [SerializeField] private Button _addOwnershipSetButton;
        [SerializeField] private TMP_Dropdown _ownershipSetDropdown;

        /// <summary>
        /// Shown and hidden only through ShowLoadingBar, whose counter keeps it visible until every
        /// overlapping request has finished.
        /// </summary>
        [SerializeField] private GameObject _loadingBar;
        /// <summary>
        /// Driven by ShowAssetsAffectedLoadingBar; both the owned-asset fetch and the panel fill
        /// raise it, so it stays up until the right-side panel is built.
        /// </summary>
        [SerializeField] private GameObject _assetsAffectedLoadingBar;

        /// <summary>
        /// An empty array means not yet loaded: FetchCompanyNamesIfNeededAsync fetches only while
        /// this is empty. The array is handed to each asset row's Init, so rows built before
        /// loading finishes receive the empty one.
        /// </summary>
        private string[] _companyNames = Array.Empty<string>();
        /// <summary>
        /// Keyed by set ContentId and rebuilt from scratch by FetchPermissionsForSetsAsync. A set
        /// with no entry here cannot be added as a column, gets no row UI, and has its fetched data
        /// skipped.
        /// </summary>
        private readonly Dictionary<Guid, PermissionOwnershipSet> _ownershipSetPermissions = new();
        /// <summary>
        /// The assets currently shown, each mapped to its row. Most lookups scan the keys by
        /// ContentId instead of using the dictionary key, so two identifiers with the same
        /// ContentId are treated as one asset by those scans.
        /// </summary>
        private readonly Dictionary<IMapObjectIdentifier, AssetOwnershipContent> _assetOwnerships = new();
        /// <summary>
        /// Pairs each asset row with its element in the right-side panel; MatchRelatedAssetHeights
        /// copies each row's height onto its element, and RemoveAsset destroys the element when its
        /// row goes.
        /// </summary>
        private readonly Dictionary<AssetOwnershipContent, RectTransform> _uiElementPairs = new();

        /// <summary>
        /// Source of the dropdown options, in the same order, so an option index is also an index
        /// here. After RefreshOwnershipSetDropdown the placeholder entry is first, real sets follow
        /// by name and the add-new entry is last.
        /// </summary>
        private List<OwnershipSet> _availableOwnerships = new();
        /// <summary>
        /// Sets currently shown as columns; every new asset row gets a column for each of them, and
        /// FetchOwnershipDataAsync keeps only ownerships whose parent set is in this list.
        /// </summary>
        private List<OwnershipSet> _selectedOwnershipsSet = new();

        /// <summary>
        /// Action called when an asset is removed, to remove it from selection.
        /// </summary>
        private Action<Guid> _onAssetRemoved;

        /// <summary>
        /// Also the name of the synthetic last dropdown entry; HandleOwnershipSelection,
        /// AddOwnershipSet, RefreshOwnershipSetDropdown and FetchPermissionsForSetsAsync all
        /// recognise that entry by this exact text.
        /// </summary>
        private const string _addNewOwnershipText = "+ Add New Ownership...";
        /// <summary>
        /// Name of the synthetic first dropdown entry; it is matched by text in the same places as
        /// the add-new text, so it is never added as a column and never has permissions fetched.
        /// </summary>
        private const string _defaultOwnershipSetText = "-- Ownership set --";

        /// <summary>
        /// Called when removing an ownership set from the pool.
        /// </summary>
        private Action<OwnershipSet> _onRemoveOwnershipSet;

        /// <summary>
        /// Called when renaming an ownership set.
        /// </summary>
        private Action<string, OwnershipSet> _onRenameOwnershipSet;

        /// <summary>
        /// Called when deleting an ownership set from the pool.
        /// </summary>
        private Action<OwnershipSet> _onDeleteOwnershipSet;

        /// <summary>
        /// Stores the task that fetches jurisdictions and permissions.
        /// </summary>
        private Task _initializationTask;

        // New action to handle UI layout rebuilds when width changes.
        private Action _onOwnershipModalLayoutNeedsRebuild;

        // Panel status
        private bool _leftSidePanelActive = true;
        /// <summary>
        /// Flipped by the side panel buttons and passed to AdjustSidePanel, so each flag reflects
        /// whether its panel is open.
        /// </summary>
        private bool _rightSidePanelActive = true;

        // A cache for tooltips used to display errors with data validation.
        private readonly List<ILabelPair> _tooltipCache = new();
        public override string ModalHeader => "Ownership editor";

        public override Vector2 ModalSize => new(990, 520);

        /// <summary>
        /// Tracks if the UI has been built.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Flag to prevent dropdown reentrancy.
        /// </summary>
        private bool _refreshingUI;

        /// <summary>
        /// Read from the prefab once in Init; RefreshUI multiplies it by the header's child count
        /// to get the width the header needs.
        /// </summary>
        private float _ownershipSetPrefabWidth;
        /// <summary>
        /// Spacing of the HorizontalLayoutGroup that holds the set headers, added per child in the
        /// RefreshUI width sum.
        /// </summary>
        private float _ownershipSetHeaderSpacing;
        [SerializeField] private Image _backgroundHeaderImage;
        /// <summary>
        /// Supplies the toggle button, search field, clear button and the MapObjectList used to
        /// pick assets.
        /// </summary>
        [SerializeField] private OwnershipEditorLeftSidePanel _leftSidePanel;
        /// <summary>
        /// Supplies the container and prefabs for the owned-assets list, whose elements are paired
        /// with asset rows in _uiElementPairs.
        /// </summary>
        [SerializeField] private OwnershipEditorRightSidePanel _rightSidePanel;

        /// <summary>
        /// Initialize the ownership tool modal.
        /// </summary>
        public override void Init()
        {
            // Assigned on every call, before the one-time guard, so each Init reloads companies,
            // sets and permissions; callers that await this field wait for the latest load.
            _initializationTask = LoadInitialData();

            // Ensure UI is built only once.
            if (_isInitialized) return;
            // Set before any wiring, so listeners, the licenses panel and measurements are added
            // once even though Init runs on every SelectAssets call.
            _isInitialized = true;

            // Listen for rebuild requests triggered by asset rows
            _onOwnershipModalLayoutNeedsRebuild += RefreshUI;

            SetupEventListeners();
            InitLicensesPanel();

            // Taken from the prefab's own rect, not from an instance, so the value is fixed by the
            // prefab asset.
            _ownershipSetPrefabWidth = _ownershipSetPrefab.GetComponent<RectTransform>().rect.width;

            // The dropdown's grandparent is the header row that RefreshUI resizes; its layout
            // spacing joins the per-column width sum.
            _ownershipSetHeaderSpacing = _ownershipSetDropdown.transform.parent.parent
                .GetComponent<HorizontalLayoutGroup>().spacing;
        }

        /// <summary>
        /// Loads all data required for the Ownership Tool modal to appear and function.
        /// </summary>
        private async Task LoadInitialData()
        {
            // Every raise of the main bar in this method is paired with the lower in finally, so a
            // failed load never leaves the bar up.
            ShowLoadingBar(true);
            try
            {
                // Both fetches start here before either is awaited, so they run concurrently; a
                // missing company list only yields false and does not stop the sets from loading.
                var companiesTask = FetchCompanyNamesIfNeededAsync();
                var ownershipSetsTask = GetAvailableOwnershipSetsAsync();

                // Wait for both the jurisdictions and ownership sets to be fetched.
                await Task.WhenAll(companiesTask, ownershipSetsTask);

                // Replaces the whole list, placeholder and add-new entries included, with the
                // fresh server copy; sets already chosen as columns may therefore also appear
                // again in the dropdown.
                _availableOwnerships = ownershipSetsTask.Result;

                // Now that we have the sets, fetch their permissions.
                if (_availableOwnerships is not null && _availableOwnerships.Any())
                    await FetchPermissionsForSetsAsync(_availableOwnerships);

                // Runs after permissions so that a set picked from the refreshed dropdown already
                // has its permission entry when AddOwnershipSet looks for it.
                RefreshOwnershipSetDropdown();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to load initial modal data: {ex}");
            }
            finally
            {
                ShowLoadingBar(false);
            }
        }

        /// <summary>
        /// Sets up the event listeners.
        /// </summary>
        private void SetupEventListeners()
        {
            // Refills the left-side asset list whenever the modal opens or closes, so content
            // loaded since the last time becomes selectable.
            IsOpen.OnValueChanged += RefreshLicensesPanel;

            // Add listener
            _onAssetRemoved = RemoveAsset;

            // Set up ownership set removal invoker
            _onRemoveOwnershipSet = RemoveOwnershipSet;

            // Set up ownership set deletion invoker
            _onDeleteOwnershipSet = DeleteOwnershipSet;

            // The row hands back a set that may be a new instance; matching by ContentId lets the
            // fresh object replace the stale one in both lists.
            _onRenameOwnershipSet = (string newName, OwnershipSet ownershipSet) =>
            {
                if (string.IsNullOrEmpty(newName) || ownershipSet is null)
                    return;

                // This is crucial because the 'renamedSet' object passed to this action
                // might be a new instance that does not exist in the dropdown's source list (_availableOwnerships).
                // We need to replace the old version in our lists with the new one.
                var outdatedSet = _availableOwnerships.FirstOrDefault(o => o.ContentId == ownershipSet.ContentId);
                // A set that is currently a column is not in _availableOwnerships, so in that case
                // outdatedSet is null and neither list is updated here.
                if (outdatedSet != null)
                {
                    _availableOwnerships.Remove(outdatedSet);
                    // Appended at the end, after the add-new entry; the
                    // RefreshOwnershipSetDropdown call below restores the order of placeholder,
                    // sorted sets, add-new.
                    _availableOwnerships.Add(ownershipSet);

                    // Also update if it's currently selected
                    var selectedIndex = _selectedOwnershipsSet.FindIndex(o => o.ContentId == ownershipSet.ContentId);
                    if (selectedIndex != -1)
                    {
                        _selectedOwnershipsSet[selectedIndex] = ownershipSet;
                    }
                }

                RefreshOwnershipSetDropdown();
            };

            // The button only opens a confirmation; ClearAll runs solely when the user confirms
            // with the Clear option.
            _clearAllButton.onClick.AddListener(() =>
            {
                var message = "This will remove all added assets, ownership sets, and related data.";

                AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                    _clearAllButton.RectTr(),
                    ClearAll,
                    "Clear", "Cancel", message);
            });

            _leftSidePanel.LeftSidePanelButton.onClick.AddListener(() =>
            {
                _leftSidePanelActive = !_leftSidePanelActive;
                // AdjustSidePanel receives the rebuild action for its own use, and the line after
                // it requests a rebuild at once so the layout follows the new panel width.
                _leftSidePanel.AdjustSidePanel(_leftSidePanel.LeftSidePanelButton, _leftSidePanelActive,
                    _onOwnershipModalLayoutNeedsRebuild);

                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            });

            _rightSidePanel.RightSidePanelButton.onClick.AddListener(() =>
            {
                _rightSidePanelActive = !_rightSidePanelActive;
                _rightSidePanel.AdjustSidePanel(_rightSidePanel.RightSidePanelButton, _rightSidePanelActive,
                    _onOwnershipModalLayoutNeedsRebuild);

                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            });

            // Subscribed once, because this method runs only on the first Init; OnDestroy
            // unsubscribes. The current theme is then applied right away rather than waiting for a
            // change.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            // Set up ownership set dropdown events
            _ownershipSetDropdown.onValueChanged.AddListener(HandleOwnershipSelection);

            // Set up the selection from the process bar
            _leftSidePanel.MapObjectList.OnSelectionChanged += DirtySelectedLicenses;

            _addOwnershipSetButton.onClick.AddListener(() =>
            {
                // The option text is the set's name; AddOwnershipSet looks it up by name and
                // ignores the placeholder and add-new texts, resetting the dropdown instead.
                AddOwnershipSet(_ownershipSetDropdown.options[_ownershipSetDropdown.value].text);
                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            });
        }

        /// <summary>
        /// Forces a full rebuild of the ownership modal UI and resets it to a clean background state, reusing existing elements.
        /// </summary>
        private void RefreshUI()
        {
            // The immediate rebuilds give correct sizes for this frame; heights and header width
            // are computed on the next frame, after the layout has settled.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.RectTr());

            // Rebuild ownership layout
            LayoutRebuilder.ForceRebuildLayoutImmediate(_contentOwnership.RectTr());

            // Schedule final layout safety after frame 1
            InputHandler.Instance.CallNextFrame(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_contentOwnership.RectTr());
                // Row heights are copied onto right-side elements after the content rebuild, so
                // both columns are measured at their final size.
                MatchRelatedAssetHeights();

                // Now use final measured heights
                var ownershipSetHeaderRectTr = _ownershipSetDropdown.transform.parent.parent.RectTr();

                // Every child of the header counts. Example: 4 children, prefab width 200 and
                // spacing 10 give 4 × (200 + 10 + 5) = 860.
                var requiredWidth = ownershipSetHeaderRectTr.childCount *
                                    (_ownershipSetPrefabWidth + _ownershipSetHeaderSpacing + 5);

                // If the viewport is wider than needed, the header and vertical content take the
                // viewport width: with 860 needed and a viewport of 900, both become 900.
                if (requiredWidth < _scrollRectHorizontal.RectTr().Width())
                {
                    ownershipSetHeaderRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        _scrollRectHorizontal.RectTr().Width());

                    _scrollRectVertical.RectTr().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        _scrollRectHorizontal.RectTr().Width());

                    return;
                }

                // Otherwise they take the required width, such as 860 in a viewport of 800, and
                // the horizontal scroll rect lets the user scroll across the columns.
                ownershipSetHeaderRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, requiredWidth);
                _scrollRectVertical.RectTr()
                    .SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, requiredWidth);
            });

            // Height matching runs once more through InputHandler.CallTimer with an argument of 1,
            // in addition to the next-frame pass above.
            InputHandler.Instance.CallTimer(1, () => { MatchRelatedAssetHeights(); });

            // Keeps the left list's display in step with the rebuilt modal, including the
            // selection set by RefreshSelectedLicenses.
            _leftSidePanel.MapObjectList.TryRefresh();
        }

        private void MatchRelatedAssetHeights()
        {
            // No pairs exist until an owned-assets panel fill has completed, so early rebuilds
            // return here.
            if (!_uiElementPairs.Any())
                return;

            foreach (var kvp in _uiElementPairs)
            {
                AssetOwnershipContent ownedAsset = kvp.Key;
                RectTransform uiElement = kvp.Value;

                // A destroyed Unity object compares equal to null through Unity's overloaded ==,
                // so pairs whose row or element was destroyed by ClearUI or RemoveAsset are
                // skipped.
                if (ownedAsset == null || uiElement == null)
                    continue;

                var refRect = ownedAsset.GetComponent<RectTransform>();

                // Only the height changes; the right-side element keeps its width and anchors.
                uiElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, refRect.rect.height);
            }
        }
        
        /// <summary>
        /// Adds assets on top of those already shown, unlike SelectAssets, which replaces them.
        /// Being async void, it returns to the caller at its first await and reports every failure
        /// only through the catch below.
        /// </summary>
        private async void AddAssetsToViewAsync(List<IMapObjectIdentifier> newAssets)
        {
            try
            {
                // Rows need company names and set permissions, so building waits for the latest
                // load from Init.
                if (_initializationTask is not null)
                    await _initializationTask;

                // The error tooltips shown afterwards describe only this batch of assets.
                _tooltipCache.Clear();
                ShowLoadingBar(true);
                
                // Every type other than jurisdiction and oil and gas contract is replaced by its
                // owner. Example: an executed contract owned by jurisdiction X is swapped for X.
                var notAllowedAssets = newAssets.Where(
                    a => a.DataType != DataType.Jurisdiction &&
                         a.DataType != DataType.OilGasContract).ToList();

                    // Starts with only the jurisdictions and oil and gas contracts from the batch;
                    // owners found below are merged in.
                    var validNewAssets = newAssets.Except(notAllowedAssets).ToList();

                    Task<Dictionary<Guid, IMapObjectIdentifier[]>> fetchOwnedAssetsTask;
                    AssetOwnershipDto[] ownershipData;

                    if (notAllowedAssets.Any())
                    {
                        var validationResult = await FetchValidAssetsAsync(notAllowedAssets);
                        var allowedOriginalAssets = validNewAssets.Except(notAllowedAssets);

                        // Grouping by ContentId and keeping the first drops duplicates, so an
                        // asset picked directly and also found as an owner appears once; the
                        // caller's own assets come first in the concatenation and win.
                        validNewAssets = allowedOriginalAssets.Concat(validationResult.ValidAssets)
                            .GroupBy(asset => asset.ContentId).Select(group => group.First()).ToList();
                        // Uses the default ordering of the identifiers, so rows are created in a
                        // stable order no matter which request returned first.
                        validNewAssets.Sort();

                        if (validationResult.AssetsWithNoResponse.Any())
                        {
                            // Names of assets whose owner could not be found are joined after the
                            // message from DorvorioApiClient; two such assets A and B yield
                            // "<message> A, B.".
                            var notFetchedNames = validationResult.AssetsWithNoResponse
                                .Select(a => a.ReferenceContentName).ToList();
                            var anyNotFetched = notFetchedNames.Count > 0;

                            var warningMessage =
                                DorvorioApiClient.GetOwnerForAssetFailedMessage(anyNotFetched) + " " +
                                string.Join(", ", notFetchedNames) + ".";

                            var tooltip = new IconLabelPair(warningMessage);
                            _tooltipCache.Add(tooltip);

                            // The whole cache is passed, so the error display lists every warning
                            // from this batch.
                            UpdateError(_tooltipCache.ToArray());

                            AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupNotification
                                .SetMessage(warningMessage);
                        }
                    }

                    // If nothing remains, for instance when every owner lookup failed, no rows are
                    // built; finally still lowers the bar and requests a rebuild.
                    if (!validNewAssets.Any())
                    {
                        Debug.LogWarning("No valid new assets to add.");

                        return;
                    }

                    // Both fetches start before either is awaited. The ownership fetch filters by
                    // the sets selected at this moment, so a set added while it runs is filled by
                    // its own FetchAndApplyOwnershipDataForSet call instead.
                    var ownershipDataTask = FetchOwnershipDataAsync(validNewAssets, _selectedOwnershipsSet);
                    fetchOwnedAssetsTask = FetchOwnedAssetsForAssetsAsync(validNewAssets);

                    // Not awaited: the right-side panel fills whenever the owned-assets fetch
                    // completes, independent of the row building below.
                    AppendOwnedAssetsToPanelAsync(fetchOwnedAssetsTask);

                    await ownershipDataTask;

                    ownershipData = ownershipDataTask.Result;

                    // Assets already keyed keep their existing row; only new ones get a row, so
                    // adding the same selection twice creates no duplicates for identifiers that
                    // compare equal.
                    foreach (var asset in validNewAssets)
                    {
                        if (!_assetOwnerships.ContainsKey(asset))
                        {
                            var ownershipAsset = Instantiate(AssetOwnershipPrefab, _contentOwnership);
                            // The row receives the removal and rebuild callbacks, so it can remove
                            // its asset and trigger layout updates itself.
                            ownershipAsset.Init(asset.ReferenceContentId.ToGuid(), asset.ReferenceContentName,
                                asset.Sprite, asset.ReferenceContentType, asset.ReferenceDataType.ToString(),
                                _companyNames, _onAssetRemoved, _onOwnershipModalLayoutNeedsRebuild);

                            _assetOwnerships[asset] = ownershipAsset;

                            // Only sets with a permission entry get a column on the new row;
                            // PopulateUiWithData later skips data for sets that have none.
                            foreach (var set in _selectedOwnershipsSet)
                            {
                                if (_ownershipSetPermissions.TryGetValue(set.ContentId, out var setPermissions))
                                {
                                    ownershipAsset.CreateOwnershipSetUI(set, setPermissions);
                                }
                            }
                        }
                    }

                    // Pushes all keys as the left list's selection, so the list shows exactly the
                    // assets that now have rows.
                    RefreshSelectedLicenses();

                    // Fills the columns just created; FetchOwnershipDataAsync returns an empty
                    // array when no sets are selected, in which case nothing is filled.
                    if (ownershipData != null)
                        PopulateUiWithData(ownershipData.ToList());
            }
            catch (Exception ex)
            {
                Debug.LogError($"An error occurred while adding assets: {ex}");
            }
            finally
            {
                ShowLoadingBar(false);
                // Requested in finally, so the layout is rebuilt after success, early return and
                // failure alike.
                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            }
        }

        /// <summary>
        /// Removes an asset.
        /// </summary>
        /// <param name="contentId">Id of content to remove.</param>
        private void RemoveAsset(Guid contentId)
        {
            // Matched by ContentId through a scan; when nothing matches, FirstOrDefault yields the
            // default pair whose Key is null.
            var pair = _assetOwnerships.FirstOrDefault(a => a.Key.ContentId == contentId);

            if (pair.Key is null)
                return;

            _assetOwnerships.Remove(pair.Key);

            // Removing the paired right-side element stops MatchRelatedAssetHeights from resizing
            // it for a row that no longer exists.
            if (_uiElementPairs.TryGetValue(pair.Value, out var uiElement))
            {
                Destroy(uiElement.gameObject);
                _uiElementPairs.Remove(pair.Value);
            }

            // Updates the left list so the removed asset is also deselected there.
            RefreshSelectedLicenses();
        }
        
        /// <summary>
        /// Selects assets to edit.
        /// </summary>
        /// <param name="selectedAssets">Identifiers of assets to edit.</param>
        /// <param name="fromSelectionTaskbar">Flag if called from selection taskbar.</param>
        public async void SelectAssets(List<IMapObjectIdentifier> selectedAssets, bool fromSelectionTaskbar = false)
        {
            // Replaces the whole view with the given assets. Like AddAssetsToViewAsync it is async
            // void, so failures surface only through the catch and the log.
            try
            {
                // Calling Init first makes this method usable as the entry point: the UI is wired
                // on first use and data is reloaded every time.
                Init();
                
                _tooltipCache.Clear();

                // The await happens before any clearing, so existing rows stay visible while data
                // loads.
                if (_initializationTask is not null)
                    await _initializationTask;

                // Sorts the caller's list in place, which the caller also sees.
                selectedAssets.Sort();

                // Pairs are dropped before the rows are destroyed, so a height pass cannot reach
                // stale pairs; Unity's Destroy takes effect at the end of the frame.
                _uiElementPairs.Clear();
                
                ClearUI();

                _assetOwnerships.Clear();

                // Old owned-asset elements are destroyed because the fetch below builds a fresh
                // set for the new selection.
                foreach (RectTransform child in _rightSidePanel.ContentAssetsRelated)
                {
                    Destroy(child.gameObject);
                }

                ShowLoadingBar(true);
                
                // Same split as in AddAssetsToViewAsync: types other than jurisdiction and oil and
                // gas contract are swapped for their owners.
                var notAllowedAssets = selectedAssets.Where(
                    a => a.DataType != DataType.Jurisdiction &&
                         a.DataType != DataType.OilGasContract).ToList();

                if (notAllowedAssets.Any())
                {
                    var validationResult = await FetchValidAssetsAsync(notAllowedAssets);
                    var allowedOriginalAssets = selectedAssets.Except(notAllowedAssets);

                    // The selection's own jurisdictions and contracts come first, so they win when
                    // an owner has the same ContentId; the list then holds each ContentId once.
                    selectedAssets = allowedOriginalAssets.Concat(validationResult.ValidAssets)
                        .GroupBy(asset => asset.ContentId).Select(group => group.First()).ToList();

                    selectedAssets.Sort();

                    if (validationResult.AssetsWithNoResponse.Any())
                    {
                        var notFetchedNames = validationResult.AssetsWithNoResponse
                            .Select(a => a.ReferenceContentName).ToList();
                        var anyNotFetched = notFetchedNames.Count > 0;

                        var warningMessage =
                            DorvorioApiClient.GetOwnerForAssetFailedMessage(anyNotFetched) + " " +
                            string.Join(", ", notFetchedNames) + ".";
                        
                        // Create tooltips
                        var tooltip = new IconLabelPair(warningMessage);
                        // The cache was cleared at the start of this call, so it holds only this
                        // selection's warning.
                        _tooltipCache.Add(tooltip);

                        // Update the tooltip asset for the error controller
                        UpdateError(_tooltipCache.ToArray());

                        // Notify the user
                        AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                            warningMessage);
                    }
                }

                // Fetch ownership and owned assets for all selected assets
                var ownershipDataTask = FetchOwnershipDataAsync(selectedAssets, _selectedOwnershipsSet);
                // Both requests run concurrently; the owned-assets task is handed to a
                // fire-and-forget panel fill and is never awaited here.
                var fetchOwnedAssetsTask = FetchOwnedAssetsForAssetsAsync(selectedAssets);

                PopulateOwnedAssetsPanelAsync(fetchOwnedAssetsTask);

                // Awaited before the rows are built, so the main bar covers the ownership fetch
                // and row creation together.
                await ownershipDataTask;

                // The dictionary was cleared above, so every asset gets a new row, even one that
                // had a row before.
                foreach (var asset in selectedAssets)
                {
                    var ownershipAsset = Instantiate(AssetOwnershipPrefab, _contentOwnership);
                    ownershipAsset.Init(asset.ReferenceContentId.ToGuid(), asset.ReferenceContentName, asset.Sprite,
                        asset.ReferenceContentType, asset.ReferenceDataType.ToString(),
                        _companyNames, _onAssetRemoved, _onOwnershipModalLayoutNeedsRebuild);

                    _assetOwnerships[asset] = ownershipAsset;

                    // Columns are created only for selected sets with permissions, mirroring the
                    // data that PopulateUiWithData will accept.
                    foreach (var set in _selectedOwnershipsSet)
                    {
                        if (_ownershipSetPermissions.TryGetValue(set.ContentId, out var permissions))
                        {
                            ownershipAsset.CreateOwnershipSetUI(set, permissions);
                        }
                    }
                }

                RefreshSelectedLicenses();

                // Process and display the ownership data
                if (selectedAssets.Count > 0)
                {
                    // The task was awaited above, so reading Result does not block.
                    var ownershipDatas = ownershipDataTask.Result;
                    if (ownershipDatas != null)
                    {
                        PopulateUiWithData(ownershipDatas.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"An error occurred while selecting assets: {ex}");
            }
            finally
            {
                ShowLoadingBar(false);
                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            }
        }

        /// <summary>
        /// Fetches company names if they are not already loaded.
        /// </summary>
        /// <returns>A Task that resolves when fetching companies is complete.</returns>
        private Task<bool> FetchCompanyNamesIfNeededAsync()
        {
            // Names stay cached across Init calls once loaded, so later loads skip this request.
            if (_companyNames.Length > 0)
                return Task.FromResult(true);

            // Bridges the web client's callback to a task; the task completes only when the
            // callback runs.
            var tcs = new TaskCompletionSource<bool>();

            AppManagers.SessionManager.Instance.WebClient.GetActiveNcsLicensees(
                (success, fColl) =>
                {
                    if (success)
                    {
                        try
                        {
                            if (fColl.Features.Any())
                            {
                                // Keeps features whose CurrentlyLicenceLicensee property is "Y"
                                // and takes their Name. A missing property or null value throws,
                                // which the catch logs before resolving false.
                                _companyNames = fColl.Features
                                    .Where(f => f.Properties["CurrentlyLicenceLicensee"].ToString() == "Y")
                                    .Select(f => f.Properties["Name"].ToString()).SortAlphabetically();

                                var companies = _companyNames.ToList();
                                // Two fixed names are added to the server list, and the list is
                                // sorted again so they fall into alphabetical place.
                                companies.Add("NEWCO");
                                companies.Add("OILCO");

                                _companyNames = companies.SortAlphabetically();
                            }

                            // Resolves true even when there were no features; the names then stay
                            // empty and the next Init fetches again.
                            tcs.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Failed parsing licensees. {ex}");
                            tcs.SetResult(false);
                        }
                    }
                    else
                    {
                        // Failure resolves false instead of faulting, so LoadInitialData's WhenAll
                        // goes on loading sets.
                        tcs.SetResult(false);
                    }
                });

            return tcs.Task;
        }

        /// <summary>
        /// Handles user's selection of ownership from the dropdown.
        /// </summary>
        /// <param name="selectedValue">Selected value from dropdown.</param>
        private void HandleOwnershipSelection(int selectedValue)
        {
            // Option text is compared because option indexes follow _availableOwnerships, whose
            // last entry carries the add-new text.
            if (_ownershipSetDropdown.options[selectedValue].text == _addNewOwnershipText)
            {
                // The popup opens one frame later through InputHandler instead of from inside the
                // dropdown's change event.
                InputHandler.Instance.CallNextFrame(TriggerAddNewOwnershipPopup);
                return;
            }

            Debug.Log($"User selected ownership: {selectedValue}");
        }

        /// <summary>
        /// Handles user's selection when adding new participation set.
        /// </summary>
        private void TriggerAddNewOwnershipPopup()
        {
            // Resets to the placeholder without raising onValueChanged, so the add-new option does
            // not stay selected and this handler is not re-entered.
            _ownershipSetDropdown.SetValueWithoutNotify(0);

            var popup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                .GetPopup<InputPopup>();

            // Confirm starts creation without awaiting it. The validator returns an error text to
            // show, or null when the name is accepted.
            popup.Init("Create New Ownership", "Ownership Name:", "",
                newName => { _ = HandleConfirmCreateOwnershipAsync(newName); },
                () => { Debug.Log("Add new Ownership cancelled."); },
                "Confirm", async newName =>
                {
                    if (string.IsNullOrWhiteSpace(newName))
                        return "Name cannot be empty.";

                    // Asks the portfolio manager whether the name is taken; the popup waits for
                    // this before accepting.
                    if (await CheckOwnershipNameExistsAsync(newName))
                        return "Name already exists.";

                    return null;
                });

            popup.TargetMultiple(_addOwnershipSetButton.RectTr());

            popup.Show();
        }

        /// <summary>
        /// Checks if an ownership set's name already exist
        /// </summary>
        /// <param name="nameToCheck">The ownership set name to check.</param>
        /// <returns>A Task that resolves true if name exists, false otherwise.</returns>
        private Task<bool> CheckOwnershipNameExistsAsync(string nameToCheck)
        {
            // Completes only when the portfolio manager invokes its callback with the result.
            var tcs = new TaskCompletionSource<bool>();

            DataManagerFactory.GetPortfolioManager().CheckIfOwnershipSetExists(nameToCheck,
                exists => { tcs.SetResult(exists); });

            return tcs.Task;
        }

        /// <summary>
        /// Handles the creation of a new ownership set after user confirmation.
        /// </summary>
        private async Task HandleConfirmCreateOwnershipAsync(string newName)
        {
            try
            {
                // Raised for the whole creation, including the upload and the permission load, and
                // lowered in finally.
                ShowLoadingBar(true);

                // A new set has a fresh ContentId, an empty description and the current data
                // provider and audit info.
                var newOwnershipSet = new OwnershipSet(
                    newName, "",
                    Guid.NewGuid(),
                    DataProviderUtils.GetCurrent(),
                    AuditInfoUtils.GetCurrent()
                );

                // On a failed upload nothing is added; the reason is logged by
                // UploadOwnershipSetAsync.
                var uploadSuccess = await UploadOwnershipSetAsync(newOwnershipSet);

                if (uploadSuccess)
                {
                    // Permissions are stored before AddOwnershipSet runs, because that method
                    // refuses sets with no permission entry.
                    var (id, permission) = await GetPermissionForSetAsync(newOwnershipSet);
                    _ownershipSetPermissions[id] = permission;

                    // The set is first put into the dropdown list and then moved out of it by
                    // AddOwnershipSet, which finds it by name, makes it a column and adds it to
                    // every row.
                    AddNewOwnershipToDropdown(newOwnershipSet);
                    AddOwnershipSet(newOwnershipSet.Name);

                    _onOwnershipModalLayoutNeedsRebuild?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"An error occurred while creating ownership set '{newName}': {ex.Message}");
            }
            finally
            {
                ShowLoadingBar(false);
            }
        }

        /// <summary>
        /// Uploads the set with a name given from the user to create.
        /// </summary>
        /// <param name="setToUpload">Ownership set to upload to the database.</param>
        private Task<bool> UploadOwnershipSetAsync(OwnershipSet setToUpload)
        {
            // Success or failure both resolve the task, so the caller gets false instead of an
            // exception on failure.
            var tcs = new TaskCompletionSource<bool>();

            DataManagerFactory.GetPortfolioManager().UploadOwnershipSet(
                setToUpload,
                (_, success, message) =>
                {
                    if (success)
                    {
                        tcs.SetResult(true);
                    }
                    else
                    {
                        Debug.LogError("Failed to create new ownership set: " + message);

                        tcs.SetResult(false);
                    }
                }
            );
            return tcs.Task;
        }

        /// <summary>
        /// Adds new ownership to the ownership set dropdown.
        /// </summary>
        /// <param name="newOwnershipSet">New ownership to add to the dropdown options.</param>
        private void AddNewOwnershipToDropdown(OwnershipSet newOwnershipSet)
        {
            // Sets with an empty name or a ContentId already in the list are ignored.
            if (string.IsNullOrEmpty(newOwnershipSet.Name) || _availableOwnerships.Any(o => o.ContentId == newOwnershipSet.ContentId))
                return;

            // Count - 1 puts the set before the last entry, the add-new item: [placeholder, A, B,
            // add-new] becomes [placeholder, A, B, new, add-new].
            _availableOwnerships.Insert(_availableOwnerships.Count - 1, newOwnershipSet);

            _ownershipSetDropdown.SetOptions(_availableOwnerships.Select(o => o.Name).ToList());

            // Selects the new entry without raising events; the AddOwnershipSet call that follows
            // removes it from the list and resets the dropdown to the placeholder.
            var index = _availableOwnerships.IndexOf(newOwnershipSet);
            _ownershipSetDropdown.SetValueWithoutNotify(index);
        }

        /// <summary>
        /// Adds ownership set to the dropdown.
        /// </summary>
        /// <param name="ownershipSetName">Ownership set name.</param>
        private void AddOwnershipSet(string ownershipSetName)
        {
            // Pressing add while the placeholder or add-new entry is shown only resets the
            // dropdown.
            if (string.IsNullOrEmpty(ownershipSetName) || ownershipSetName == _defaultOwnershipSetText ||
                ownershipSetName == _addNewOwnershipText)
            {
                _ownershipSetDropdown.SetValueWithoutNotify(0);

                return;
            }

            // Looked up by name, so when two available sets share a name the first one in dropdown
            // order is used.
            var selectedOwnershipSet =
                _availableOwnerships.FirstOrDefault(o => o.Name == ownershipSetName);

            if (selectedOwnershipSet is null)
                return;

            var newOwnershipPrefab = Instantiate(_ownershipSetPrefab, _ownershipSetContainer);

            // The header is already instantiated at this point, so it is destroyed again when
            // permissions are missing and nothing else changes.
            if (!_ownershipSetPermissions.TryGetValue(selectedOwnershipSet.ContentId, out var permissions))
            {
                Debug.LogError(
                    $"Permissions not found for ownership set {selectedOwnershipSet.Name}. Cannot add set.");
                Destroy(newOwnershipPrefab.gameObject);
                return;
            }

            newOwnershipPrefab.Init(selectedOwnershipSet, permissions, _onRemoveOwnershipSet, _onRenameOwnershipSet,
                _onDeleteOwnershipSet);

            // Moved to index childCount - 2 of the dropdown's grandparent; with 4 children there
            // the header goes to index 2.
            newOwnershipPrefab.transform.SetSiblingIndex(_ownershipSetDropdown.transform.parent.parent.childCount - 2);

            // The set leaves the dropdown list and joins the columns; RefreshOwnershipSetDropdown
            // below rebuilds the options without it and resets to the placeholder.
            _selectedOwnershipsSet.Add(selectedOwnershipSet);
            _availableOwnerships.Remove(selectedOwnershipSet);

            RefreshOwnershipSetDropdown();

            // Existing rows get the new column now; rows created later get it from the loops in
            // SelectAssets and AddAssetsToViewAsync.
            foreach (var asset in _assetOwnerships.Values)
            {
                asset.CreateOwnershipSetUI(selectedOwnershipSet, permissions);
            }

            // Not awaited: the set's data is fetched and applied in the background, and its
            // failures are caught and logged inside that method.
            FetchAndApplyOwnershipDataForSet(selectedOwnershipSet);
        }

        /// <summary>
        /// Shared by remove and delete; addBackToAvailableList decides whether the set returns to
        /// the dropdown or leaves the pool.
        /// </summary>
        private void ProcessOwnershipSetRemoval(OwnershipSet ownershipSet, bool addBackToAvailableList)
        {
            if (ownershipSet is null || string.IsNullOrEmpty(ownershipSet.Name))
                return;

            // Matched by ContentId because the instance passed in may differ from the one in the
            // list, for instance after a rename.
            var setToRemove = _selectedOwnershipsSet.FirstOrDefault(s => s.ContentId == ownershipSet.ContentId);

            if (setToRemove is null)
            {
                Debug.LogError($"Ownership set '{ownershipSet.Name}' not found in the list of selected sets.");

                return;
            }

            _selectedOwnershipsSet.Remove(setToRemove);

            // The ContentId check keeps a set from appearing twice in the dropdown.
            if (addBackToAvailableList && _availableOwnerships.All(o => o.ContentId != ownershipSet.ContentId))
            {
                _availableOwnerships.Add(ownershipSet);
            }

            RefreshOwnershipSetDropdown();

            // Each row drops its UI for this set; RefreshUI then recomputes widths for one column
            // fewer.
            foreach (var asset in _assetOwnerships.Values)
            {
                asset.DeleteOwnershipSetUI(ownershipSet);
            }

            RefreshUI();
        }

        /// <summary>
        /// Removes ownership set (but keeps it available for selection).
        /// </summary>
        /// <param name="ownershipSet">Ownership set to remove.</param>
        private void RemoveOwnershipSet(OwnershipSet ownershipSet)
        {
            // The set goes back into the dropdown and can be chosen again.
            ProcessOwnershipSetRemoval(ownershipSet, true); // Add back to the available list
        }

        /// <summary>
        /// Deletes ownership set (removes it completely from the pool).
        /// </summary>
        /// <param name="ownershipSet">Ownership set to delete.</param>
        private void DeleteOwnershipSet(OwnershipSet ownershipSet)
        {
            // The set stays out of the dropdown until data is reloaded by a later Init.
            ProcessOwnershipSetRemoval(ownershipSet, false); // Do NOT add back to the available list
        }

        /// <summary>
        /// Refreshes the dropdown options based on the available ownership sets.
        /// </summary>
        private void RefreshOwnershipSetDropdown()
        {
            // The two synthetic entries are picked out by name so they stay first and last while
            // only real sets are sorted.
            OwnershipSet defaultItem = null;
            OwnershipSet addNewItem = null;
            var sortableList = new List<OwnershipSet>();

            foreach (var set in _availableOwnerships)
            {
                if (set.Name == _defaultOwnershipSetText) defaultItem = set;
                else if (set.Name == _addNewOwnershipText) addNewItem = set;
                else sortableList.Add(set);
            }

            // Case-insensitive ordinal order, so "alpha", "Beta", "gamma" sort in that order
            // regardless of capitals.
            sortableList.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name));

            // The same list instance is refilled in place, keeping it and the dropdown options in
            // one order.
            _availableOwnerships.Clear();
            if (defaultItem is not null) _availableOwnerships.Add(defaultItem);
            _availableOwnerships.AddRange(sortableList);
            if (addNewItem is not null) _availableOwnerships.Add(addNewItem);

            _ownershipSetDropdown.ClearOptions();
            _ownershipSetDropdown.AddOptions(_availableOwnerships.Select(o => o.Name).ToList());

            // Always shows the placeholder afterwards, without raising HandleOwnershipSelection.
            _ownershipSetDropdown.SetValueWithoutNotify(0);
        }

        private void InitLicensesPanel()
        {
            // Guarded by its own flag, because RefreshLicensesPanel can call this when the list
            // was never built.
            if (_isLicensesPanelInitialized)
                return;

            _isLicensesPanelInitialized = true;

            // One combined list gathers the watchable content of the five types in
            // _dataTypesToFetch for the left panel.
            _combinedAssetList = new WatchableList<IMapObjectIdentifier>();

            foreach (var dataType in _dataTypesToFetch)
            {
                if (AppManagers.Singleton<ContentManager>.Instance.TryGetDataTypeContent(dataType, out var content))
                {
                    _combinedAssetList.AddRange(content.GetWatchableList());
                }
            }

            // An empty list is logged but still handed to the MapObjectList, so the panel shows
            // nothing to pick.
            if (_combinedAssetList.Count == 0)
            {
                Debug.LogError("No content was found for any of the specified data types.");
            }

            // Multi-selection mode, so several assets can be chosen at once in the left panel.
            var setting = new MapObjectList.Settings(MapObjectList.Type.MultiSelection,
                false, false, false, false);

            _leftSidePanel.MapObjectList.Init(_combinedAssetList, setting, null, _leftSidePanel.SearchField,
                _leftSidePanel.ClearSearchButton);
        }

        /// <summary>
        /// Refills the existing list instance so the MapObjectList, which was given that instance,
        /// sees the change.
        /// </summary>
        private void RefreshLicensesPanel()
        {
            if (_combinedAssetList is not null)
            {
                _combinedAssetList.Clear();
                // Content is gathered into a separate list first and then added to the combined
                // list in one AddRange call.
                var freshAssets = new WatchableList<IMapObjectIdentifier>();

                foreach (var dataType in _dataTypesToFetch)
                {
                    if (AppManagers.Singleton<ContentManager>.Instance.TryGetDataTypeContent(dataType, out var content))
                    {
                        freshAssets.AddRange(content.GetWatchableList());
                    }
                }

                _combinedAssetList.AddRange(freshAssets);
            }
            else
            {
                InitLicensesPanel();
            }
        }

        /// <summary>
        ///  auto open new licence  added  and added selection before that
        /// </summary>
        private void DirtySelectedLicenses()
        {
            // Defers AddSelectedLicenses to the next frame through CallNextFrameId under a fixed
            // id string.
            InputHandler.Instance.CallNextFrameId("Ownership-Editor-Selected-Licenses", AddSelectedLicenses);
        }

        /// <summary>
        /// Only adds: assets deselected in the left list keep their rows; rows are removed through
        /// their own removal callback.
        /// </summary>
        private void AddSelectedLicenses()
        {
            var selectedLicenses = _leftSidePanel.MapObjectList.SelectedMapObjects.ToList();
            if (!selectedLicenses.Any())
            {
                return;
            }

            // Keeps only selected items whose ContentId has no row yet, so reselecting shown
            // assets adds nothing.
            var newLicenses = selectedLicenses.Where(id => _assetOwnerships.All(a => a.Key.ContentId != id.ContentId))
                .ToList();
            if (!newLicenses.Any())
            {
                return;
            }

            // Fire-and-forget; it waits for initialization and reports its own errors.
            AddAssetsToViewAsync(newLicenses);
        }

        private void RefreshSelectedLicenses()
        {
            // The dictionary keys are the assets with rows, so the left list's selection mirrors
            // the rows.
            var selectedLicenses = _assetOwnerships.Keys.ToList();
            _leftSidePanel.MapObjectList.SetSelection(selectedLicenses);
        }

        /// <summary>
        /// Populates the owned assets panel after all assets thumbnails are initialized.
        /// </summary>
        /// <param name="ownedAssetsTask">Asynchronous task that fetches mapped owned assets.</param>
        private async void PopulateOwnedAssetsPanelAsync(
            Task<Dictionary<Guid, IMapObjectIdentifier[]>> ownedAssetsTask)
        {
            // Replaces nothing itself; SelectAssets destroyed the old elements before starting the
            // fetch this method waits on.
            try
            {
                // Show loading bar for assets affected if and while  bulk fetching data.
                ShowAssetsAffectedLoadingBar(true);

                // The fetch returns an empty map instead of throwing on failure, so an empty
                // result just leaves the panel empty.
                var ownedAssetsResult = await ownedAssetsTask;

                if (ownedAssetsResult is not null && ownedAssetsResult.Any())
                {
                    foreach (var group in ownedAssetsResult)
                    {
                        var parentAssetId = group.Key;
                        // Keys are owner ContentIds from FetchOwnedAssetsForAssetsAsync; assets
                        // owning nothing come back with whatever the server returned for them.
                        var ownedAssets = group.Value;

                        // Create a new ownership related prefab.
                        var ownershipAssetRelated =
                            Instantiate(_rightSidePanel.OwnershipAssetsRelated,
                                _rightSidePanel.ContentAssetsRelated);

                        // Initialize it with the data we retrieved
                        ownershipAssetRelated.Init(
                            parentAssetId,
                            ownedAssets.ToList(),
                            _rightSidePanel.AssetIconLabelPairPrefab
                        );

                        // Find the controller and RectTransform for this asset.
                        var ownerAsset = _assetOwnerships.Keys.FirstOrDefault(id =>
                            id.ReferenceContentId == parentAssetId);
                        // Pairing with a row needs a row whose ReferenceContentId matches the key;
                        // without one the element is shown but never height-matched.
                        if (ownerAsset is not null && _assetOwnerships.TryGetValue(ownerAsset, out var ownedAsset))
                        {
                            _uiElementPairs[ownedAsset] = ownershipAssetRelated.GetComponent<RectTransform>();
                        }
                    }

                    // Rebuilds once after all elements exist, so the next-frame height pass sees
                    // every pair.
                    _onOwnershipModalLayoutNeedsRebuild?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to populate owned assets panel in background: {ex}");
            }
            finally
            {
                // Lowers only this method's raise; the fetch lowers its own in its finally.
                ShowAssetsAffectedLoadingBar(false);
            }
        }

        /// <summary>
        /// Populates the ownership UI with the fetched ownership data.
        /// </summary>
        private void PopulateUiWithData(List<AssetOwnershipDto> models)
        {
            // Empty or null input leaves every row as it is.
            if (models == null || !models.Any()) return;

            // Grouped by the asset's ContentId parsed from ReferenceContentId; a malformed id
            // makes Guid.Parse throw, which the caller's catch logs.
            foreach (var assetGroup in models.GroupBy(m => Guid.Parse(m.ReferenceContentId)))
            {
                // Data for assets that have no row, such as assets removed while the fetch ran, is
                // skipped.
                var assetController = _assetOwnerships.Keys.FirstOrDefault(k => k.ContentId == assetGroup.Key);
                if (assetController is null || !_assetOwnerships.TryGetValue(assetController, out var ownedAsset))
                    continue;

                foreach (var ownershipDto in assetGroup)
                {
                    var ownershipSetId = ownershipDto.ParentSet;
                    var participationRow = ownedAsset.GetOwnershipRow(ownershipSetId);
                    // A missing row means the asset has no column for this set, for example when
                    // the set lacked permissions when the row was built.
                    if (participationRow == null) continue;

                    var correspondingSet = _selectedOwnershipsSet.FirstOrDefault(s => s.ContentId == ownershipSetId);
                    // Data is applied only for sets that are still selected and have permissions,
                    // so a set removed while the fetch ran is ignored.
                    if (correspondingSet is null ||
                        !_ownershipSetPermissions.TryGetValue(ownershipSetId, out var permissions))
                        continue;

                    // Licensees are shown largest share first: shares 15, 60 and 25 appear as 60,
                    // 25, 15.
                    var sortedLicensees = ownershipDto.Licensees
                        .Select(x => new GenericLicensee(x))
                        .OrderByDescending(l => l.CompanyShare)
                        .ToList();

                    // The row keeps the ownership's ContentId, linking the row to that ownership
                    // record.
                    participationRow.Init(ownedAsset, correspondingSet,
                        permissions, ownershipDto.ContentId.ToGuid(),
                        sortedLicensees, _onOwnershipModalLayoutNeedsRebuild);
                }
            }
        }

        /// <summary>
        /// Appends owned assets to the panel after all assets thumbnails are initialized.
        /// </summary>
        /// <param name="ownedAssetsTask">Asynchronous task that fetches mapped owned assets.</param>
        private async void AppendOwnedAssetsToPanelAsync(
            Task<Dictionary<Guid, IMapObjectIdentifier[]>> ownedAssetsTask)
        {
            // Same steps as PopulateOwnedAssetsPanelAsync, but used by AddAssetsToViewAsync, where
            // the existing right-side elements are kept and new ones are appended after them.
            try
            {
                // Show loading bar for assets affected if and while  bulk fetching data.
                ShowAssetsAffectedLoadingBar(true);

                var ownedAssetsResult = await ownedAssetsTask;

                if (ownedAssetsResult is not null && ownedAssetsResult.Any())
                {
                    foreach (var group in ownedAssetsResult)
                    {
                        var assetId = group.Key;
                        var ownedAssets = group.Value.ToList();

                        // Create a new ownership related prefab.
                        var ownershipAssetRelated =
                            Instantiate(_rightSidePanel.OwnershipAssetsRelated,
                                _rightSidePanel.ContentAssetsRelated);

                        // Initialize it with the data we retrieved
                        ownershipAssetRelated.Init(
                            assetId,
                            ownedAssets,
                            _rightSidePanel.AssetIconLabelPairPrefab
                        );

                        // Find the controller and RectTransform for this asset.
                        var ownerAsset = _assetOwnerships.Keys.FirstOrDefault(id =>
                            id.ReferenceContentId == assetId);
                        
                        // Only assets with rows get a height pair; an asset in the result without
                        // a row keeps an unpaired element.
                        if (ownerAsset is not null && _assetOwnerships.TryGetValue(ownerAsset, out var ownedAsset))
                        {
                            _uiElementPairs[ownedAsset] = ownershipAssetRelated.GetComponent<RectTransform>();
                        }
                    }

                    _onOwnershipModalLayoutNeedsRebuild?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to append owned assets to panel in background: {ex}");
            }
            finally
            {
                ShowAssetsAffectedLoadingBar(false);
            }
        }

        /// <summary>
        /// Handles the theme change event.
        /// </summary>
        /// <param name="theme">Applied theme.</param>
        private void OnThemeChanged(ITheme theme)
        {
            // Forwards only the UI style to SetTheme, the same call used for the initial theme.
            SetTheme(theme.UiStyle);
        }

        /// <summary>
        /// Unsubscribes from events when the modal is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Undoes the static subscription made in SetupEventListeners, so the settings event
            // holds no reference to a destroyed modal.
            ApplicationSettings.OnSetTheme -= OnThemeChanged;

            _onOwnershipModalLayoutNeedsRebuild -= RefreshUI;

            // Removes the licenses refresh added in SetupEventListeners.
            IsOpen.OnValueChanged -= RefreshLicensesPanel;
        }

        /// <summary>
        /// Clears all instantiated assets in the UI.
        /// </summary>
        private void ClearUI()
        {
            // Destroys only the row objects; callers clear _assetOwnerships and _uiElementPairs
            // themselves.
            foreach (RectTransform child in _contentOwnership)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Number of pending raises of the main bar. Two raises give 2; the first lower leaves 1
        /// and the bar stays; the second gives 0 and hides it.
        /// </summary>
        private int _mainLoadingRequests;

        private void ShowLoadingBar(bool show)
        {
            if (show)
            {
                _mainLoadingRequests++;
                
                _loadingBar.SetActive(true);
                
                return;
            }

            _mainLoadingRequests--;
            // Extra lowers are clamped at 0, so a later raise and lower still show and hide the
            // bar correctly.
            if (_mainLoadingRequests <= 0)
            {
                _mainLoadingRequests = 0;
                
                _loadingBar.SetActive(false);
            }
        }
        
        /// <summary>
        /// Same counting as _mainLoadingRequests, for the owned-assets bar.
        /// </summary>
        private int _assetsAffectedLoadingRequests;

        private void ShowAssetsAffectedLoadingBar(bool show)
        {
            if (show)
            {
                _assetsAffectedLoadingRequests++;
                
                _assetsAffectedLoadingBar.SetActive(true);
                
                return;
            }

            _assetsAffectedLoadingRequests--;
            if (_assetsAffectedLoadingRequests <= 0)
            {
                _assetsAffectedLoadingRequests = 0;
                
                _assetsAffectedLoadingBar.SetActive(false);
            }
        }

        /// <summary>
        /// Clears all assets, ownership sets, and UI elements.
        /// Resets the modal to its initial state.
        /// </summary>
        private void ClearAll()
        {
            try
            {
                // Return selected ownership sets to the pool,
                // avoiding duplicates in case the same set is selected multiple times.
                var existingAvailableIds = new HashSet<Guid>(_availableOwnerships.Select(o => o.ContentId));
                // HashSet.Add returns false for an id already present, so each set goes back to
                // the dropdown list at most once.
                foreach (var set in _selectedOwnershipsSet)
                {
                    if (existingAvailableIds.Add(set.ContentId))
                    {
                        _availableOwnerships.Add(set);
                    }
                }

                // Clear data structures
                _assetOwnerships.Clear();
                // Pairs and selections are cleared before the objects are destroyed, so no later
                // pass touches destroyed rows or elements.
                _uiElementPairs.Clear();
                _selectedOwnershipsSet.Clear();

                // Clear UI
                ClearUI();

                foreach (Transform child in _ownershipSetContainer)
                {
                    // The dropdown's parent is the header kept in place; every other child is a
                    // set column header.
                    if (child != _ownershipSetDropdown.transform.parent) //ignore the header
                        Destroy(child.gameObject);
                }

                foreach (RectTransform child in _rightSidePanel.ContentAssetsRelated)
                {
                    Destroy(child.gameObject);
                }

                // Rebuilds the options from the restored list and resets to the placeholder.
                RefreshOwnershipSetDropdown();
                _leftSidePanel.MapObjectList.ClearAllSelection();
                _leftSidePanel.MapObjectList.TryRefresh();

                // Also clears the app-wide selection, not only the left list.
                AppManagers.SelectionManager.Instance.ClearSelection();

                _onOwnershipModalLayoutNeedsRebuild?.Invoke();
            }
            catch (Exception e)
            {
                // A failure partway leaves whatever was cleared before the exception; it is only
                // logged.
                Debug.LogError($"Failed to clear all ownership data: {e}");
            }
        }

        /// <summary>
        /// Applies the style of the theme.
        /// </summary>
        /// <param name="style">The selected style.</param>
        public override void SetTheme(IUiStyle style)
        {
            // Called once from SetupEventListeners and again on each theme change, so it must stay
            // safe to repeat.
            ComponentStyling.StyleScrollRect(_scrollRect, style, false);
            ComponentStyling.StyleScrollRect(_scrollRectHorizontal, style, false);
            ComponentStyling.StyleDropdown(_ownershipSetDropdown, style);
            ComponentStyling.StyleButton(_addOwnershipSetButton, style, SelectableStyle.Icon, true);

            _backgroundHeaderImage.color = style.WidgetBackgroundColor;

            _leftSidePanel.SetTheme(style);
            _rightSidePanel.SetTheme(style);
            ComponentStyling.StyleButton(_clearAllButton, style, SelectableStyle.Standard, true);

            // The left list is refreshed so its entries redraw with the new style.
            _leftSidePanel.MapObjectList.TryRefresh();
        }

        /// <summary>
        /// Asynchronously fetches ownership data for multiple map objects and ownership sets.
        /// </summary>
        /// <param name="mapObjectIdentifiers">The list of selected assets.</param>
        /// <param name="ownershipSets">The list of ownership sets to include in the fetch.</param>
        /// <returns>
        /// A Task that resolves with an array of AssetOwnershipDto, empty if an error occurs.
        /// </returns>
        private async Task<AssetOwnershipDto[]> FetchOwnershipDataAsync(List<IMapObjectIdentifier> mapObjectIdentifiers,
            List<OwnershipSet> ownershipSets)
        {
            // With no assets or no sets there is nothing to filter by, so no request is made and
            // the bar is untouched.
            if (mapObjectIdentifiers is null || mapObjectIdentifiers.Count == 0 || ownershipSets is null ||
                ownershipSets.Count == 0)
            {
                return Array.Empty<AssetOwnershipDto>();
            }

            ShowLoadingBar(true);
            try
            {
                // Each identifier becomes a ContentIdentifier with an empty first argument plus
                // name, content type, data type and ContentId for the bulk request.
                var assetRefArray = mapObjectIdentifiers
                    .Select(assetIdentifier => new ContentIdentifier(
                        "",
                        assetIdentifier.NameRef,
                        assetIdentifier.ContentType,
                        assetIdentifier.DataType,
                        assetIdentifier.ContentId))
                    .ToArray();

                // Failed chunks come back empty rather than throwing, so the result may be
                // partial.
                var ownershipResult = await GetOwnershipsForMultipleAssetsAsync(assetRefArray);

                //  We proceed even with partial results, but check if there are any results at all.
                if (ownershipResult is null || !ownershipResult.Any())
                {
                    return Array.Empty<AssetOwnershipDto>();
                }

                // Flatten and filter the results
                var allOwnerships = ownershipResult.Values.SelectMany(ownershipArray => ownershipArray).ToList();
                // Only ownerships belonging to the given sets survive: with sets {S1} and
                // ownerships in S1 and S2, only the S1 entries are returned.
                var ownershipSetIds = ownershipSets.Select(os => os.ContentId).ToHashSet();

                return allOwnerships
                    .Where(ownership => ownershipSetIds.Contains(ownership.ParentSet))
                    .Select(ownership => new AssetOwnershipDto(ownership))
                    .ToArray();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to fetch ownership data: {ex}");

                // Every failure yields an empty array, so callers never receive null from the
                // catch path.
                return Array.Empty<AssetOwnershipDto>();
            }
            finally
            {
                ShowLoadingBar(false);
            }
        }

        /// <summary>
        /// Gets the owner or jurisdiction of assets based on their UUIDs.
        /// </summary>
        /// <param name="assets">Array of assets to get owners for.</param>
        /// <returns>A dictionary mapping each asset identifier to its owner's identifier.</returns>
        private async Task<Dictionary<ContentIdentifier, ContentIdentifier>> GetOwnersForMultipleAssetsAsync(
            ContentIdentifier[] assets)
        {
            // Assets are sent in chunks of _maxChunkSize, all at once: 40 assets give requests of
            // 15, 15 and 10 that run in parallel.
            var allResults = new Dictionary<ContentIdentifier, ContentIdentifier>();
            var fetchTasks = new List<Task<Dictionary<ContentIdentifier, ContentIdentifier>>>();

            for (var i = 0; i < assets.Length; i += _maxChunkSize)
            {
                var chunk = assets.Skip(i).Take(_maxChunkSize).ToArray();
                var tcs = new TaskCompletionSource<Dictionary<ContentIdentifier, ContentIdentifier>>();
                fetchTasks.Add(tcs.Task);

                AppManagers.SessionManager.Instance.WebClient.GetOwnersForMultipleAssets(
                    chunk, (success, ownersMap) =>
                    {
                        // TrySetResult is used so that a second callback for the same chunk is
                        // ignored instead of throwing.
                        if (success && ownersMap is not null)
                        {
                            tcs.TrySetResult(ownersMap);
                        }
                        else
                        {
                            Debug.LogError($"Failed to get bulk owners data for a chunk of {chunk.Length} assets.");
                            var failedAssetIds = string.Join(", ", chunk.Select(a => a.ContentId));
                            Debug.LogError($"Failed assets in chunk: {failedAssetIds}");

                            // A failed chunk resolves empty, so its assets have no owner and
                            // FetchValidAssetsAsync reports them as having no response.
                            tcs.TrySetResult(new Dictionary<ContentIdentifier, ContentIdentifier>());
                        }
                    });
            }

            var results = await Task.WhenAll(fetchTasks);

            // Merge all chunk results into a single dictionary.
            foreach (var resultMap in results)
            {
                foreach (var kvp in resultMap)
                {
                    // If two chunks return the same key, the first chunk's value is kept.
                    if (!allResults.ContainsKey(kvp.Key))
                    {
                        allResults.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return allResults;
        }

        /// <summary>
        /// Asynchronously validates a list of assets to see if ownership data is available for them.
        /// </summary>
        /// <param name="notAllowedAssets">A list of assets to check.</param>
        /// <returns>A task that resolves with a FetchValidationResult containing the validated/discarded assets.</returns>
        private async Task<FetchValidationResult> FetchValidAssetsAsync(List<IMapObjectIdentifier> notAllowedAssets)
        {
            var validationResult = new FetchValidationResult();
            // Null or empty input returns a result with both lists empty and makes no request.
            if (notAllowedAssets is null || !notAllowedAssets.Any())
                return validationResult;

            // Built in the same order as the input, so each asset finds its own reference by
            // ContentId below.
            var assetRefs = notAllowedAssets
                .Select(asset => new ContentIdentifier("", asset.NameRef, asset.ContentType, asset.DataType,
                    asset.ContentId))
                .ToArray();

            var ownersDict = await GetOwnersForMultipleAssetsAsync(assetRefs);
            
            foreach (var originalAsset in notAllowedAssets)
            {
                var assetRef = assetRefs.FirstOrDefault(a => a.ContentId == originalAsset.ContentId);

                if (assetRef is null)
                {
                    Debug.LogWarning($"Could not find matching assetRef for {originalAsset.ContentId}");
                    continue;
                }

                // The lookup relies on the keys returned by the web client being equal to the
                // references that were sent.
                if (ownersDict.TryGetValue(assetRef, out var ownerInfo) && ownerInfo is not null)
                {
                    // The owner replaces the original asset in the selection, built from the
                    // owner's name, ContentId, content type and data type.
                    var validatedAsset = new MapObjectIdentifier(ownerInfo.Name, ownerInfo.ContentId,
                        ownerInfo.ContentType, ownerInfo.DataType);

                    validationResult.ValidAssets.Add(validatedAsset);
                }
                else
                {
                    validationResult.AssetsWithNoResponse.Add(originalAsset);
                }
            }

            // Several contracts can share an owner; Distinct uses the identifiers' equality, and
            // callers also group by ContentId afterwards.
            validationResult.ValidAssets = validationResult.ValidAssets
                .Distinct().ToList();

            return validationResult;
        }

        /// <summary>
        /// Gets all ownerships for multiple map objects at once.
        /// </summary>
        /// <param name="assets">List of assets to fetch ownerships for.</param>
        /// <returns>A dictionary mapping asset identifier to its ownerships.</returns>
        private async Task<Dictionary<ContentIdentifier, AssetOwnership[]>> GetOwnershipsForMultipleAssetsAsync(
            ContentIdentifier[] assets)
        {
            // Same chunked pattern as GetOwnersForMultipleAssetsAsync, returning every ownership
            // record per asset.
            var allResults = new Dictionary<ContentIdentifier, AssetOwnership[]>();
            var fetchTasks = new List<Task<Dictionary<ContentIdentifier, AssetOwnership[]>>>();

            for (var i = 0; i < assets.Length; i += _maxChunkSize)
            {
                var chunk = assets.Skip(i).Take(_maxChunkSize).ToArray();
                var tcs = new TaskCompletionSource<Dictionary<ContentIdentifier, AssetOwnership[]>>();
                fetchTasks.Add(tcs.Task);
  
                AppManagers.SessionManager.Instance.WebClient.GetOwnershipsForMultipleAssets(
                    chunk, (success, ownershipMap) =>
                {
                    if (success && ownershipMap is not null)
                    {
                        tcs.TrySetResult(ownershipMap);
                    }
                    else
                    {
                        Debug.LogError($"Failed to get bulk ownership data for a chunk of {chunk.Length} assets.");
                        var failedAssetIds = string.Join(", ", chunk.Select(a => a.ContentId));
                        Debug.LogError($"Failed assets in chunk: {failedAssetIds}");

                        // Resolve with an empty dict for this chunk but don't fail the entire operation.
                        tcs.TrySetResult(new Dictionary<ContentIdentifier, AssetOwnership[]>());
                    }
                });
            }

            var results = await Task.WhenAll(fetchTasks);

            // Merge all chunk results into a single dictionary.
            foreach (var resultMap in results)
            {
                foreach (var kvp in resultMap)
                {
                    // The first chunk to contain a key keeps its value.
                    if (!allResults.ContainsKey(kvp.Key))
                    {
                        allResults.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return allResults;
        }

        /// <summary>
        /// Gets all assets owned by multiple assets at once.
        /// </summary>
        /// <param name="assets">List of assets to fetch the assets owned by the input assets.</param>
        /// <returns>A dictionary mapping each assets identifier to its owned assets.</returns>
        private async Task<Dictionary<ContentIdentifier, ContentIdentifier[]>> GetOwnedAssetsForMultipleAssetsAsync(
            ContentIdentifier[] assets)
        {
            // Same chunked pattern, returning the assets each input asset owns.
            var allResults = new Dictionary<ContentIdentifier, ContentIdentifier[]>();
            var fetchTasks = new List<Task<Dictionary<ContentIdentifier, ContentIdentifier[]>>>();

            for (var i = 0; i < assets.Length; i += _maxChunkSize)
            {
                var chunk = assets.Skip(i).Take(_maxChunkSize).ToArray();
                var tcs = new TaskCompletionSource<Dictionary<ContentIdentifier, ContentIdentifier[]>>();
                fetchTasks.Add(tcs.Task);

                AppManagers.SessionManager.Instance.WebClient.GetOwnedAssetsForMultipleAssets(
                    chunk, (success, ownedAssetsMap) =>
                    {
                        if (success && ownedAssetsMap is not null)
                        {
                            tcs.TrySetResult(ownedAssetsMap);
                        }
                        else
                        {
                            Debug.LogError(
                                $"Failed to get bulk owned assets data for a chunk of {chunk.Length} assets.");
                            var failedAssetIds = string.Join(", ", chunk.Select(a => a.ContentId));
                            Debug.LogError($"Failed assets in chunk: {failedAssetIds}");

                            tcs.TrySetResult(new Dictionary<ContentIdentifier, ContentIdentifier[]>());
                        }
                    });
            }

            var results = await Task.WhenAll(fetchTasks);

            foreach (var resultMap in results)
            {
                foreach (var kvp in resultMap)
                {
                    // The first chunk to contain a key keeps its value.
                    if (!allResults.ContainsKey(kvp.Key))
                    {
                        allResults.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return allResults;
        }

        /// <summary>
        /// Asynchronously fetches owned assets for multiple map objects.
        /// </summary>
        /// <returns>A task that resolves with a dictionary of asset ID to owned assets.</returns>
        private async Task<Dictionary<Guid, IMapObjectIdentifier[]>> FetchOwnedAssetsForAssetsAsync(
            List<IMapObjectIdentifier> mapObjectIdentifiers)
        {
            // No assets means no request and no loading bar.
            if (mapObjectIdentifiers is null || !mapObjectIdentifiers.Any())
                return new Dictionary<Guid, IMapObjectIdentifier[]>();

            // The bar is shown after the empty check, so every raise is lowered by the finally block.
            ShowAssetsAffectedLoadingBar(true);

            try
            {
                var assetRefArray = mapObjectIdentifiers.Select(assetIdentifier => new ContentIdentifier("",
                        assetIdentifier.NameRef, assetIdentifier.ContentType, assetIdentifier.DataType,
                        assetIdentifier.ContentId))
                    .ToArray();

                var ownedAssetsResult = await GetOwnedAssetsForMultipleAssetsAsync(assetRefArray);

                // Converts each reference into a MapObjectIdentifier so the right-side panel can
                // list it with name and type.
                if (ownedAssetsResult is null)
                    return new Dictionary<Guid, IMapObjectIdentifier[]>();

                // Convert result of: Dictionary<ContentIdentifier, ContentIdentifier[]> to Dictionary<Guid, IMapObjectIdentifier[]>
                return ownedAssetsResult.ToDictionary(
                    kvp => kvp.Key.ContentId,
                    kvp => kvp.Value.Select(ci => (IMapObjectIdentifier)new MapObjectIdentifier(ci.Name, ci.ContentId,
                        ci.ContentType,
                        ci.DataType)).ToArray());
            }
            catch (Exception ex)
            {
                Debug.LogError($"An error occurred while fetching owned assets: {ex.Message}");
                return new Dictionary<Guid, IMapObjectIdentifier[]>();
            }
            finally
            {
                ShowAssetsAffectedLoadingBar(false);
            }
        }

        /// <summary>
        /// Asynchronously fetches and applies ownership data for a single ownership set which is added by user.
        /// </summary>
        private async Task FetchAndApplyOwnershipDataForSet(OwnershipSet ownershipSet)
        {
            // Works on every asset currently shown; with no rows there is nothing to fill.
            var mapObjectIdentifiers = _assetOwnerships.Keys.ToList();
            if (mapObjectIdentifiers.Count == 0) return;

            // Permissions are checked before the bar is raised, so early returns leave the counter
            // untouched.
            if (!_ownershipSetPermissions.TryGetValue(ownershipSet.ContentId, out var permissions))
            {
                Debug.LogError($"Could not find permissions for {ownershipSet.Name}");
                return;
            }

            ShowLoadingBar(true);
            try
            {
                // Fetches only this one set for all shown assets, so other columns stay as they
                // are.
                var ownershipDatas =
                    await FetchOwnershipDataAsync(mapObjectIdentifiers, new List<OwnershipSet> { ownershipSet });

                // Group the results by asset ID
                var ownershipsByAssetId = ownershipDatas?.ToList().GroupBy(m => Guid.Parse(m.ReferenceContentId))
                    .ToDictionary(g => g.Key, g => g.ToList());

                foreach (var pair in _assetOwnerships)
                {
                    var participationRow = pair.Value.GetOwnershipRow(ownershipSet.ContentId);
                    // Unity's bool conversion is false for a missing or destroyed row, and such
                    // rows are skipped.
                    if (!participationRow) continue;

                    if (ownershipsByAssetId is not null && ownershipsByAssetId.TryGetValue(pair.Key.ContentId,
                            out var ownershipsForThisAsset) && ownershipsForThisAsset.Any())
                    {
                        // Picks this set's record among the asset's ownerships; the licensees are
                        // sorted largest share first as in PopulateUiWithData.
                        var ownershipForThisSet =
                            ownershipsForThisAsset.FirstOrDefault(m => m.ParentSet == ownershipSet.ContentId);

                        var sortedLicensees = ownershipForThisSet.Licensees
                            .Select(x => new GenericLicensee(x))
                            .OrderByDescending(l => l.CompanyShare)
                            .ToList();

                        participationRow.Init(pair.Value, ownershipSet, permissions,
                            ownershipForThisSet.ContentId.ToGuid(),
                            sortedLicensees, _onOwnershipModalLayoutNeedsRebuild);
                    }
                    else
                    {
                        // NOT an error, user might be adding this set for the first time to this asset.
                        // Initialize the row with zero data and a new ID.
                        participationRow.Init(pair.Value, ownershipSet, permissions, Guid.NewGuid(),
                            new List<GenericLicensee>(), _onOwnershipModalLayoutNeedsRebuild);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to fetch data for ownership set '{ownershipSet.Name}': {ex.Message}");
            }
            finally
            {
                ShowLoadingBar(false);
            }
        }

        /// <summary>
        /// Asynchronously fetches ownership sets available to the current user.
        /// </summary>
        /// <returns>A Task that resolves with the list of ownership sets, including UI elements.</returns>
        private Task<List<OwnershipSet>> GetAvailableOwnershipSetsAsync()
        {
            // On success the list holds the placeholder, then the server's sets in their returned
            // order, then the add-new entry; RefreshOwnershipSetDropdown sorts the middle later.
            var tcs = new TaskCompletionSource<List<OwnershipSet>>();

            var initialSets = new List<OwnershipSet>
            {
                new(_defaultOwnershipSetText, Guid.NewGuid(), DataProvider.Empty)
            };

            DataManagerFactory.GetPortfolioManager().GetAvailableOwnershipSets(
                (ownershipSets, success) =>
                {
                    if (success)
                    {
                        for (var i = 0; i < ownershipSets.Length; i++)
                        {
                            // Sets returned without audit info get a copy carrying the current
                            // audit info, keeping name, description, ContentId and provider.
                            if (ownershipSets[i].AuditInfo is null)
                            {
                                var fallbackSet = new OwnershipSet(
                                    ownershipSets[i].Name,
                                    ownershipSets[i].Description,
                                    ownershipSets[i].ContentId,
                                    ownershipSets[i].DataProvider,
                                    AuditInfoUtils.GetCurrent());

                                ownershipSets[i] = fallbackSet;
                            }
                        }

                        initialSets.AddRange(ownershipSets);

                        // Add special UI items
                        initialSets.Add(new OwnershipSet(_addNewOwnershipText, "", Guid.NewGuid(),
                            DataProviderUtils.GetCurrent(), AuditInfoUtils.GetCurrent()));

                        tcs.SetResult(initialSets);
                    }
                    else
                    {
                        // Failure faults the task, which makes LoadInitialData's WhenAll throw
                        // into its catch.
                        tcs.SetException(new Exception("Failed to fetch available ownership sets."));
                    }
                });

            return tcs.Task;
        }

        /// <summary>
        /// Asynchronously fetches and stores permissions for ownership sets.
        /// </summary>
        /// <param name="setsToFetch">Sets to get permissions for.</param>
        private async Task FetchPermissionsForSetsAsync(IEnumerable<OwnershipSet> setsToFetch)
        {
            // Cleared first, so permissions of sets no longer returned are dropped on each load.
            _ownershipSetPermissions.Clear();

            // The two synthetic entries are skipped by name; every other set gets one permission
            // request.
            var fetchTasks = setsToFetch
                .Where(set => set.Name != _defaultOwnershipSetText && set.Name != _addNewOwnershipText)
                .Select(GetPermissionForSetAsync);

            // All permission loads run concurrently, and the dictionary is filled only after every
            // one has completed.
            var results = await Task.WhenAll(fetchTasks);

            // After fetching, populate the dictionary
            foreach (var (setId, permissions) in results)
            {
                _ownershipSetPermissions[setId] = permissions;
            }
        }

        /// <summary>
        /// Helper method to get permission for a set.
        /// </summary>
        /// <param name="set">Set to get the permissions for.</param>
        /// <returns>Tuple containing the ownership set id and its permissions.</returns>
        private async Task<(Guid SetId, PermissionOwnershipSet Permissions)> GetPermissionForSetAsync(
            OwnershipSet set)
        {
            // Pairs the loaded permissions with the set's ContentId, the key used by
            // _ownershipSetPermissions.
            var permissionSet = await LoadPermissionObjectAsync(set);

            return (set.ContentId, permissionSet);
        }

        /// <summary>
        /// Asynchronously loads a permission object for a single OwnershipSet.
        /// </summary>
        private Task<PermissionOwnershipSet> LoadPermissionObjectAsync(OwnershipSet ownershipSet)
        {
            var tcs = new TaskCompletionSource<PermissionOwnershipSet>();
            // The task completes when the loader raises OnPermissionsLoaded; TrySetResult ignores
            // any later raise.
            var permissionSet = new PermissionOwnershipSet(ownershipSet, false);

            permissionSet.PermissionLoader.OnPermissionsLoaded += () => { tcs.TrySetResult(permissionSet); };

            return tcs.Task;
        }

        /// <summary>
        /// Set by InitLicensesPanel so the combined list and MapObjectList are set up only once.
        /// </summary>
        private bool _isLicensesPanelInitialized;
        /// <summary>
        /// Null until InitLicensesPanel runs; RefreshLicensesPanel checks it to choose between
        /// refilling and first-time setup.
        /// </summary>
        private WatchableList<IMapObjectIdentifier> _combinedAssetList;

        /// <summary>
        /// Stores the max chunk size for bulk operations.
        /// </summary>
        private const int _maxChunkSize = 15;

        /// <summary>
        /// A class to hold the result of the asset validation process.
        /// This allows us to return multiple lists from an async method.
        /// </summary>
        public class FetchValidationResult
        {
            /// <summary>
            /// Settable because FetchValidAssetsAsync replaces it with the deduplicated list.
            /// </summary>
            public List<IMapObjectIdentifier> ValidAssets { get; set; } = new();
            /// <summary>
            /// Original assets for which no owner came back; their names form the warning in
            /// SelectAssets and AddAssetsToViewAsync.
            /// </summary>
            public List<IMapObjectIdentifier> AssetsWithNoResponse { get; } = new();
        }

        /// <summary>
        /// Types offered in the left panel; the first two are kept as they are when selected, while
        /// the contract types after them are replaced by their owners.
        /// </summary>
        private static readonly List<DataType> _dataTypesToFetch = new List<DataType>
        {
            DataType.Jurisdiction,
            DataType.OilGasContract,
            DataType.ExecutedContract,
            DataType.ConcludedContract,
            DataType.PipelineContract
        };
    }
}
