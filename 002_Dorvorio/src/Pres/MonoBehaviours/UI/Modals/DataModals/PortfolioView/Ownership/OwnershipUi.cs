/*
 * A Unity panel that shows which ownership sets supply licensee data for a group of map assets and
 * which companies hold shares in them. The user can reorder and toggle sets and pick companies.
 * Init wires the events, and InitOwnership takes the per-asset licensee lists. After that, any
 * change calls TryDirtySourceDependencies, which schedules RefreshSourceDependencies through the
 * input handler. That method works out which sets are used, then rebuilds the company legend
 * (RefreshCompaniesLayout) and sets the active flags on every licensee list and share
 * (RefreshSelectedShares). GetCurrentSettings captures the set order and company choice, and
 * ApplySettings holds saved settings until sets exist and then applies them. _cache and
 * _savedCompanySelection are shared scratch and selection state across these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Startup;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership
{
public class OwnershipUi : MonoBehaviour
{
    // *** constants ***
    public const string Unlicensed = "Unlicensed";
    /// <summary>
    /// Caps the rows used for sizing in TryFitOwnershipSetScrollRect; with 12 sets the frame is
    /// still sized for 8 rows.
    /// </summary>
    private const int MaxVisibleOwnershipSetsInLayout = 8;

    // *** events ***
    public Action OnSourcesChanged;

    // *** private fields ***
    private RectTransform _rectTr;
    /// <summary>
    /// Reduced in InitOwnership to the sets that some asset's licensee data actually refers to
    /// through its parent set id.
    /// </summary>
    private OwnershipSet[] _availableOwnershipSets;
    /// <summary>
    /// Distinct company names across all licensee data of every source, used to seed
    /// _savedCompanySelection.
    /// </summary>
    private string[] _availableCompanies;
    /// <summary>
    /// List order is priority order: for each asset, the first active set that matches one of its
    /// licensee lists is its source.
    /// </summary>
    private RearrangableList<OwnershipSetState> _setItems;
    /// <summary>
    /// Per asset, one licensee list per ownership set that covers it; the array itself may be null
    /// or empty.
    /// </summary>
    private Dictionary<MapObjectIdentifier, LicenseesState[]> _sharesByAsset;
    /// <summary>
    /// Per company name, whether it was chosen, so that rebuilding the legend keeps the user's
    /// choice; the Unlicensed entry is keyed here too.
    /// </summary>
    private Dictionary<string, bool> _savedCompanySelection =new Dictionary<string, bool>();
    /// <summary>
    /// Scratch list shared by GetSelectedCompanies and RefreshSourceDependencies; each clears it
    /// before use.
    /// </summary>
    private readonly List<string> _cache = new List<string>();
    /// <summary>
    /// Set by InitOwnership so the next legend rebuild selects every entry instead of the saved
    /// choice.
    /// </summary>
    private bool _resetSelection;
    private bool _saveSelection = true;
    private Color _unlicensedColor;
    private ColorManager _colors;
    private BoolWatchable _isLoading;
    /// <summary>
    /// True when some asset has no licensee lists or none of its lists has data.
    /// </summary>
    private bool _hasUnlicensedAssets;
    private int _assetCount;
    /// <summary>
    /// Settings waiting for the ownership sets to be known; see ApplySettings.
    /// </summary>
    private OwnershipSettings _pendingSettings;
    private List<ColorLabelPair> _colorLabelPairCache = new List<ColorLabelPair>();
    /// <summary>
    /// Per asset, the licensee list from its highest-priority used source, or null; rebuilt in
    /// RefreshCompaniesLayout and read by GetAssetState.
    /// </summary>
    private readonly Dictionary<MapObjectIdentifier, LicenseesState> _sharesByAssetCache = new Dictionary<MapObjectIdentifier, LicenseesState>();
    private readonly List<ILabelPair> _tooltipCache = new List<ILabelPair>();
    /// <summary>
    /// Per asset, the tooltip company's share, rebuilt on each tooltip request.
    /// </summary>
    private readonly Dictionary<MapObjectIdentifier, float> _sharesCache = new Dictionary<MapObjectIdentifier, float>();
    
    // *** inspector fields ***
    [Header("Ownership source/set")]
    [SerializeField] private ScrollRect _setsScrollRect;
    [SerializeField] private OwnershipSourcesLayout _setsLayout;
    [Header("Company selection")]
    [SerializeField] private Button _selectAllButton;
    [SerializeField] private Button _selectNoneButton;
    [Space]
    [SerializeField] private ScrollRect _licenceesSelectionScrollRect;
    /// <summary>
    /// Items are ColorLabelPairs labelled "share%\nName" or "low% - high%\nName", or just the
    /// Unlicensed text.
    /// </summary>
    [SerializeField] private ColoredListSelectionInput _licenseesSelection;

    // *** public properties ***
    public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
    public ColoredListSelectionInput LicenseeSelectionInput => _licenseesSelection;
    /// <summary>
    /// Company names parsed from the legend labels; empty before any legend has been built.
    /// </summary>
    public string[] AvailableCompanies => _licenseesSelection.LayoutItems?.Select(GetCompanyNameReference).ToArray() ?? Array.Empty<string>();
    public string[] SelectedCompanies => GetSelectedCompanies();
    public bool UnlicensedSelected => SelectedCompanies.Contains(Unlicensed);
    /// <summary>
    /// Only active sets, in priority order; empty when there are no sets.
    /// </summary>
    public OwnershipSetState[] PrioritizedSets => _setItems?.Where(s => s.IsActive).ToArray() ?? Array.Empty<OwnershipSetState>();

    /// <summary>
    /// Company names that fold into the single Unlicensed legend entry. The match ignores case in
    /// RefreshCompaniesLayout but is exact in TryGetItemTooltip.
    /// </summary>
    public static readonly string[] UnlicensedVersions = new[] {Unlicensed, "Open acreage"};
    
    // *** public methods ***
    public string[] GetSelectedCompanies()
    {
        _cache.Clear();
        // No selection yet gives an empty result without touching the legend.
        if(_licenseesSelection.Selection == null) return Array.Empty<string>();
        
        var allCompanies = AvailableCompanies;
        
        foreach (var pair in _licenseesSelection.SelectionSorted)
        {
            // Labels have the form "share%\nName", so the name after the newline is compared
            // to each company for equality.
            var name = GetCompanyNameReference(pair);
            var company = allCompanies.FirstOrDefault(c => c == name);
            // A selected label whose parsed name is not among the legend names is skipped.
            if (!company.IsNullOrEmpty())
            {
                _cache.Add(company);
            }
        }

        // Returns a copy, so the next reuse of _cache does not change the caller's array.
        return _cache.ToArray();
    }
    
        /// <summary>
    /// Prepares the ownership sources panel with initial "pending" state (e.g. API ownership sources are still loading).
    /// </summary>
    public void Init(BoolWatchable isLoading)
    {
        _isLoading = isLoading;
        // Toggling the loading flag asks for a refresh; while it reports loading,
        // TryDirtySourceDependencies does nothing.
        isLoading.OnValueChanged += TryDirtySourceDependencies;
        
        _colors = ColorManager.Instance;
        // Whenever the sets layout changes size, the scroll frame height is recomputed.
        _setsLayout.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = TryFitOwnershipSetScrollRect;
        
        _licenseesSelection.SetSelectionType(SelectionType.Multiple);
        
        // Any selection change updates the select-all/none buttons and the share flags through a
        // scheduled refresh.
        _licenseesSelection.OnSelectionChanged += ((_) => DirtySelectionControlsInteractivity());
        // Only manual changes are written to the saved selection; programmatic ones are not.
        _licenseesSelection.OnSelectedManuallyChanged += SaveSelected;
        _licenseesSelection.TryGetItemTooltip = TryGetItemTooltip;
        
        _selectNoneButton.onClick.AddListener(SelectNoneCompanies);
        _selectAllButton.onClick.AddListener(SelectAllCompanies);
        
        // Toggling a set's IsActive raises OnSourcesChanged, which routes into the same refresh.
        OnSourcesChanged += TryDirtySourceDependencies;
        
        // During Init, the RefreshCompaniesLayout call at the end of SetTheme returns early
        // because no ownership data is set yet.
        SetTheme(ApplicationSettings.Theme.UiStyle);
    }
    
    public void SetTheme(IUiStyle style)
    {
        _setsScrollRect.StyleScrollRect(style);
        _setsLayout.SetTheme(style);
        
        _selectNoneButton.StyleButton(style, SelectableStyle.Dark);
        _selectAllButton.StyleButton(style, SelectableStyle.Dark);
        _licenceesSelectionScrollRect.StyleScrollRect(style);
        _licenseesSelection.SetTheme(style);

        // Colour of the Unlicensed legend entry, used on the next legend rebuild.
        _unlicensedColor = style.UiDark;
        RefreshCompaniesLayout();
    }

    /// <summary>
    /// Replaces the ownership data for a new group of assets and resets the company selection to
    /// "all selected", unless pending settings say otherwise.
    /// </summary>
    public void InitOwnership(Dictionary<MapObjectIdentifier, LicenseesState[]> assetToShares, OwnershipSet[] availableOwnershipSets)
    {
        _resetSelection = true;
        _sharesByAsset = assetToShares;
        _assetCount = assetToShares.Count;
        // For example, an asset whose array is null, or whose lists all have HasData false, counts
        // as unlicensed.
        _hasUnlicensedAssets = assetToShares.Values.HasAny(s => !s.HasContent() || s.All(l => !l.HasData));
        
        _availableOwnershipSets = availableOwnershipSets;
        
        var availableOwnership = assetToShares.Values.Where(s => s != null).SelectMany(l => l).Where(s => s?.HasData == true).ToArray();
        // Keeps the given sets whose ContentId matches a non-empty ParentSetId, in order of first
        // appearance; ids without a matching set are dropped.
        _availableOwnershipSets = availableOwnership?.Select(o => o.ParentSetId).Where(id => id != Guid.Empty).Distinct()
            .Select(id => availableOwnershipSets.FirstOrDefault(o => id == o.ContentId)).Where(o => o != null).ToArray();
        
        _availableCompanies = availableOwnership?.SelectMany(o => o.Licensees).Select(l => l.CompanyName).Distinct().ToArray();
        
        var setsActive = _availableOwnershipSets.HasContent();
        _setsLayout.gameObject.SetActive(setsActive);
        
        // One state per set, holding the assets that have a matching licensee list; all start
        // active. With no sets the list is null and the layout is hidden.
        _setItems = setsActive ? new RearrangableList<OwnershipSetState>(_availableOwnershipSets.Select(set =>
        {
            var mapObjects = _sharesByAsset.Where(p => p.Value?.Any(s => s.MatchesOwnershipSet(set)) is true)
                .Select(p => p.Key).ToArray();
            var state = new OwnershipSetState(set, mapObjects);
            state.IsActive.Value = true;
            state.IsActive.OnValueChanged += () => OnSourcesChanged?.Invoke();
            return state;
        })) : null;
        
        _savedCompanySelection.Clear();
        
        if (setsActive)
        {
            _setItems.OnAnyChange += TryDirtySourceDependencies;
            _setsLayout.Init(_setItems);
            
            // With pending settings, every company starts deselected so that ApplySettings decides
            // the choice; otherwise every company starts selected.
            var setting = !HasPendingSettings;
            foreach (var company in _availableCompanies)
                _savedCompanySelection.Add(company, setting);
            _savedCompanySelection[Unlicensed] = setting;
        }
        
        // Runs the deferred settings now that _availableOwnershipSets is filled.
        if(HasPendingSettings)
            ApplySettings(_pendingSettings);

        TryDirtySourceDependencies();
        
        // Rebuilds the layout at once so the panel size reflects the new content in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
    }
    
    public void SetActive(bool active) => transform.parent.gameObject.SetActive(active);
    
    // *** private methods ***
    private void TryDirtySourceDependencies()
    {
        // Skipped while loading; the refresh runs later through the input handler under a fixed
        // id.
        if(_isLoading) return;
        InputHandler.Instance.CallNextFrameId("Ownership_RefreshSourceDependencies", RefreshSourceDependencies);
    }

    /// <summary>
    /// Marks which sets are the top-priority source for at least one asset, then rebuilds the
    /// legend and share flags. IsUsed has to be set before RefreshCompaniesLayout, because that
    /// method ignores assets whose top source is unused.
    /// </summary>
    private void RefreshSourceDependencies()
    {
        if (_sharesByAsset == null) return;

        _cache.Clear();
        foreach (var licensees in _sharesByAsset.Values.Where(s => s != null))
        {
            // _cache collects the names of sets that won the priority for some asset, each name
            // once.
            if(GetSourceByPriority(licensees) is {} source && !_cache.Contains(source.Set.Name))
                _cache.Add(source.Set.Name);
        }
        
        if (_setItems != null)
        {
            foreach (var set in _setItems)
            {
                // The local iterator walks all assets; assets with null or empty lists get no
                // source and are left out.
                set.AssetsUsingSource.Value = get().ToArray();
                set.IsUsed.Value = _cache.Contains(set.Set.Name);
                
                IEnumerable<IMapObjectIdentifier> get()
                {
                    foreach (var pair in _sharesByAsset)
                    {
                        if (GetSourceByPriority(pair.Value) != set)
                            continue;
                        
                        yield return pair.Key;
                    }
                }
            }
        }

        RefreshCompaniesLayout();
        RefreshSelectedShares();
    }

    /// <summary>
    /// Stores a manual toggle under the name parsed from the label, so it survives the next legend
    /// rebuild.
    /// </summary>
    private void SaveSelected(ColorLabelPair item, bool isSelected)
    {
        var company = GetCompanyNameReference(item);
        _savedCompanySelection[company] = isSelected;
    }

    /// <summary>
    /// Builds one legend entry per company from each asset's top-priority licensee list, labelled
    /// with the company's share range across assets, plus one Unlicensed entry when needed.
    /// </summary>
    private void RefreshCompaniesLayout()
    {
        if (_sharesByAsset == null) return;

        _colorLabelPairCache.Clear();
        _sharesByAssetCache.Clear();
        foreach (var assetToShares in _sharesByAsset)
            _sharesByAssetCache.Add(assetToShares.Key, getShareFromPrioritySource(assetToShares.Value));

        // For example, with 5 assets of which only 4 have a used top-priority list, the Unlicensed
        // entry is added.
        bool addUnlicensed = _hasUnlicensedAssets 
                             || _sharesByAssetCache.Values.Count(s => s != null) < _assetCount;
        
        // Names are sorted alphabetically before the duplicates are removed, so the legend is in
        // alphabetical order.
        var companies = _sharesByAssetCache.Values.Where(s => s != null)
            .SelectMany(s => s.Licensees).Select(s => s.CompanyName).OrderBy(c => c).Distinct().ToArray();

        for (int i = 0; i < companies.Length; i++)
        {
            var companyName = companies[i];
            
            float lowestShare = float.PositiveInfinity;
            float highestShare = float.NegativeInfinity;
            Color color = Color.clear;

            // A company reported under an unlicensed spelling is not listed itself; it turns on
            // the single Unlicensed entry instead.
            if (UnlicensedVersions.HasAny(u => companyName.ToLower() == u.ToLower()))
            {
                addUnlicensed = true;
                Debug.Log($"Replaced share data: {companyName} with own unlicensed");
                continue;
            }

            // If any asset lacks this company in its list, or has no list, the range starts at 0;
            // a company with 40% in one asset and absent from another shows "0% - 40%".
            if (!_sharesByAssetCache.Values.All(s => s != null && s.Licensees.HasAny(ls => ls.CompanyName == companyName)))
                lowestShare = 0f; // In case share is 0, API sets it to null

            foreach (var shares in _sharesByAssetCache.Values)
            {
                if (shares == null) continue;
                
                foreach (var share in shares.Licensees.Where(s => s.CompanyName == companyName))
                {
                    lowestShare = Mathf.Min(share.CompanyShare, lowestShare);
                    highestShare = Mathf.Max(share.CompanyShare, highestShare);
                    // The colour of the last matching share wins.
                    color = share.CompanyColor;
                }
            }

            // Equal bounds within 1e-6 give one value such as "25%\nName"; otherwise a range such
            // as "10% - 40%\nName". GetCompanyNameReference relies on the newline.
            var colorLabel = Math.Abs(lowestShare - highestShare) < 0.000001f 
                ? new ColorLabelPair($"{lowestShare}%\n{companyName}", color) 
                : new ColorLabelPair($"{lowestShare}% - {highestShare}%\n{companyName}", color);

            _colorLabelPairCache.Add(colorLabel);
        }

        if (addUnlicensed)
        {
            var entry = new ColorLabelPair(Unlicensed, _unlicensedColor);
            _colorLabelPairCache.Add(entry);
        }

        var newLegend = _colorLabelPairCache.ToArray(_colorLabelPairCache.Count);

        var selection = getSelection();
        // The legend and its selection are set together; the reset flag is cleared so later
        // rebuilds use the saved choice.
        _licenseesSelection.SetLayout(newLegend, selection);
        _resetSelection = false;
        return;
        
        ColorLabelPair[] getSelection()
        {
            // Right after InitOwnership every entry is selected.
            if (_resetSelection) return newLegend;
                            
            // Companies that are missing from the saved map or saved as false are left unselected.
            var savedSelection = _savedCompanySelection.Where(p => p.Value).Select(p => p.Key).ToArray();
            return newLegend.Where(c => savedSelection.Contains(GetCompanyNameReference(c)))
                .ToArray();
        }

        // Returns the asset's list for its top-priority set, but only when that set is marked
        // used.
        LicenseesState getShareFromPrioritySource(LicenseesState[] shares)
        {
            
            var priSet = GetSourceByPriority(shares);
            if (priSet == null)
                return null;
                
            if(!priSet.IsUsed)
                return null;
            
            var set = shares.FirstOrDefault(s => s.MatchesOwnershipSet(priSet.Set));

            //if found, exactly 1 name with found set, with highest priority
            if (set != null) 
                return set;
            
            
            return null;
        }
    }

    /// <summary>
    /// The licensees of the asset from its source of highest priority; null for an asset that
    /// has none or is not in the current ownership data.
    /// </summary>
    public LicenseesState GetAssetState(Hierarchy.AssetData asset)
    {
        // Reads the cache filled by the last legend rebuild.
        return asset != null && _sharesByAssetCache.TryGetValue(asset.Asset, out var state) ? state : null;
    }

    private IEnumerable<LicenseeShareState> OrderedShares(IEnumerable<LicenseeShareState> shares) => shares?.OrderByDescending(s => s.CompanyName) ?? Enumerable.Empty<LicenseeShareState>();
    
    /// <summary>
    /// One pie slice per share in array order, with its company name, share and colour; slice
    /// labels are hidden.
    /// </summary>
    private PieGraphModel GetPlotModel(LicenseeShareState[] shares)
    {
        var pieItems = new PieGraphModel.PieItem[shares.Length];
        
        for (int i = 0; i < shares.Length; i++)
        {
            var share = shares[i];
            pieItems[i] = new PieGraphModel.PieItem(share.CompanyName, share.CompanyShare, share.CompanyColor);
        }
        
        return new PieGraphModel(SerializablePieGraphModel.PieType.Coloured, pieItems) { HideLabels = true };
    }

    private void DirtySelectionControlsInteractivity()
    {
        InputHandler.Instance.CallNextFrameId("OwnershipUi_RefreshSelectionControlsInteractivity", RefreshSelectionControlsInteractivity);
    }

    private void RefreshSelectionControlsInteractivity()
    {
        // Select-none needs at least one chosen item; select-all needs at least one unchosen item.
        _selectNoneButton.interactable = _licenseesSelection.SelectionCount != 0;
        _selectAllButton.interactable = _licenseesSelection.SelectionCount < _licenseesSelection.ItemCount;
        
        RefreshSelectedShares();
    }
    

    /// <summary>
    /// Returns the text after the first newline, such as the name in "10%\nName"; a label without a
    /// newline, like the Unlicensed entry, is returned whole.
    /// </summary>
    private string GetCompanyNameReference(ColorLabelPair colorLabel)
    {
        return colorLabel.Label.Contains('\n') ? colorLabel.Label.Split('\n')[1] : colorLabel.Label;
    }

    /// <summary>
    /// For each asset, picks the first active, used set in priority order that matches one of its
    /// lists. Only that list becomes active, and within it only the shares of selected companies
    /// become active.
    /// </summary>
    private void RefreshSelectedShares()
    {
        if (_sharesByAsset == null)
            return;
        
        //Set active sets for used ownership sets only
        foreach (var shares in _sharesByAsset)
        {
            if (shares.Value == null)
                continue;

            var source = PrioritizedSets.FirstOrDefault(s => s.IsActive && s.IsUsed && shares.Value?.HasAny(l => l.MatchesOwnershipSet(s.Set)) == true);
            
            //update active states
            foreach (var licensee in shares.Value)
            {
                // Every other list of the asset is set inactive, as are all lists when no source
                // was found.
                licensee.IsActive.Value = source != null && licensee.OwnershipSetReference == source.Set;
                
                foreach (var share in licensee.Licensees)
                {
                    share.IsActive.Value = licensee.IsActive && SelectedCompanies.HasContent() 
                        && SelectedCompanies.Contains(share.CompanyName);
                }
            }
        }
    }

    /// <summary>
    /// The first active set in priority order that matches any of the given lists; null when there
    /// are no sets or no lists. With order [B, A] and lists for both, B is returned.
    /// </summary>
    private OwnershipSetState GetSourceByPriority(LicenseesState[] ownerships)
    {
        if (_setItems == null || !ownerships.HasContent())
            return null;
        
        foreach (var ownershipSet in PrioritizedSets)
        {
            if (ownerships.HasAny(o => o.MatchesOwnershipSet(ownershipSet.Set)))
                return ownershipSet;
        }

        return null;
    }

    private void SelectNoneCompanies()
    {
        SetAllCompaniesSelected(false);
    }

    private void SelectAllCompanies()
    {
        SetAllCompaniesSelected(true);
    }

    /// <summary>
    /// Also overwrites every saved entry, so the next legend rebuild keeps the all-or-none choice.
    /// </summary>
    private void SetAllCompaniesSelected(bool selected)
    {
        if (selected)
        {
            _licenseesSelection.SelectAll(true);
        }
        else
        {
            _licenseesSelection.ClearSelection(true);
        }

        foreach (var savedCompany in _savedCompanySelection.Keys.ToArray())
            _savedCompanySelection[savedCompany] = selected;
    }

    private void TryFitOwnershipSetScrollRect()
    {
        if(_setItems == null)
            return;
   
        // Rows counted for the height: at most the cap, at 20 units each, plus the padding and
        // spacing of the vertical layout.
        int maxEntries = Mathf.Min(MaxVisibleOwnershipSetsInLayout, _setItems.Count);
        
        var layout = _setsLayout.GetComponent<VerticalLayoutGroup>();
        var neededHeight = RectTransformExtensions.CalculateLayoutSize(
            layout.padding.top + layout.padding.bottom, layout.spacing, maxEntries, 20f);
        
        var frameLayout = _setsScrollRect.GetComponent<LayoutElement>();
        frameLayout.preferredHeight = neededHeight;
        frameLayout.minHeight = neededHeight;
        
        _setsScrollRect.enabled = maxEntries <= MaxVisibleOwnershipSetsInLayout;
    }

    //Search for first available ownership set which matches the licensee share
    private string GetOwnershipSetName(LicenseesState licensees) => GetOwnershipSetName(_availableOwnershipSets, licensees);
    /// <summary>
    /// Name of the first available set that the list matches; null when the array is null or
    /// nothing matches.
    /// </summary>
    public static string GetOwnershipSetName(OwnershipSet[] availableOwnershipSets, LicenseesState licensees)
    {
        return availableOwnershipSets?.FirstOrDefault(licensees.MatchesOwnershipSet)?.Name;
    }

    /// <summary>
    /// For the Unlicensed entry, lists the assets without a list from an active set. For a company,
    /// lists the assets where it holds a positive share from the top-priority source, highest
    /// first, then a count of assets without a share, then the names of the sets that mention the
    /// company.
    /// </summary>
    private ILabelPair[] TryGetItemTooltip(ColorLabelPair item)
    {
        if (_sharesByAsset == null)
            return null;

        string company = GetCompanyNameReference(item);
        bool isUnlicensed = UnlicensedVersions.HasAny((u) => u == company);

        _tooltipCache.Clear();

        if (isUnlicensed) //show assets without license
        {
            var unlicensedAssetIds = getUnlicensedAssets().ToArray();
            
            _tooltipCache.Add(new LabelContentPair("Assets without ownership", unlicensedAssetIds.Length));
            foreach (var id in unlicensedAssetIds)
                _tooltipCache.Add(new MapObjectLabelPair(id));
          
            return _tooltipCache.ToArray();
            
            IEnumerable<MapObjectIdentifier> getUnlicensedAssets()
            {
                foreach (var pair in _sharesByAsset)
                {
                    // An asset counts as unlicensed when no active set, matched by name, has a
                    // list for it.
                    if(GetShareSetByPioritySource(pair.Value) != null)
                        continue;
            
                    yield return pair.Key;
                }
            }
        }

        _tooltipCache.Add(new ColorLabelPair(company + " shares:\n", _colors.GetCompanyColor(company)));
        _tooltipCache.Add(Separator.Line);

        //Sort by highest share percentage
        
        _sharesCache.Clear();
        foreach (var assetToShare in _sharesByAsset)
            _sharesCache.Add(assetToShare.Key, getShareFromSource(assetToShare.Value));

        
        // Sorted highest first, so the loop below can stop at the first asset with no positive
        // share.
        var sorted = _sharesCache.OrderByDescending(p => p.Value).ToArray();
        
        foreach (var pair in sorted)
        {
            if (pair.Value <= 0)
                break;

            var percentage = pair.Value;
            var percentageText = percentage > 0 ? $"{percentage} %" : "no shares";
            
            _tooltipCache.Add(new LabelContentPair(new MapObjectLabelPair(pair.Key), percentageText));
        }

        // Assets where the share is zero or the company is absent from the top-priority list.
        int allNoShares = sorted.Count(p => p.Value <= 0);
        var assetPluralization = allNoShares == 1 ? "asset" : "assets";
        _tooltipCache.Add(Separator.Line);
        _tooltipCache.Add(new IconLabelPair($"No shares in {allNoShares} {assetPluralization}"));
        _tooltipCache.Add(Separator.Space);
        _tooltipCache.Add(Separator.Space);


        //Show ownership sets assigned to the given company
        string[] relevantSets = _sharesByAsset.Values.Where(s => s != null).SelectMany(s => s)
            .Where(l => l.Licensees.HasAny(s => s.CompanyName == company)).Select(GetOwnershipSetName).Distinct().ToArray();
        
        _tooltipCache.Add(new ColorLabelPair(company + " ownership sets:\n", _colors.GetCompanyColor(company)));
        _tooltipCache.Add(Separator.Line);
        foreach (var setName in relevantSets)
            _tooltipCache.Add(new IconLabelPair(setName));
        
        
        return _tooltipCache.ToArray();

        // Share from the first active set in priority order that has a list for the asset; 0 when
        // the company is absent from that list or no set has a list.
        float getShareFromSource(LicenseesState[] shares)
        {
            foreach (var ownershipSet in PrioritizedSets)
            {
                var licensees = shares?.FirstOrDefault(l => l.MatchesOwnershipSet(ownershipSet.Set));
                if (licensees != null)
                    return licensees.Licensees.FirstOrDefault(l => l.CompanyName == company)?.CompanyShare ?? 0;
            }

            return 0;
        }
    }
    
    /// <summary>
    /// Like GetSourceByPriority, but matches through set names and returns the licensee list
    /// instead of the set state.
    /// </summary>
    private LicenseesState GetShareSetByPioritySource(LicenseesState[] shares)
    {
        if (shares == null) return null;
        foreach (var set in PrioritizedSets)
        {
            var result = shares.FirstOrDefault(l => GetOwnershipSetName(l) == set.Set.Name);
            if (result != null) return result;
        }

        return null;
    }
    
    /// <summary>
    /// Saves the sets in current priority order with their active flags, plus the selected
    /// companies; the sets array is null when there are no sets.
    /// </summary>
    public OwnershipSettings GetCurrentSettings() => new(_setItems?.Select(s => s.GetSettings()).ToArray(), SelectedCompanies);
    
    /// <summary> returns true while settings are waiting for the ownership sets to load </summary>
    private bool HasPendingSettings => _pendingSettings != null;
    /// <summary>
    /// Keeps the settings as pending. Before InitOwnership the sets are unknown, so it stops here
    /// and InitOwnership calls it again; otherwise it applies them a frame later.
    /// </summary>
    public void ApplySettings(OwnershipSettings settings)
    {
        _pendingSettings = settings;
        if (settings == null) return;
        if (_availableOwnershipSets == null) 
            return;
        
        InputHandler.Instance.CallNextFrame(setSettings, 1);
        

        void setSettings()
        {
            if(_pendingSettings == null)
                return;
            
            //Selection update
            if (_pendingSettings.PrioritizedSets.HasContent())
            {
                // Walking the saved order backwards while moving each set to the front restores
                // that order: saved [A, B, C] is handled as C, B, A and ends as A, B, C.
                foreach (var setSettings in _pendingSettings.PrioritizedSets.Reverse())
                {
                    var set = _setItems?.FirstOrDefault(s => s.Set.ContentId == setSettings.SetId);
                    if (set == null)
                        continue;
                    
                    _setItems.MoveToFirst(set); //Update selection priority
                    set.IsActive.Value = setSettings.IsActive;
                }
            }
            else if (!_pendingSettings.SelectedSource.IsNullOrEmpty())
            {
                var backwardsCompabilityFound = false;
                
                // Older settings that name only one source: that set goes first and becomes the
                // only active one.
                var priSet = _setItems?.FirstOrDefault(o => o.Set.Source == _pendingSettings.SelectedSource);
                if (priSet != null)
                {
                    backwardsCompabilityFound = true;
                    _setItems.MoveToFirst(priSet); //Update selection priority
                    foreach (var s in _setItems)
                        s.IsActive.Value = s == priSet;
                }

                Debug.Log($"Trying to applying backwards compability: source: {_pendingSettings.SelectedSource}, success: {backwardsCompabilityFound}");
            }
            
            //company selection update
            ColorLabelPair[] newSelection = getSelection().ToArray();
            
            //Apply selection
            _licenseesSelection.SetSelected(newSelection);
            
            //Update selection buttons
            foreach (var company in _licenseesSelection.LayoutItems)
            {
                // Saved choices are updated for every legend entry, so later rebuilds keep this
                // selection.
                var n = GetCompanyNameReference(company);
                var selected = _pendingSettings.SelectedCompanies.Contains(n);
                _savedCompanySelection[n] = selected;
            }

            _resetSelection = false;
            // Clearing the pending settings makes HasPendingSettings false for the next
            // InitOwnership.
            _pendingSettings = null;
        }

        IEnumerable<ColorLabelPair> getSelection()
        {
            foreach (var colorLabelPair in _licenseesSelection.LayoutItems)
            {
                if (_pendingSettings.SelectedCompanies?.Contains(GetCompanyNameReference(colorLabelPair)) == true)
                    yield return colorLabelPair;
            }
        }
    }
    
    /// <summary>
    /// Drops the ownership data, so the refresh and tooltip methods return early until
    /// InitOwnership runs again.
    /// </summary>
    public void Clear()
    {
        _sharesByAsset = null;
        _setItems = null;
        _setsLayout.Clear();
        _saveSelection = false;
        _licenseesSelection.Clear();
    }
}
}
