/*
 * Builds a collapsible panel from a header row and a masked content area stacked in a vertical
 * layout. Init is called directly, or from Start through AutoInit once the scene is initialized.
 * It creates the header, mask, height tweener and fitters once through CreateComponents, then
 * moves the given content under the mask. SetOpen stores IsOpen and measures the content's
 * VerticalLayoutGroup, falling back to NoLayoutContentHeight. It passes that height to
 * TweenHeightElement, whose size updates rebuild this root and raise OnSizeChanged. A SetOpen call
 * made before the components exist only records IsOpen, and the first Init applies it without
 * animation.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A Title row with a collapsable Content inside a vertical layout.
    /// Always gives its root Height 24 + Content Height<br/>
    /// Root Height: 24 + Open ? ContentHeight : 0<br/>
    /// Content Height: Open ? Mask Height Immediately :  animates to 0<br/>
    /// Use <see cref="AutoInit"/> to initialize on Awake, or <see cref="Init"/> to delay initialization
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class DrawerRect : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first access and caches it.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        /// <summary>
        /// Holds the open state; SetOpen writes it even before the components exist, so the first
        /// Init can apply it later.
        /// </summary>
        public readonly BoolWatchable IsOpen = new BoolWatchable();

        [Header("Header (optional)")]
        public DrawerRectHeader Header;

        [Header("Parameters")]
        [SerializeField] protected string _drawerName;
        [SerializeField] private Sprite _iconSprite;

        /// <summary>
        /// Inspector-assigned content that Start uses for automatic initialization; Init moves it
        /// under the mask.
        /// </summary>
        [SerializeField] private RectTransform _drawerContent;

        /// <summary>
        /// Wraps the content including any content padding
        /// </summary>
        public RectTransform ContentOuter { get; private set; }

        /// <summary>
        /// Content root.
        /// </summary>
        public RectTransform Content => _drawerContent;

        /// <summary>
        /// Becomes the padding of the mask's VerticalLayoutGroup; if it is still null when the
        /// components are created, an empty RectOffset is used.
        /// </summary>
        public RectOffset Padding;
        public const float HeaderHeight = 24;

        private Mask _contentMask;
        private RectTransform _contentContainer;
        private TweenHeightElement _heightTweener;
        private ContentSizeFitter _maskFitter;
        private VerticalLayoutGroup _maskLayout;

        /// <summary>
        /// Open target height used when the content has no VerticalLayoutGroup to measure.
        /// </summary>
        public float NoLayoutContentHeight = 100;
        /// <summary>
        /// Read only while the components are being created; when true, the content area ignores
        /// the root layout and fills the space below the header, and SetOpen leaves its height
        /// alone.
        /// </summary>
        public bool StretchContentOnOpen;
        private Tweener _openTweener;

        private bool _componentsInited;

        /// <summary>
        /// Raised only by ToggleOpenManually after a toggle that ends open, never by SetOpen alone.
        /// </summary>
        public Action OnOpenedManually;

        private bool _disableBackground;

        /// <summary>
        /// The setter also enables or disables the Image on this object if there is one;
        /// CreateComponents reads the flag when it ensures the background Image.
        /// </summary>
        public bool DisableBackground
        {
            get => _disableBackground;
            set
            {
                _disableBackground = value;
                var image = GetComponent<Image>();
                if (image)
                    image.enabled = !value;
            }
        }

        public bool CloseOnClickOutside { get; set; }

        public Action OnSizeChanged;
        public Action OnInitialized;
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Runs the callback at once after initialization, otherwise subscribes it; OnInitialized
        /// is never cleared, so a later Init call invokes subscribed callbacks again.
        /// </summary>
        public void CallOnInitialized(Action call)
        {
            if (IsInitialized)
                call();
            else
                OnInitialized += call;
        }

        public Action OnDestroying;

        [UsedImplicitly]
        private void Start()
        {
            // Auto-initializes only if Init has not run yet and both a non-blank name and a
            // content were set in the inspector; otherwise the owner must call Init.
            if (IsInitialized || _drawerName.IsNullOrWhitespace() || !_drawerContent)
                return;

            SceneInitBase.CallOnInitialized(AutoInit);
        }

        public void AutoInit() => Init(_drawerName, _drawerContent, _iconSprite);

        /// <summary>
        /// Init can run more than once: components are created only on the first call, but the
        /// header text, content parenting and theme are applied each time.
        /// </summary>
        public DrawerRect Init(string drawerName, RectTransform content, Sprite headerIcon = null)
        {
            // True only on the first call, because IsInitialized is set further down; only then is
            // the stored open state applied.
            var wasInited = !IsInitialized;
            CreateComponents();

            Header.Init(drawerName, headerIcon);

            _drawerName = drawerName;
            _drawerContent = content;
            _iconSprite = headerIcon;
            _contentContainer = content;

            // Resets the content to unit scale, puts it under the mask and stretches it to fill
            // the mask before it is shown.
            content.localScale = Vector3.one;
            content.SetParent(_contentMask.rectTransform);
            content.gameObject.SetActive(true);

            content.Stretch();
            content.pivot = new Vector2(0.5f, 0.0f); // bottom
            // NOTE: Skip animating the change via SetOpen here to avoid triggering the content's layouts
            if (wasInited)
                SetOpen(IsOpen, false);

            IsInitialized = true;

            // Called after IsInitialized is set, because SetTheme returns early until then.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            OnInitialized?.Invoke();

            return this;
        }

        /// <summary>
        /// Does nothing before Init; expects an Image on this object, which CreateComponents
        /// ensures.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (!IsInitialized)
                return;
            Header.SetTheme(style);

            var image = gameObject.GetComponent<Image>();
            image.color = style.UiLight;
            image.sprite = style.UiElements.RadiusFill12Px;
            image.type = Image.Type.Sliced;
        }

        /// <summary>
        /// Runs once, guarded by _componentsInited. It builds the hierarchy as root, then header,
        /// then mask holding the content.
        /// </summary>
        private void CreateComponents()
        {
            if (_componentsInited) return;

            // Header (if not set)
            if (!Header)
                Header = Instantiate(Dorvorio.Core.Managers.AppManagers.UiManager.Instance.UiContainer.DrawerRectHeader, RectTr);

            // Make Header fire the Open action
            Header.GetComponent<Button>().onClick.AddListener(ToggleOpenManually);

            // Mask (cuts the content when hiding content)
            _contentMask = UiSetupProvider.CreateUiElement<Mask>("ContentMask", RectTr);

            // With a top pivot, a change to the mask's height keeps its top edge under the header
            // and moves its bottom edge.
            ContentOuter = _contentMask.rectTransform;
            ContentOuter.pivot = new Vector2(0.5f, 1); // top
            ContentOuter.gameObject.AddComponent<Image>();

            // Animates the mask's height; SetOpen sets its target before each expand or collapse.
            _heightTweener = ContentOuter.EnsureComponent<TweenHeightElement>();
            _maskFitter = ContentOuter.gameObject.AddComponent<ContentSizeFitter>();

            _maskLayout = ContentOuter.gameObject.AddComponent<VerticalLayoutGroup>();
            if (Padding == null)
                Padding = new RectOffset();
            _maskLayout.padding = Padding;

            // Mask (cuts the content when hiding content)
            _contentMask.showMaskGraphic = false;

            // Root (HEADER [CONTENT CONTAINER<CONTENT> ])
            var layout = gameObject.EnsureComponent<VerticalLayoutGroup>();
            // The root layout leaves child heights alone, so the header keeps its fixed height and
            // the mask keeps its animated one.
            layout.childControlHeight = false;
            layout.childForceExpandHeight = false;

            gameObject.EnsureComponent<Image>().enabled = !DisableBackground;

            // Gives the header a height of HeaderHeight (24) and a sizeDelta width of 0.
            Header.RectTr.sizeDelta = Vector2.up * HeaderHeight;

            // Every tween step rebuilds the root layout immediately, so the drawer and its parents
            // follow the animated height.
            _heightTweener.OnSizeUpdated += () =>
            {
                RefreshHeight();
                OnSizeChanged?.Invoke();
            };

            if (StretchContentOnOpen)
            {
                ContentOuter.gameObject.EnsureComponent<LayoutElement>().ignoreLayout = true;
                // Fills the root except for the top HeaderHeight, so the content sits just below
                // the header.
                ContentOuter.Stretch().SetOffsetMaxY(-HeaderHeight);
            }

            _componentsInited = true;
        }

        /// <summary>
        /// Calling this before Init runs a full Init with the stored content and icon, so a content
        /// must already be assigned.
        /// </summary>
        public void UpdateLabel(string text)
        {
            _drawerName = text; // set Name here as Init hasn't been executed yet when no name set
            if (!IsInitialized)
            {
                Init(_drawerName, _drawerContent, _iconSprite);
                return;
            }

            Header.UpdateLabel(text);
        }

        /// <summary>
        /// Before Init, _contentContainer is unset; after Init it is the content passed to Init.
        /// </summary>
        public void AddElement(Transform objectToAdd) => objectToAdd.SetParent(_contentContainer);

        public void SetIcon(Sprite icon) => Header.SetIcon(icon);

        public void SetToggle(Action<bool> onValueChange, bool defaultValue = true) =>
            Header.InitToggle(onValueChange, defaultValue);

        public void Close() => SetOpen(false);

        /// <summary>
        /// Toggles from the current IsOpen value, then raises OnOpenedManually only when the result
        /// is open.
        /// </summary>
        public void ToggleOpenManually()
        {
            SetOpen(!IsOpen);
            if (IsOpen)
                OnOpenedManually?.Invoke();
        }

        /// <summary>
        /// Example: opening a content without a VerticalLayoutGroup targets NoLayoutContentHeight
        /// (100 by default), and closing always targets 0. Passing tween false applies the height
        /// at once, as the first Init does.
        /// </summary>
        public void SetOpen(bool open, bool tween = true)
        {
            IsOpen.Value = open;
            if (!_componentsInited)
                return;

            // The fitter is left unconstrained during the change so it does not fight the tween;
            // the completion callback may switch it back.
            _maskFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            var targetHeight = 0f;
            var layout = _contentContainer.GetComponent<VerticalLayoutGroup>();
            if (open)
            {
                targetHeight = layout ? layout.CalculateHeight() : NoLayoutContentHeight;
                // When enabled, opening registers a click-outside handler with InputHandler that
                // calls Close, passing the mask and header rects.
                if (CloseOnClickOutside)
                    InputHandler.Instance.SetClickOutside(Close, _contentMask.rectTransform, Header.RectTr);
            }

            Header.SetOpen(open);

            // In stretched mode only the state and the header change; the mask height is not
            // tweened.
            if (StretchContentOnOpen)
                return;

            // Both values are set so that the tweener's expanded height, the smaller of the two,
            // equals the target exactly.
            _heightTweener.ExpandedHeight = targetHeight;
            _heightTweener.MaxExpandedHeight = targetHeight;
            // When the tween finishes, a content with a layout switches the mask to PreferredSize
            // while open, so later content changes resize the mask; when closed it stays
            // unconstrained.
            _heightTweener.SetExpanded(open, tween, () =>
            {
                // Re-Set fitter when done
                if (layout)
                    _maskFitter.verticalFit = open ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
            });
            // Layout element must be enabled as long as the mask is active and dynamic
            _maskLayout.childControlHeight = open;
            _maskLayout.childForceExpandHeight = open;
        }

        public void RefreshHeight() => LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);

        [UsedImplicitlyAttribute]
        private void OnDestroy() => OnDestroying?.Invoke();
    }
}
