/*
 * Shows one application as a row that can be rearranged, with its priority, ID, region, PL, map
 * object link, and drawers of participant and prospect rows taken from shared pools. BaseInit runs
 * once per instance to store the pools and set up the drawers and theme. Init can then be called
 * again and again to bind an ApplicationData, moving the event subscriptions from the previous
 * one. Prospect rows are rebuilt whenever the bound application's prospect loading ends, while
 * participant rows are rebuilt only on Init. Priority is not kept by the row: it comes from the
 * row's position among active sibling previews and is written back to the data.
 */
using System.Collections.Generic;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.NOD.Applications;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  public class ApaApplicationPreview : MonoBehaviour, IRearrangableItem {
    private RectTransform _rectTr;
    public RectTransform RectTr => 
      _rectTr ?? (_rectTr = GetComponent<RectTransform>());

    [SerializeField] private Image _bg;

    [SerializeField] private DragHandler _rearrangeHandler;
    
    // Priority
    [SerializeField] private TMP_Text _priorityText;
    [SerializeField] private Button _priorityUpButton;
    [SerializeField] private Button _priorityDownButton;
    public Button MoveUpButton => _priorityUpButton;
    public Button MoveDownButton => _priorityDownButton;
    public DragHandler DragHandler => _rearrangeHandler;
    
    // Info
    [SerializeField] private TMP_Text _applicationIdText;
    [SerializeField] private TMP_Text _regionText;
    [SerializeField] private TMP_Text _plText;
    [SerializeField] private MapObjectIdentifierButton _mapObjectRefUi;

    // Participants
    [Space] 
    [SerializeField] private PlainDrawerRect _participantsDrawer;

    // Prospects
    [SerializeField] private PlainDrawerRect _prospectsDrawer;
    
    private Pool<ApaParticipantPreview> _participantPreviewPool;
    private Pool<ApaProspectPreview> _prospectPreviewPool;
    /// <summary>
    /// Rows currently taken from the pools. They are handed back before each rebuild and on
    /// pooling, so rebuilds replace rows instead of stacking them.
    /// </summary>
    private readonly List<ApaParticipantPreview> _activeParticipantItems = new();
    private readonly List<ApaProspectPreview> _activeProspectItems = new();

    /// <summary>
    /// Must run before Init, which relies on the pools and drawers being set. It returns this so it
    /// can be chained.
    /// </summary>
    public ApaApplicationPreview BaseInit(Pool<ApaParticipantPreview> participantPool, Pool<ApaProspectPreview> prospectPool) {
      _participantPreviewPool = participantPool;
      _prospectPreviewPool = prospectPool;
      
      _participantsDrawer.Init(DataType.Contract.Sprite(), "Participants", true);
      _prospectsDrawer.Init(DataType.Prospect.Sprite(), "Prospects", true);

      // Styles the row with the current theme when it is set up.
      SetTheme(ApplicationSettings.Theme.UiStyle);
      return this;
    }
    
    private ApaModel.ApplicationData _application;
    
    public void Init(ApaModel.ApplicationData application) {
      
      // Unhooks the previously bound application, so a reused row stops reacting to that
      // application's loading and error changes.
      if (_application != null) {
        _application.IsLoadingProspects.OnChanged -= _prospectsDrawer.SetIsLoading;
        _application.HasProspectsError.OnChanged -= SetHasProspectsError;
        _application.IsLoadingProspects.OnFalse -= RefreshProspectLayout;
      }
      
      if (application != null) {
        application.IsLoadingProspects.OnChanged += _prospectsDrawer.SetIsLoading;
        application.HasProspectsError.OnChanged += SetHasProspectsError;
        application.IsLoadingProspects.OnFalse += RefreshProspectLayout;
      
        // The subscriptions only report later changes, so the current loading and error state is
        // pushed once by hand.
        _prospectsDrawer.SetIsLoading(application.IsLoadingProspects);
        SetHasProspectsError(application.HasProspectsError);
      }
      
      _application = application;
      
      _mapObjectRefUi.Init(application.MapObjectId, false);
      
      // Empty values show the placeholder at half alpha in italics. Real values are shown opaque
      // and upright.
      void AssignNullableValue(TMP_Text textEl, string text, string placeholderText) {
        var hasData = !text.IsNullOrEmpty();
        textEl.text = hasData ? text : placeholderText;
        textEl.SetAlpha(hasData ? 1f : .5f);
        textEl.fontStyle = hasData ? FontStyles.Normal : FontStyles.Italic;
      }

      AssignNullableValue(_applicationIdText, application.ApplicationId, "Application ID");
      AssignNullableValue(_regionText, application.Region, "Region");
      // A blank Pl gives an empty string with an empty placeholder, so the field shows nothing.
      // Otherwise a Pl of "5" becomes "PL 5".
      AssignNullableValue(_plText, application.Pl.IsNullOrEmpty() ? string.Empty : "PL " + application.Pl, string.Empty);
      
      RefreshPriority();
      RefreshParticipantLayout();
      RefreshProspectLayout();
    }
    
    public void SetTheme(IUiStyle style) {
      _bg.color = style.UiLight;
      
      _priorityText.StyleText();
      _priorityUpButton.StyleButton(style);
      _priorityDownButton.StyleButton(style);
      
      // The KeepAlpha variant is used for the three fields whose alpha Init varies, so theming
      // keeps the faded placeholder look.
      _applicationIdText.StyleTextKeepAlpha(TextType.Regular);
      _regionText.StyleTextKeepAlpha(TextType.Regular);
      _plText.StyleTextKeepAlpha(TextType.Regular);

      _participantsDrawer.SetTheme(style);
      _prospectsDrawer.SetTheme(style);
      
      // Rows already on screen are restyled as well.
      foreach (var t in _activeParticipantItems) t.SetTheme(style);
      foreach (var t in _activeProspectItems) t.SetTheme(style);
    }
    
    // --------------------------------------------------------------
    // Refreshing
    // --------------------------------------------------------------
    
    private void RefreshParticipantLayout() {
      // Hands back the previous rows first, so repeated refreshes rebuild the list instead of
      // appending to it.
      _activeParticipantItems.ReturnToPoolAndClear(_participantPreviewPool);
      
      var isPopulated = _application.Participants.HasContent();
      
      // Null participants count as 0 and give "Participants (0)". With three entries the label
      // reads "Participants (3)".
      _participantsDrawer.SetLabel("Participants (" + (_application.Participants?.Length ?? 0) + ")");
      _participantsDrawer.SetToggleButtonInteraction(isPopulated);
      
      // An empty list disables the toggle and forces the drawer shut, so it cannot stay open on
      // nothing.
      if (!isPopulated) _participantsDrawer.SetOpen(false);
      
      if (isPopulated) {
        foreach (var participantData in _application.Participants) {
          var part = _participantPreviewPool.Get();
          _activeParticipantItems.Add(part);
          
          part.Init(participantData);
          // Each row is reparented into the drawer and moved to the end, so rows appear in array
          // order.
          part.RectTr.SetParent(_participantsDrawer.Layout);
          part.RectTr.SetAsLastSibling();
          part.gameObject.SetActive(true);
        }
      }
    }
    
    /// <summary>
    /// Init also subscribes this to IsLoadingProspects.OnFalse, so it runs again each time the
    /// application's prospect request finishes.
    /// </summary>
    private void RefreshProspectLayout() {
      _activeProspectItems.ReturnToPoolAndClear(_prospectPreviewPool);

      var isPopulated = _application.HasProspects;
      
      _prospectsDrawer.SetLabel("Prospects (" + (_application.Prospects?.Length ?? 0) + ")");
      _prospectsDrawer.SetToggleButtonInteraction(isPopulated);
      
      if (!isPopulated) _prospectsDrawer.SetOpen(false);
      
      if (isPopulated) {
        foreach (var prospectData in _application.Prospects) {
          var prospect = _prospectPreviewPool.Get();
          _activeProspectItems.Add(prospect);
          
          prospect.Init(prospectData);
          prospect.RectTr.SetParent(_prospectsDrawer.Layout);
          prospect.RectTr.SetAsLastSibling();
          prospect.gameObject.SetActive(true);
        }
      }
    }
    
    public void RefreshPriority() {
      int GetPriority() {
        var priority = 1;
        // Counts from 1 over the active previews in the parent's hierarchy, in
        // GetComponentsInChildren order, so the third active preview gets 3. A preview not found
        // in that list, such as an inactive one, gets the count plus one.
        foreach (var prev in RectTr.parent.GetComponentsInChildren<ApaApplicationPreview>(false)) {
          if (prev == this) return priority;
          priority++;
        }
        return priority;
      }

      // Written back to the data so the model's priority follows the order on screen.
      _application.Priority = GetPriority();
      _priorityText.text = $"{_application.Priority}";
    }
    
    public void SetIsGrabbedVisuals(bool isGrabbed) { }
    
    private void SetHasProspectsError(bool hasError) 
      => _prospectsDrawer.SetError(hasError, "Failed loading prospects. \nPlease contact support");
    
    // --------------------------------------------------------------
    // Pool
    // --------------------------------------------------------------
    
    public void OnReturnedToPool() {
      // Hands all participant and prospect rows back to their pools and empties the tracking
      // lists.
      _activeParticipantItems.ReturnToPoolAndClear(_participantPreviewPool);
      _activeProspectItems.ReturnToPoolAndClear(_prospectPreviewPool);
    }
    
    public ApaApplicationPreview OnPooled() {
      // A row fresh from the pool is cleared the same way as a returned one, then returned for
      // chaining.
      OnReturnedToPool();
      return this;
    }
  }
}
