/*
 * Base behaviour for one filter row in the filters panel, binding a FilterModel to its widgets in
 * both directions. Init must be called once after the component exists: it stores the model, lets
 * the subclass build its controls, then subscribes to the model and to the application theme.
 * Model changes come in through SetController, which writes the value and refreshes the fade and
 * the reset button. User edits go out when the subclass raises OnChanged, which calls
 * FilterModel.SetValue with the subclass's Value(). Destroying the object, including when the
 * model is deleted, runs the OnDestroying callbacks and detaches from the model.
 */
using System;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers
{
    public abstract class FilterController<TOptionsModel, TValue> : MonoBehaviour, IFilterController
    {
        [SerializeField] protected TextMeshProUGUI _header;
        [SerializeField] protected Button _resetButton;
        [SerializeField] protected FadeableElement _loadingFader;
        [SerializeField] protected UIManagerProgressBarLoop _filterLoadingBar;
        
        private FadeableElement _fader;
        private RectTransform _rectTr;

        protected abstract Action OnChanged { get; set; }
        protected FilterModel<TOptionsModel, TValue> FilterModel { get; private set; }
        public IFilterModel Model => FilterModel;

        public Guid Id => Model.ContentId;
        public DataType DataType => Model.DataType;
        /// <summary>
        /// Created on first use. A FadeableElement is added when the object has none.
        /// </summary>
        private FadeableElement Fader => _fader ?? (_fader = GetComponent<FadeableElement>() ?? gameObject.AddComponent<FadeableElement>());
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public bool AlwaysActive { get; set; }


        public IFilterController Init(FilterModel<TOptionsModel, TValue> model)
        {
            FilterModel = model;
            // Inactive rows are drawn at half opacity instead of being hidden. The loading overlay
            // likewise reaches only half opacity when shown.
            Fader.HiddenAlpha = 0.5f;
            _loadingFader.VisibleAlpha = 0.5f;
            _resetButton?.onClick.AddListener(OnResetClicked);

            // Filters whose version is Init stay fully visible whatever the model's active state.
            if (model.Version == FilterVersion.Init)
            {
                AlwaysActive = true;
            }

            // InitController runs before SubscribeModel because subscribing immediately calls
            // SetControllerValue, which needs the subclass controls already set up.
            InitController();
            SubscribeModel(model);
            ApplicationSettings.OnSetTheme += OnThemeSet;
            // Subclasses attach their own clean-up to OnDestroying the same way, and OnDestroy
            // runs all of it.
            OnDestroying += () => ApplicationSettings.OnSetTheme -= OnThemeSet;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        private FilterModel<TOptionsModel, TValue> _subscribedModel;
        public System.Action OnDestroying { get; set; }

        /// <summary>
        /// SubscribeModel by providing model.
        /// Unsubscribe by providing null.
        /// </summary>
        /// <param name="model"></param>
        private void SubscribeModel(FilterModel<TOptionsModel, TValue> model)
        {
            // Detaches these handlers from the model bound before, so that model stops driving
            // this row when a new one is bound or null is passed.
            if (_subscribedModel is not null)
            {
                _subscribedModel.OnChanged -= SetController;
                _subscribedModel.IsActive.OnValueChanged -= RefreshInteractiveVisuals;
                _subscribedModel.IsInitialized.OnValueChanged -= RefreshInteractiveVisuals;
                OnChanged -= OnChangedTrigger;
                _subscribedModel.IsLoading.OnChanged -= _loadingFader.SetVisible;
                _subscribedModel.OnDeleting -= Destroy;
            }

            if (model != null)
            {
                _header.text = model.Name;
                // Pushes the model's current value into the controls before listening, so the row
                // starts in sync.
                SetController(model.CurrentValue, model.IsActive);
                model.OnChanged += SetController;
                model.IsActive.OnValueChanged += RefreshInteractiveVisuals;
                model.CanReset.OnValueChanged += RefreshResetButton;
                model.IsInitialized.OnValueChanged += RefreshInteractiveVisuals;
                OnChanged += OnChangedTrigger;
                model.IsLoading.OnChanged += _loadingFader.SetVisible;
                _loadingFader.SetVisible(model.IsLoading);
                model.OnDeleting += Destroy;
            }

			FilterModel = model;
            _subscribedModel = model;
		}

        /// <summary>
        /// The active flag is not used. Visuals are recomputed from the model's IsActive and
        /// IsInitialized.
        /// </summary>
        private void SetController(TValue value, bool active)
        {
            SetControllerValue(value);
            RefreshInteractiveVisuals();
            RefreshResetButton();
        }

        private void RefreshResetButton()
        {
            // The reset button is optional, and rows without one skip this step.
            if (!_resetButton)
            {
                return;
            }
            _resetButton.interactable = FilterModel.CanReset;
        }

        public void SetTheme(IUiStyle style)
        {
            // Any error while styling is logged instead of thrown, so one failing row does not
            // stop the theme event from reaching the other handlers.
            try
            {
                _header.StyleText();
                _header.richText = false;
                _header.font = style.MediumUiFontTmp;
                if (_resetButton)
                {
                    _resetButton.SetSelectableColors(SelectableStyle.Icon);
                }
                _filterLoadingBar.StyleProgressBarMainColor(style);
                SetThemeInherited(style);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed FilterController.SetTheme. Garbage or unsubscribe issue? {e}");
            }
        }

        public void UpdateNameLabel()
        {
            if (!Model.HasGroup)
            {
                return;
            }
            
            _header.text = Model.Name;
        }

        private void RefreshInteractiveVisuals()
        {
            // Full opacity needs AlwaysActive, or both IsActive and IsInitialized. Otherwise the
            // HiddenAlpha of 0.5 applies.
            Fader.SetVisible(AlwaysActive || (FilterModel.IsActive && FilterModel.IsInitialized));
        }

        private void SetInteractiveVisuals(bool active)
        {
            Fader.SetVisible(AlwaysActive | active);
        }

        public void SetControllerVisible(bool visible)
        {
            // A row with AlwaysActive set stays active whatever is passed here.
            gameObject.SetActive(AlwaysActive | visible);
        }



        protected abstract void InitController();
        protected abstract void SetThemeInherited(IUiStyle style);
        protected abstract void SetControllerValue(TValue value);
        protected abstract TValue Value();
        
        
        private void OnChangedTrigger()
        {
            FilterModel.SetValue(Value());
        }
        
        private void OnResetClicked()
        {
            // The reset is not run here. FilterModel.ResetFilter is handed to the shared warning
            // dialog, together with the Reset and Cancel labels.
            UiManager.Instance.Canvases.MainCanvas.DeleteWarning
                .SetWarning(RectTr, FilterModel.ResetFilter, "Reset", "Cancel", "", 125f);
		}
        

        private void Destroy()
        {
            // Runs when the model raises OnDeleting. Destroying the object leads to OnDestroy and
            // its unsubscription.
            Destroy(gameObject);
		}

        [UsedImplicitly] private void OnDestroy()
        {
            // OnDestroying runs first, while FilterModel is still set. SubscribeModel(null) then
            // detaches the handlers and clears the model.
            OnDestroying?.Invoke();
            SubscribeModel(null);
        }

        private void OnThemeSet(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }
	}
}
