/*
 * Lists the presentations held by PresentationManager as pooled PresentationPreviewUi rows, with a
 * text filter, a sort dropdown, a loading bar and an error message. Opening the modal clears the
 * search, builds rows from what the manager already holds and then starts a cloud load. When
 * loading finishes or the collection changes, SetPresentationsPreview returns every row to the
 * pool and rebuilds them. After each rebuild, the current search text hides rows that do not
 * match, and the current sort type reorders the rows as siblings, which sets their on-screen
 * order. Closing returns slide rows to their pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
public class PresentationsModal : ModalBase
{
    
    [Header("Presentations")]
    [SerializeField]
    private InputField _searchInput;
    [SerializeField]
    private Button _clearSearchButton;
    [SerializeField]
    private LabeledElement _sortDropdown;
    [SerializeField]
    private UIManagerProgressBarLoop _loadingBar;
    [SerializeField]
    private TMP_Text _errorText;

    [SerializeField]
    private ScrollRect _presentationsScrollRect;
    
    [Header("Slides list")]
    [SerializeField]
    private ScrollRect _slidesScrollRect;
    
    [Header("Prefabs")]
    [SerializeField]
    private PresentationPreviewUi _presPreviewPrefab;
    [SerializeField]
    private SlideUiPrefab _slidePreviewPrefab;
    
    /// <summary>
    /// Maps each shown presentation to its row; Dictionary.Add throws if the same presentation
    /// instance appears twice in one rebuild.
    /// </summary>
    private Dictionary<Presentation, PresentationPreviewUi> _activePresentationUi = new();
    private readonly List<SlideUiPrefab> _activeUiSlides = new();
    
    /// <summary>
    /// Init overwrites this with Name.
    /// </summary>
    private PresentationSortType _sortType = PresentationSortType.DateEdited;

    public override string ModalHeader => "Presentations";
    public override Vector2 ModalSize => new(600, 600);
    private RectTransform PresPreviewContainer => _presentationsScrollRect.content;
    private RectTransform SlidesContainer => _slidesScrollRect.content;

    private Pool<PresentationPreviewUi> _presPreviewPool;
    /// <summary>
    /// Created on first use. New rows are instantiated under the list content and get their
    /// one-time Init. Returned rows are hidden and unbound through Clear. The Get callback does
    /// nothing, so callers activate rows themselves.
    /// </summary>
    private Pool<PresentationPreviewUi> PresPreviewPool => _presPreviewPool ??= new Pool<PresentationPreviewUi>(() => Instantiate(_presPreviewPrefab, PresPreviewContainer).Init(), _ => {}, p =>
    {
        p.gameObject.SetActive(false);
        p.Clear();
    });
    
    private Pool<SlideUiPrefab> _slideUiPool;
    private Pool<SlideUiPrefab> SlideUiPool => _slideUiPool ??= new Pool<SlideUiPrefab>(() => Instantiate(_slidePreviewPrefab, SlidesContainer), _ => {}, s => s.gameObject.SetActive(false));
    
    private PresentationManager PresMan => PresentationManager.Instance;

    public override void Init()
    {
        _searchInput.onValueChanged.AddListener(Search);
        _clearSearchButton.onClick.AddListener(ClearSearch);

        // The dropdown index is cast straight to PresentationSortType, so these labels must stay
        // in the enum's declared order.
        _sortDropdown.DropdownTmp.SetOptions(new[] { "Name", "Last edited", "Time created", "Created by" });
        _sortDropdown.DropdownTmp.onValueChanged.AddListener(index => SetSorting((PresentationSortType)index));
        SetSorting(PresentationSortType.Name);

        // Entering or leaving the loading state toggles the bar and hides any earlier error. A
        // failed load shows the error text, which stays visible until the next loading change.
        PresMan.IsLoading.OnChanged += SetIsLoading;
        PresMan.OnLoadingFailed += SetErrorMessageActive;
        
        IsOpen.OnChanged += isOpen =>
        {
            if (isOpen)
            {
                ClearSearch();
                SetPresentationsPreview();
                // The cloud load may finish later; its OnLoadedPresentations event then rebuilds
                // the rows again.
                PresMan.LoadPresentationsFromCloud();
            }
            else
            {
                Clear();
            }
        };
        
        PresMan.OnLoadedPresentations += SetPresentationsPreview;
        PresMan.OnPresentationsCollectionChanged += SetPresentationsPreview;
    }

    public void SetPresentationsPreview()
    {
        var loadedPresentations = PresMan.GetAll();
        
        foreach (var pui in _activePresentationUi.Values)
            PresPreviewPool.Return(pui);
        _activePresentationUi.Clear();
        
        // With nothing loaded, every row has already been returned, so only the search and order
        // refresh run.
        if (loadedPresentations == null || !loadedPresentations.Any())
        {
            RefreshSearchAndOrder();
            return;
        }

        // This order only decides which pooled row each presentation gets; the on-screen order
        // comes from RefreshSearchAndOrder below.
        foreach (var p in loadedPresentations.OrderBy(p => p.AuditInfo.DateUpdated))
        {
            var newUi = PresPreviewPool.Get();
            newUi.InitPreview(p);
            newUi.gameObject.SetActive(true);
            
            _activePresentationUi.Add(p, newUi);
        }

        RefreshSearchAndOrder();
    }

    public override void SetTheme(IUiStyle style)
    {
        _searchInput.StyleInputField(style);
        _clearSearchButton.SetSelectableColors(SelectableStyle.Icon);
        _sortDropdown.SetTheme(style, DropdownStyle.Secondary);

        _loadingBar.StyleProgressBarSubtile(style);
        _errorText.StyleText();
        
        _presentationsScrollRect.StyleScrollRect(style);
        
        // Passing true includes inactive children, so hidden pooled rows are themed too and look
        // right when reused.
        PresPreviewContainer.GetComponentsInChildren<PresentationPreviewUi>(true)
            .ForEach(p => p.SetTheme(style));
    }

    private void RefreshSearchAndOrder()
    {
        RefreshSearch();
        RefreshOrdering();
    }
    
    private void ClearSearch()
    {
        _searchInput.text = string.Empty;
        // Search is called directly so the filter runs even when the text was already empty and
        // setting it raised no change event.
        Search(string.Empty);
    }

    private void RefreshSearch()
    {
        Search(_searchInput.text);
    }
    /// <summary>
    /// Hides rows using a case-insensitive substring match against the presentation name, its
    /// creator and every slide name. A null, empty or whitespace-only query shows every row. For
    /// example, "plan" keeps a presentation whose second slide is named "Q2 Planning".
    /// </summary>
    private void Search(string searchInput)
    {
        string searchLow = searchInput.ToLower();

        bool Match(Presentation presentation)
        {
            if (searchInput.IsNullOrWhitespace()) return true;
            
            // Union also drops duplicate strings, so a name repeated across slides is checked only
            // once.
            return MatchAnyText(new[] { presentation.Name, presentation.AuditInfo.CreatedBy }.Union(presentation.Slides.Select(s => s.Name)));
        }
        bool MatchAnyText(IEnumerable<string> text)
        {
            foreach (var t in text)
            {
                if (!t.IsNullOrWhitespace() && t.ToLower().Contains(searchLow)) return true;
            }

            return false;
        }
        foreach (var p in _activePresentationUi)
        {
            p.Value.gameObject.SetActive(Match(p.Key));
        }
    }

    private void RefreshOrdering()
    {
        SetSorting(_sortType);
    }

    /// <summary>
    /// Rows move to the end one at a time in sorted order, so after the loop the sibling order
    /// equals the sort order, hidden rows included. Dates become round-trip "o" strings so that
    /// every case yields a string key for a single OrderBy. An unknown sort type throws.
    /// </summary>
    private void SetSorting(PresentationSortType sortType)
    {
        // Order activePresentationUi and set sibling idx
        _sortType = sortType;
        foreach (var p in _activePresentationUi
            .OrderBy(p => sortType switch
            {
                PresentationSortType.Name => p.Key.Name,
                PresentationSortType.DateEdited => p.Key.AuditInfo.DateUpdated.ToString("o"),
                PresentationSortType.DateCreated => p.Key.AuditInfo.DateCreated.ToString("o"),
                PresentationSortType.Author => p.Key.AuditInfo.CreatedBy,
                _ => throw new ArgumentOutOfRangeException(nameof(sortType), sortType, null)
            })
            .Select(p => p.Value))
            p.transform.SetAsLastSibling();
    }
    
    
    private void SetErrorMessageActive()
    {
        _errorText.gameObject.SetActive(true);
    }

    private void SetIsLoading(bool isLoading)
    {
        _loadingBar.gameObject.SetActive(isLoading);
        _errorText.gameObject.SetActive(false);
    }
    /// <summary>
    /// Only slide rows go back to their pool here; presentation rows stay until the next rebuild.
    /// </summary>
    private void Clear()
    {
        _activeUiSlides.ReturnToPoolAndClear(SlideUiPool);
    }
}
}
