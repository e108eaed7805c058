/*
 * Displays a user-chosen logo in a widget whose size follows the user's Small, Medium or Large
 * preference. InitWidget loads the saved sprite, applies the preferred size, and re-applies it
 * each time the widget opens, so a preference changed while closed takes effect on reopening.
 * SetSize maps the preference to a width and fits the widget, its inner container and the image
 * around it.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
    public class LogoWidget : UiWidget
    {
        [SerializeField] private ImageFitter _imageFitter;
        [SerializeField] private RectTransform _imagecontainer;
        [SerializeField] private RectTransform _grabbable;

        protected override bool HasSettings => true;

        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        protected override RectTransform[] GrabbableSurfaces => new[] {_grabbable};
        private float Padding => 5;

        /// <summary>
        /// Each access builds a new dictionary; a Size value missing from it makes SetSize throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<Core.Utils.Size, float> Sizes => new Dictionary<Core.Utils.Size, float>
        {
            { Core.Utils.Size.Small, 100f },
            { Core.Utils.Size.Medium, 180f },
            { Core.Utils.Size.Large, 240f },
        };

        protected override UiWidget InitWidget()
        {
            SetImage(ApplicationSettings.UserPreferences.LoadLogoWidget());
            RefreshSizeFromPrefs();
            OnOpen += RefreshSizeFromPrefs;
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
        }

        public void SetImage(Sprite sprite)
        {
            _imageFitter.Sprite = sprite;
            // The size comes from the stored preference, not from the size currently shown.
            SetSize(ApplicationSettings.UserPreferences.LogoWidgetSize);
        }

        public void RefreshSizeFromPrefs()
        {
            SetSize(ApplicationSettings.UserPreferences.LogoWidgetSize);
        }

        public void SetSize(Core.Utils.Size size)
        {
            float logoWidth = Sizes[size];
            _imageFitter.Width = logoWidth;
            // The widget gets the image's aspect scaled to the width plus 5 padding on each side;
            // for example an AspectByWidth of (1, 0.5) at Medium gives (180, 90) + (10, 10) =
            // (190, 100).
            RectTr.sizeDelta = _imageFitter.AspectByWidth * logoWidth + (Vector2.one * Padding * 2);
            _imagecontainer.Stretch();
            // The container fills the widget inset by the padding, and the image then fills the
            // container.
            _imagecontainer.SetOffset(Padding);
            _imageFitter.Image.RectTr().Stretch();
            DirtyKeepInBounds();
        }    
    }
}
