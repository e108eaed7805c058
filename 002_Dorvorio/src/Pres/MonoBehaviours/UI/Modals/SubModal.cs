/*
 * A lightweight modal shown and hidden through a fader, closed by its close button or by a click
 * on the dimmed overlay outside the panel. Listener wiring and theming happen lazily on the first
 * Open, Close or SetOpen call, and _baseInited keeps repeated calls from adding anything.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
public class SubModal : MonoBehaviour
{
    [SerializeField]
    private FadeableElement _fader;

    [SerializeField]
    private Image _overlayBg;
    [SerializeField]
    private Image _modalBg;
    [SerializeField]
    private TMP_Text _header;
    [SerializeField]
    private Button _closeButton;

    private bool _baseInited;

    private void BaseInit()
    {
        if (_baseInited) return;
        _baseInited = true;
        
        _overlayBg.EnsureComponent<EventTrigger>()
            .SetTriggerEvent(EventTriggerType.PointerClick, TryClose);
        _closeButton.onClick.AddListener(Close);
        
        SetTheme(ApplicationSettings.Theme.UiStyle);
    }
    public void SetTheme(IUiStyle style)
    {
        _overlayBg.color = style.UiMedium.Alpha(.5f);
        _modalBg.color = style.UiLight;
        
        _header.StyleText();
        _closeButton.StyleButton(style, SelectableStyle.Icon, true);
    }
    private void TryClose()
    {
        // Overlay clicks that fall inside the panel's rect are ignored; only clicks outside it
        // close the sub-modal.
        if (_modalBg.rectTransform.IntersectsPointer()) return;
        Close();
    }

    public void Open() => SetOpen(true);
    public void Close() => SetOpen(false);
    public void SetOpen(bool isOpen)
    {
        BaseInit();
        _fader.SetVisible(isOpen);
    }
}
}
