using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    using Widgets;

    /// <summary>
    /// Base for content hosted by the static ModalsContainer, which owns the header, size, error
    /// and loading display.
    /// </summary>
    public abstract class ModalBase : MonoBehaviour
    {
        public enum BackgroundSetting
        {
            Transparent,
            SolidBlack
        }

        /// <summary>
        /// For Above/Behind details, see <see cref="ModalsContainer"/>
        /// </summary>
        public enum TaskbarSettings
        {
            Behind,
            Above,
            OverlayOnMouseMove,
            Default,
        }

        public readonly BoolWatchable IsOpen = new BoolWatchable();
        /// <summary>
        /// Shared by all modals; the helpers that call it without ?. throw if it has not been
        /// assigned.
        /// </summary>
        public static ModalsContainer ModalsContainer;
        public abstract string ModalHeader { get; }
        public virtual string ModalSubHeader { get; } = string.Empty;
        public abstract Vector2 ModalSize { get; }

        public abstract void Init();
        public abstract void SetTheme(IUiStyle style);

        /// <summary>
        /// The RectTransform for this Modal. This will always be one component level above the control script
        /// </summary>
        private RectTransform _rectTr;

        /// <summary>
        /// Cached on first access; the ?? check on a Unity object does not use Unity's
        /// destroyed-object equality.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        public virtual IMenuRow[] Options { get; }
        private string _documentationUrl;

        public virtual string DocumentationUrl
        {
            get => _documentationUrl;
            set
            {
                _documentationUrl = value;
                // The new URL is pushed to the container at once; if no container exists, the
                // value is only stored.
                ModalsContainer?.UpdateDocumentationUrl(value);
            }
        }
        public virtual BackgroundSetting Background { get; }

        /// <summary>
        /// By default when the modal is set to fullscreen, it will stretch to fill the screen. Settings this flag to false will prevent this behavior
        /// </summary>
        public virtual bool AllowFullscreenStretch { get; }

        /// <summary>
        /// Defines whether the modal has settings or have changed settings since it was loaded that should trigger a "Save your changes?" prompt if the modal tries
        /// to close with unsaved changes
        /// </summary>
        public virtual bool HasUnsavedChanges { get; }

        public bool FullscreenOn { get; set; }
        public virtual TaskbarSettings Taskbar { get; } = TaskbarSettings.Above;

        private static MainCanvas _mainCanvas;
        /// <summary>
        /// Resolved lazily once and shared by all modals.
        /// </summary>
        public static MainCanvas MainCanvas => _mainCanvas ?? (_mainCanvas = AppManagers.UiManager.Instance.Canvases.MainCanvas);


        public virtual RectTransform ClosingTarget { get; }

        public void Close()
        {
            // Closes through the container, so the close can be refused there, e.g. for unsaved
            // changes.
            ModalsContainer.TryCloseModal();
        }

        /// <summary>
        /// Does not work immediately after setting fullscreen!!!
        /// </summary>
        protected void Resize(Vector2 newSize, bool tween = true)
        {
            ModalsContainer.SetSize(newSize, tween);
        }

        protected void SetHeader(string header)
        {
            ModalsContainer.SetHeader(header);
        }

        protected bool TrySetLongHeader(string longHeader, string shortHeaderFallback)
        {
            return ModalsContainer.TrySetHeader(longHeader, shortHeaderFallback);
        }

        protected void MarkOptionsRefreshed()
        {
            ModalsContainer.MarkOptionsRefreshed();
        }

        protected void UpdateError(string error)
        {
            ModalsContainer?.UpdateError(error);
        }

        protected void UpdateError(ILabelPair[] error)
        {
            ModalsContainer?.UpdateError(error);
        }

        protected void SetIsLoading(bool isLoading)
        {
            ModalsContainer?.SetIsLoading(isLoading);
        }

        /// <summary>
        /// Modals close on an outside click unless a subclass overrides this.
        /// </summary>
        public virtual bool CloseOnClickOutside()
        {
            return true;
        }

        public virtual void OnSetFullscreen(bool fullscreenOn) { }
    }
}
