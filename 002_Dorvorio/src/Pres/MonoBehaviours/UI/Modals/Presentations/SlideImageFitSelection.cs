/*
 * Builds a selection list of image-fit settings from items placed ahead of time in the scene
 * rather than spawned ones, reusing AbstractListSelectionInput's selection logic with empty init
 * and theme hooks.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
public class SlideImageFitSelection : AbstractListSelectionInput<ImageFitSetting, SlideImageFitUiItem>
{
    [SerializeField]
    private SlideImageFitUiItem[] _fixedLayout;

    public void SetLayout(ImageFitSetting[] settings)
    {
        InitLayout(settings);
    }
    protected override void BaseInit2()
    {
    }

    protected override void SetTheme2(IUiStyle style)
    {
    }

    protected override SlideImageFitUiItem GetAndInitUiItem(ImageFitSetting item)
    {
        // The setting's integer value indexes _fixedLayout directly, so the array needs an item
        // for every value passed in; a value of 2 uses the third item.
        int i = (int)item;
        return _fixedLayout[i].Init(item);
    }
}
}
