/*
 * Keeps a slide's background image reference and its fit setting, and raises OnAnyChange when
 * either changes. The constructor applies the given state, creates the ImageReference from its id,
 * then subscribes to reference and fit changes. ChangeTo accepts any ISlideGraphicsOverlay,
 * including the nested State, so a slide can reload overlay values without replacing this object.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using System;
using Dorvorio.Core.Watchables;
using UnityEngine.Networking;
using UnityEngine;

namespace Dorvorio.Pres.Presentations
{
    public class SlideGraphicsOverlay : ISlideGraphicsOverlay
    {
        public struct State : ISlideGraphicsOverlay
        {
            public Guid BackgroundImageReferenceId { get; set; }
            public ImageFitSetting BackgroundImageFit { get; set; }
        }
        #region Properties

        /// <summary>
        /// Kept in step with BackgroundImage through its OnReferenceChanged callback.
        /// </summary>
        public Guid BackgroundImageReferenceId { get; private set; }
        public readonly ImageReference BackgroundImage;
        public readonly SWatchable<ImageFitSetting> WBackgroundImageFit = new SWatchable<ImageFitSetting>();

        public ImageFitSetting BackgroundImageFit
        {
            get => WBackgroundImageFit.Value;
            set => WBackgroundImageFit.Value = value;
        }

        #endregion

        #region Hooks

        public Action OnAnyChange;

        #endregion

        #region Constructors 

        public SlideGraphicsOverlay() : this(new State()) { }


        public SlideGraphicsOverlay(ISlideGraphicsOverlay state)
        {
            // In the constructor BackgroundImage is still null here, so the ?. in ChangeTo skips
            // AssignId; the id is then passed to the ImageReference constructor on the next line.
            ChangeTo(state);
            BackgroundImage = new ImageReference(state.BackgroundImageReferenceId);
            BackgroundImage.OnReferenceChanged += id =>
            {
                BackgroundImageReferenceId = id;
                OnAnyChange?.Invoke();
            };            

            // Subscribed after ChangeTo, so the initial fit assignment raises no OnAnyChange.
            WBackgroundImageFit.OnValueChanged += () =>
            {
                OnAnyChange?.Invoke();
            };
        }

        #endregion

        #region Getters

        public bool HasOverlayGraphics => BackgroundImage.HasValidId;

        #endregion

        #region Methods

        public void ChangeTo(ISlideGraphicsOverlay state)
        {
            BackgroundImageReferenceId = state != null ? state.BackgroundImageReferenceId : Guid.Empty;
            BackgroundImage?.AssignId(BackgroundImageReferenceId);
            // A null state gives fit value 0 of the enum.
            BackgroundImageFit = (ImageFitSetting) (state != null ? state.BackgroundImageFit : 0);
        }

        public static bool HasImageExtension(string extension)
        {
            // Lowercases and then matches substrings, so ".PNG", "jpeg" and any string containing
            // "jpg" all return true.
            var ext = extension.ToLower();
            return ext.Contains("png") || ext.Contains("jpg") || ext.Contains("jpeg");
        }

        public void ClearOverlay()
        {
            // A default State carries Guid.Empty and fit 0, so this resets both through the same
            // path as a load.
            ChangeTo(new State());
        }

        #endregion
    }
}
