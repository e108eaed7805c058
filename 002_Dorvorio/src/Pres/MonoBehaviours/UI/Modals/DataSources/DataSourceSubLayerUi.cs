/*
 * Displays one sub-layer of a data source as a row with an include toggle, name, icon, object
 * count and a load button. SubscribeLayer attaches the row to a LayerUiModel and listens to the
 * layer's updates and loading state. Three fields decide whether the toggle is usable and whether
 * the add button shows: whether the layer has objects, the source's loading state and the layer's
 * own loading state. Toggle changes are written back to the model and reported through
 * OnIncludeChanged, while the buttons report through OnLoad and OnUnLoad.
 */
using System;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
    public class DataSourceSubLayerUi : MonoBehaviour
    {
        // Layer contents
        [SerializeField] private Toggle _toggle;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _dataTypeText;

        // Hover
        [Space]
        [SerializeField] private HoverActionController _hoverController;

        [SerializeField] private FadeableElement _fader;

        // Right top menu - to hide
        [Space]
        [SerializeField] private FadeableElement _menuFader;

        [SerializeField] private Button _menuButton;


        // Buttons
        [Space]
        [SerializeField] private Button _addButton;

        [SerializeField] private Button _removeButton;


        /// <summary>
        /// Guards BaseInit so its listeners are added once per component.
        /// </summary>
        private bool _baseInited;

        /// <summary>
        /// Every Init and every Clear resets these callbacks to null, so owners must assign them
        /// after calling Init.
        /// </summary>
        public Action OnLoad;
        public Action OnUnLoad;
        public Action OnIncludeChanged;

        public bool Include => _toggle.isOn;

        public LayerUiModel Model { get; private set; }

        private bool _hasObjects;
        private LoadingState _sourceLoaded;
        private LoadingState _selfLoaded;


        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;
            // The row fades to half alpha, not out, when the layer has no objects.
            _fader.HiddenAlpha = 0.5f;

            _toggle.onValueChanged.AddListener(OnIncludeLayerChanged);
            _addButton.onClick.AddListener(() => { SetLoad(true); });
            _removeButton.onClick.AddListener(() => { SetLoad(false); });
        }

        public DataSourceSubLayerUi Init(LayerUiModel model)
        {
            BaseInit();
            SubscribeLayer(model);
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        private void SubscribeLayer(LayerUiModel model)
        {
            // Drops the callbacks from the previous binding so they do not fire for the new layer.
            ClearEvents();

            // Unsubscribes the old layer before Model is replaced; otherwise its events would keep
            // updating this row.
            if (Model != null)
            {
                Model.Layer.OnUpdated -= SyncUi;
                Model.Layer.State.OnChanged -= SetState;
            }

            Model = model;
            // A null model leaves the row unbound; SyncUi, SetSourceState and the toggle handler
            // all read Model and expect it to be set.
            if (model == null) return;
            model.Layer.OnUpdated += SyncUi;
            model.Layer.State.OnChanged += SetState;
            // When the value changes, setting the toggle fires OnIncludeLayerChanged, which writes
            // the same value back to the model.
            _toggle.isOn = model.IsToggleOn;

            SetState(model.Layer.State.Value);

            SyncUi();
        }

        public void SetTheme(IUiStyle style)
        {
            _toggle.SetSelectableColors(SelectableStyle.Icon);
            _label.StyleText();
            _icon.color = style.IconColor.Alpha(0.75f);
            _dataTypeText.StyleText();
            _dataTypeText.SetAlpha(0.5f);

            _addButton.StyleSelectable(style, DropdownStyle.Regular);
            _removeButton.StyleSelectable(style, DropdownStyle.Regular);
        }


        private void SyncUi()
        {
            _icon.sprite = Model.Layer.DataTypeInfo.Type.Sprite();
            _label.text = Model.Layer.Name;

            UpdateObjectCount(Model.Layer.NumberOfObjects);
        }

        private void UpdateObjectCount(int objectCount)
        {
            // Recomputes the toggle and button state, because both depend on whether there are
            // objects.
            _hasObjects = objectCount > 0;
            SetSourceState(_sourceLoaded);

            _fader.SetVisible(_hasObjects);

            // A layer with no objects is forced off, and when the toggle value changes, the toggle
            // listener turns its model off too.
            if (!_hasObjects) _toggle.isOn = false;

            // For example, 3 objects give "3 " followed by the type name chosen for a count of 3.
            _dataTypeText.text = $"{objectCount} {Model.Layer.DataTypeInfo.Type.Name(count: objectCount)}";
        }

        public void SetSourceState(ContentLoadingState state) => SetSourceState(state.LoadingState());

        private void SetSourceState(LoadingState state)
        {
            _sourceLoaded = state;
            // The toggle can be changed only while the source is still not initialized and the
            // layer has objects.
            _toggle.interactable = _hasObjects && state == LoadingState.NotInitialized;

            // Restores the toggle from the model.
            _toggle.isOn = Model.IsToggleOn;

            SetState(_selfLoaded);
        }

        private void SetState(LoadingState state)
        {
            _selfLoaded = state;
            // Add is offered only once the source has loaded, the layer has objects and the layer
            // itself is still not initialized.
            var enableLoad = _sourceLoaded == LoadingState.Loaded;
            _addButton.gameObject.SetActive(_hasObjects && enableLoad && state == LoadingState.NotInitialized);
            _removeButton.gameObject.SetActive(false);
        }

        private void SetLoad(bool load)
        {
            // When the value changes, setting the toggle first updates the model and raises
            // OnIncludeChanged, before the load or unload callback runs.
            _toggle.isOn = load; 
            if (load) OnLoad?.Invoke();
            else OnUnLoad?.Invoke();
        }

        public void SetSelected(bool isSelected)
        {
            _toggle.isOn = isSelected;
        }

        private void OnIncludeLayerChanged(bool include)
        {
            Model.IsToggleOn = include;
            OnIncludeChanged?.Invoke();
        }

        public void Clear()
        {
            // Unbinding with null also clears the callbacks.
            SubscribeLayer(null);
            ClearEvents();
        }

        private void ClearEvents()
        {
            OnIncludeChanged = null;
            OnLoad = null;
            OnUnLoad = null;
        }
    }
}
