/*
 * One selectable image-fit option: a button that raises OnClicked and a fading selected indicator.
 * It also exposes public screen, image fitter and margin references so other code can lay out the
 * preview. Init may be called many times, but only the first call wires the button.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
public class SlideImageFitUiItem : MonoBehaviour, IListItemSelectable
{
    private RectTransform _rectTr;
    public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

    [Space]
    [SerializeField]
    private FadeableElement _selectedIndicator;

    [Space]
    [SerializeField]
    private TMP_Text _label;
    [SerializeField]
    private Button _button;
    
    [Space]
    public RectTransform Screen;
    
    [SerializeField]
    private Image _screenBg;
    public ImageFitter Image;
    
    [Space]
    public RectTransform MarginContainer;
    
    private ImageFitSetting _fitSetting;
    
    private bool _baseInited;
    private void BaseInit()
    {
        if (_baseInited) return;
        
        _baseInited = true;

        // The lambda reads OnClicked at click time, so the selection can assign or replace the
        // handler after Init.
        _button.onClick.AddListener(() =>
        {
            OnClicked?.Invoke();
        });
    }

    public System.Action OnClicked { get; set; }
    
    public SlideImageFitUiItem Init(ImageFitSetting fitSetting)
    {
        BaseInit();
        _fitSetting = fitSetting;
        return this;
    }

    public void SetTheme(IUiStyle style)
    {
        _selectedIndicator.GetComponent<Image>().color = style.UiActivePrimary;
        _screenBg.color = style.UiDark;
    }

    public void SetSelectedVisuals(bool isSelected)
    {
        _selectedIndicator.SetVisible(isSelected);
    }
}
}
