/*
 * Binds one advanced filter model to its row in the filters panel. Init stores the filter, copies
 * its id and data type, and fills the labels. It wires the run button and the on/off toggle to the
 * filter, and ties a half-transparent loading overlay to the model's loading flag. The row
 * restyles its texts, progress bar and button on each theme change, and drops that theme
 * subscription through OnDestroying when Unity destroys the object. Init must run before any other
 * member, since they all read the stored filter.
 */
using System;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityRectTransform = UnityEngine.RectTransform;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel
{
    public class AdvancedFilterController : MonoBehaviour, IFilterController
    {
        [SerializeField] private TMP_Text _header;
        [SerializeField] private TMP_Text _filterInfoText;
        [SerializeField] private Button _runFilterBtn;
        [SerializeField] private Toggle _filterOnToggle;
        [SerializeField] private UIManagerProgressBarLoop _filterLoadingBar;
        [SerializeField] protected FadeableElement _loadingFader;
        private UnityRectTransform _rectTr;
        /// <summary>
        /// Caches the RectTransform on first access, and later reads reuse the field.
        /// </summary>
        public UnityRectTransform RectTr => _rectTr ? _rectTr : (_rectTr = GetComponent<UnityRectTransform>());
        public Action OnDestroying { get; set; }

        private IAdvancedFilter _filter;

        public IFilterModel Model => _filter;

        public Guid Id { get; private set; }
        public DataType DataType { get; private set; }

        public bool AlwaysActive { get; set; }

        public IFilterController Init(IAdvancedFilter filter)
        {
            _filter = filter;
            Id = filter.ContentId;
            DataType = filter.DataType;

            UpdateNameLabel();
            InitController();

            _loadingFader.VisibleAlpha = 0.5f;
            Model.IsLoading.OnChanged += _loadingFader.SetVisible;
            // Applies the current loading state right away, because the handler above fires only
            // on later changes.
            _loadingFader.SetVisible(Model.IsLoading);

            ApplicationSettings.OnSetTheme += OnThemeChanged;
            // OnDestroying has a public setter, so assigning it after Init, instead of adding to
            // it, would discard this unsubscription.
            OnDestroying += () =>
            {
                ApplicationSettings.OnSetTheme -= OnThemeChanged;
            };
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        /// <summary>
        /// Turning the toggle on calls MakeActive on the filter; turning it off calls ResetFilter.
        /// </summary>
        private void ToggleFilter(bool on)
        {
            if (on)
                _filter.MakeActive();
            else
                _filter.ResetFilter();
        }


        private void InitController()
        {
            _runFilterBtn.onClick.AddListener(_filter.RunFilter);
            _filterOnToggle.onValueChanged.AddListener(ToggleFilter);
        }

        public void SetControllerVisible(bool visible)
        {
            // AlwaysActive wins: while it is set the object stays active even when visible is
            // false.
            gameObject.SetActive(AlwaysActive || visible);
        }

        public void SetTheme(Theme.IUiStyle style)
        {
            _header.StyleTextKeepSize();
            _header.richText = false;
            _header.font = style.MediumUiFontTmp;

            _filterInfoText.StyleTextCustomSize(fontSize: 10);
            _filterInfoText.richText = false;
            _filterInfoText.font = style.RegularUiFontTmp;

            _filterLoadingBar.StyleProgressBarMainColor(style);
            _runFilterBtn.StyleSelectable(style, DropdownStyle.Regular);
        }

        public void UpdateNameLabel()
        {
            // Without a group, both labels keep whatever text they already had.
            if (!Model.HasGroup)
                return;

            _header.text = Model.Name;
            _filterInfoText.text = _filter.FilterInfo;
        }
        
        [UsedImplicitly]
        void OnDestroy() => OnDestroying?.Invoke();

        /// <summary>
        /// Theme events pass the whole theme; only its UI style is used for restyling.
        /// </summary>
        private void OnThemeChanged(Dorvorio.Pres.Theme.ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }
    }
}
