/*
 * Displays one presentation as a clickable row in the presentations list, with the first slide's
 * thumbnail, name, audit text, slide count, a permission visualizer and an active marker. Init
 * wires the buttons and popup triggers once per instance. InitPreview then binds a presentation
 * and subscribes SyncUi to its OnAnyChange, so the row redraws whenever that presentation changes.
 * Clear removes that subscription, which lets a pooled row be rebound to another presentation.
 * Clicking activates the presentation through PresentationManager, the share trigger opens the
 * share popup, the options trigger opens a delete menu, and hovering scales the thumbnail.
 */
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
public class PresentationPreviewUi : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform _rectTr;
    /// <summary>
    /// Looked up on first access and then cached; EnsureComponent supplies the RectTransform on
    /// this object.
    /// </summary>
    public RectTransform RectTr => _rectTr ??= gameObject.EnsureComponent<RectTransform>();
    [SerializeField]
    private Button _activateButton;
    [SerializeField]
    private Image _bg;
    [SerializeField]
    private Image _activeIndicator;
    
    [SerializeField]
    private Image _previewImage;
    [SerializeField]
    private TMP_Text _nameText;
    [SerializeField]
    private Image _shareIndicator;

    [Space]
    [SerializeField]
    private Button _shareOptionsButton;
    [SerializeField]
    private EventTrigger _shareOptionsTrigger;
    [SerializeField]
    private TMP_Text _auditText;
    [SerializeField]
    private Image _slidesIcon;
    [SerializeField]
    private TMP_Text _slidesCountText;

    [Space]
    [SerializeField]
    private Button _optionsButton;
    [SerializeField]
    private EventTrigger _optionsTrigger;
    [SerializeField]
    private PermissionVisualizer _permissionVisualizer;
    
    [Header("Sprites")]
    [SerializeField]
    private Sprite _pdfSprite;
    [SerializeField]
    private Sprite _imagesSprite;
    [SerializeField]
    private Sprite _deleteSprite;
    
    /// <summary>
    /// Presentation currently shown by this row; it is null until the first InitPreview, so SyncUi,
    /// ShareClicked and UpdateActiveIndicator check it first.
    /// </summary>
    private Presentation _presentation;
    
    private PresentationManager PresMan => PresentationManager.Instance;
    private OptionsPopup OptionsPopup => UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
    private SharePopup SharePopup => UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<SharePopup>();
    
    /// <summary>
    /// Rebuilt on each options click, so the menu reflects whatever permissions are loaded at that
    /// moment.
    /// </summary>
    private IMenuRow[] _options;

    private bool _isActive;

    /// <summary>
    /// Runs once per instance; PresentationsModal's pool factory calls it right after Instantiate.
    /// Because the triggers are registered here and not in InitPreview, rebinding a row adds no
    /// duplicate listeners. It returns this so the call chains onto Instantiate.
    /// </summary>
    public PresentationPreviewUi Init()
    {
        _activateButton.onClick.AddListener(OnClick);
        SharePopup.AddTrigger(_shareOptionsTrigger, ShareClicked);
        OptionsPopup.AddTrigger(_optionsTrigger, OptionsClicked);

        // The marker depends on the manager's state as well as on the bound presentation, so it
        // also refreshes whenever the active presentation changes.
        PresMan.ActivePresentation.OnChanged += _ => UpdateActiveIndicator();
        UpdateActiveIndicator();
        SetTheme(ApplicationSettings.Theme.UiStyle);
        return this;
    }

    public void InitPreview(Presentation presentation)
    {
        // Unsubscribes from the previously bound presentation first; without this, a reused row
        // would keep redrawing on the old presentation's changes.
        Clear();
        
        _presentation = presentation;
        _presentation.OnAnyChange += SyncUi;
        
        SyncUi();
        
        _nameText.gameObject.SetActive(false); // Force update content size
        _nameText.gameObject.SetActive(true);
    }
    public void SetTheme(IUiStyle style)
    {
        _activateButton.SetSelectableColorsCustom(style.Button.Alpha(.5f), style.UiActiveSecondary.Alpha(.5f), style.UiActivePrimary.Alpha(.5f));
        
        _optionsButton.StyleSelectable(style, DropdownStyle.Regular);
        _shareIndicator.color = style.IconColor;
        _shareOptionsButton.StyleSelectable(style, DropdownStyle.Regular);
        
        _nameText.StyleText(TextType.Menu);
        _auditText.StyleText(TextType.Menu);
        _slidesCountText.StyleText(TextType.Menu);

        _activeIndicator.color = style.UiActivePrimary.Alpha(.5f);
        
        foreach (var t in new[] { _nameText, _auditText })
            t.StyleTextKeepSize();
    }

    private void SyncUi()
    {
        if (_presentation == null) return;

        // The null-conditional covers a presentation with no slides: the whole chain yields null
        // and the image gets no sprite.
        _previewImage.sprite = _presentation.Slides.FirstOrDefault()?.Thumbnail.GetSprite();
        _previewImage.SetAspectRatio(AspectRatioFitter.AspectMode.HeightControlsWidth);
        
        _nameText.text = _presentation.Name;
        _auditText.text = _presentation.AuditInfo.ToString();
        _slidesCountText.text = $"{_presentation.SlideCount} slides";
        
        UpdateActiveIndicator();
        SetShareIndicator(_presentation);
    }

    private void OnClick()
    {
        PresMan.ActivatePresentation(_presentation);
    }
    
    private void ShareClicked()
    {
        if (_presentation == null) return;
        SharePopup.Clear();
        // Hands the presentation's own permission loader to the popup; when permissions have not
        // loaded yet, the share level passed is 0.
        SharePopup.InitPermissions(_presentation.PermissionLoader, _presentation.Name, _presentation.ContentId, _presentation.PermissionLoader.Permissions?.ShareLevel ?? 0);
    }
    private void OptionsClicked()
    {
        // With permissions not yet loaded the user is treated as non-admin.
        if (_presentation.PermissionLoader.Permissions?.IsAdmin == true)
        {
            // Admins get a single row whose action asks for confirmation through the main canvas's
            // delete warning, anchored to this row.
            _options = new IMenuRow[]
            {
                new LabeledAction("Delete presentation", _deleteSprite, () =>
                {
                    // Copied into a local so the confirmed deletion targets the presentation the
                    // menu was opened for, even if InitPreview rebinds this pooled row before the
                    // user confirms.
                    var presentation = _presentation;
                    UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(RectTr, (() =>
                    {
                        PresMan.DeletePresentation(presentation);
                    }));
                })
            };
        } else {
            // Everyone else gets a note row with no action in place of the delete entry.
            _options = new IMenuRow[]
            {
                new MenuRowText("Only admin can delete", MenuRowTextType.Note)
            };
        }

        OptionsPopup.Init(_options, Core.Utils.Alignment.Right, 130);
    }

    private void SetShareIndicator(IPermissionObject permissions)
    {
        _permissionVisualizer.Init(permissions);
    }

    private void UpdateActiveIndicator()
    {
        // True only when a presentation is bound and it is the same instance as the manager's
        // CurrentActive, so an unbound row never shows the marker.
        _isActive = _presentation != null && _presentation == PresMan.CurrentActive;
        _activeIndicator.gameObject.SetActive(_isActive);
    }

    /// <summary>
    /// Kept so that the next hover change can stop the running scale animation before it starts a
    /// new one.
    /// </summary>
    private Tween _imagePopTween;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        SetImageHovered(true);
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        SetImageHovered(false);
    }

    private void SetImageHovered(bool hovered)
    {
        // Kill(false) stops the old tween where it is without jumping to its end value, so the new
        // tween starts from the current scale. For example, leaving halfway at 1.05 animates from
        // 1.05 down to 1 over 0.2 seconds.
        _imagePopTween?.Kill(false);
        _imagePopTween = _previewImage.transform.DOScale(Vector3.one * (hovered ? 1.1f : 1), 0.2f);
    }

    /// <summary>
    /// Only detaches SyncUi from the bound presentation; the pool calls it when a row is returned,
    /// and InitPreview calls it before rebinding.
    /// </summary>
    public void Clear()
    {
        if (_presentation != null) _presentation.OnAnyChange -= SyncUi;
    }
}
}
