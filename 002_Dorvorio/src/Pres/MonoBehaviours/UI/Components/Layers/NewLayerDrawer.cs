/*
 * A drawer with one form that creates either a new data source or a new sub-layer, depending on
 * which Init method was last called. BaseInit wires the inputs once. The name and description
 * listeners then write into whichever model the current mode owns. The data type dropdown writes
 * only into the sub-layer model. Each reset builds a fresh model and ties the create button to
 * that model's validity flag. Create passes the model to OnCreateDataSource or OnCreateSubLayer
 * and then starts over with a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class NewLayerDrawer : DrawerRect
    {
        [Space]
        [SerializeField] private Image _drawerOutline;
        [SerializeField] private RectTransform _drawContentLayout;

        [Space]
        [SerializeField] private LabeledElement _labeledNameInput;
        [SerializeField] private LabeledElement _labeledDescriptionInput;
        [SerializeField] private LabeledElement _labeledDataTypeInput;

        [Space]
        [SerializeField] private Button _createButton;

        [Header("Sprites")]
        [SerializeField] private Sprite _plusSprite;

        private LayersLayout.Settings _inputSettings;
        private bool _isMainLayer;
        /// <summary>
        /// Maps pending sub-layer models to their pooled buttons. SetTheme restyles these buttons,
        /// and ClearHierarchyAndEvents returns them to _inputPool.
        /// </summary>
        private readonly Dictionary<NewSubLayerModel, LayerInputButton> _newSubLayers = new Dictionary<NewSubLayerModel, LayerInputButton>();
        private Pool<LayerInputButton> _inputPool;
        private NewDataSourceModel _dataSourceModel;
        public Action<NewDataSourceModel> OnCreateDataSource;
        private IEditableDataSource _dataSource;
        private NewSubLayerModel _subLayerModel;
        public Action<NewSubLayerModel> OnCreateSubLayer;
        /// <summary>
        /// Guards BaseInit so that listeners and theme subscriptions are added only once, however
        /// many times Init runs.
        /// </summary>
        private bool _baseInitialized;

        private void BaseInit()
        {
            if (_baseInitialized)
                return;

            var tabber = gameObject.EnsureComponent<SelectableTabber>();
            tabber.InitTabbing(new Selectable[]
                    {_labeledNameInput.InputFieldTmp, _labeledDescriptionInput.InputFieldTmp, _labeledDataTypeInput.DropdownTmp});
            // Submitting from the tab order runs the same Create as clicking the button.
            tabber.OnSubmit = () => { Create(); };
            // When the drawer is opened by hand, focus moves to the name field only if no field is
            // already selected.
            OnOpenedManually += () =>
                                {
                                    if (tabber.AnySelected)
                                        return;

                                    _labeledNameInput.InputFieldTmp.Select();
                                };

            Init("New layer", _drawContentLayout, _plusSprite);

            // _isMainLayer is read when the event fires, not when the listener is added, so one
            // listener serves both modes.
            _labeledNameInput.InputFieldTmp.onValueChanged.AddListener(n =>
                                                                       {
                                                                           if (_isMainLayer)
                                                                               _dataSourceModel.Name.Value = n;
                                                                           else
                                                                               _subLayerModel.Name.Value = n;
                                                                       });
            _labeledDescriptionInput.InputFieldTmp.onValueChanged.AddListener(d =>
                                                                              {
                                                                                  if (_isMainLayer)
                                                                                      _dataSourceModel.Description.Value = d;
                                                                                  else
                                                                                      _subLayerModel.Description.Value = d;
                                                                              });
            // The options come from AvailableDataTypes in the same order, so the dropdown index
            // maps straight to a data type. Changes are ignored until a sub-layer model exists.
            _labeledDataTypeInput.DropdownTmp.onValueChanged.AddListener(index =>
                                                                         {
                                                                             if (_subLayerModel == null)
                                                                                 return;
                                                                             var dataType = _inputSettings.AvailableDataTypes[index];
                                                                             _subLayerModel.DataType.Value = dataType;
                                                                         });
            _createButton.onClick.AddListener(() => { Create(); });

            _baseInitialized = true;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);
            ApplicationSettings.OnSetTheme += setThemeAction;
            // Unsubscribes from the global theme event when the drawer is destroyed, so the static
            // event does not keep a destroyed drawer alive.
            OnDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;

            // A blank or whitespace-only name does nothing. A data source is handed out and the
            // form resets but stays open. A sub-layer is handed out, the form resets, and the
            // drawer closes.
            void Create()
            {
                if (_isMainLayer)
                {
                    if (_dataSourceModel.Name.Value.IsNullOrWhitespace())
                        return;

                    OnCreateDataSource?.Invoke(_dataSourceModel);
                    DataSourceReset();
                    return;
                }

                if (_subLayerModel.Name.Value.IsNullOrWhitespace())
                    return;

                OnCreateSubLayer?.Invoke(_subLayerModel);
                SubLayerReset();
                Close();
            }
        }

        /// <summary>
        /// Returns the drawer so the caller can chain further setup.
        /// </summary>
        public NewLayerDrawer InitDataSource(LayersLayout.Settings settings)
        {
            _inputSettings = settings;
            Init(settings);
            DataSourceReset();
            return this;
        }

        public NewLayerDrawer InitSubLayer(LayersLayout.Settings settings, IEditableDataSource dataSource = null)
        {
            _inputSettings = settings;
            // Init runs InitSettings, which sets the dropdown selection from this source's layers.
            // SubLayerReset reads that selection, so the reset has to come after.
            _dataSource = dataSource;
            Init(settings, false);
            SubLayerReset();
            return this;
        }

        /// <summary>
        /// BaseInit has to run first so the listeners exist. _isMainLayer is set before
        /// InitSettings because InitSettings fills the dropdown only in sub-layer mode.
        /// </summary>
        private void Init(LayersLayout.Settings settings, bool isMainLayer = true)
        {
            BaseInit();
            Header.Label.text = isMainLayer ? "New Data source" : "New layer";
            _isMainLayer = isMainLayer;
            InitSettings(settings);
            _drawContentLayout.GetComponent<Image>().enabled = !isMainLayer;
            _labeledDescriptionInput.gameObject.SetActive(true);
            _labeledDataTypeInput.gameObject.SetActive(!isMainLayer);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void InitSettings(LayersLayout.Settings settings)
        {
            // With no data type list, the method returns early and leaves the dropdown as it was.
            if (settings.AvailableDataTypes == null)
                return;
            _inputSettings = settings;

            if (!_isMainLayer)
            {
                var dataTypes = settings.AvailableDataTypes.Select(d => d.Name(true)).ToArray();
                _labeledDataTypeInput.DropdownTmp.SetOptions(dataTypes);
                _labeledDataTypeInput.DropdownTmp.interactable = !settings.RestrictDataTypeSelection;

                // By default the current dropdown selection is kept.
                var index = _labeledDataTypeInput.DropdownTmp.value;
                if (settings.RestrictDataTypeSelection)
                {
                    // A restricted selection forces the restricted type, and the dropdown is
                    // locked by the interactable flag above.
                    index = Array.IndexOf(settings.AvailableDataTypes, settings.RestrictedDataType);
                }
                else if (_dataSource != null && _dataSource.SubLayerCount > 0)
                {
                    // Preselects the type of the source's last sub-layer by matching display
                    // names. For example, with options [A, B, C] and a last layer of type C, the
                    // index is 2. If nothing matches, the index is 0.
                    var type = _dataSource.SubLayers.Last().DataTypeInfo.Type;
                    var pos = 0;
                    for (var i = 0; i < dataTypes.Length; i++)
                    {
                        if (dataTypes[i] == type.Name(true))
                        {
                            pos = i;
                            break;
                        }
                    }

                    index = pos;
                }

                _labeledDataTypeInput.DropdownTmp.value = index;
            }
        }

        /// <summary>
        /// Hides the base SetTheme. It styles the base drawer first and then this drawer's own
        /// parts.
        /// </summary>
        public new void SetTheme(IUiStyle style)
        {
            base.SetTheme(style);
            _drawerOutline.color = style.UiMedium;
            // Moving the outline to the first sibling draws it behind the other children.
            _drawerOutline.transform.SetAsFirstSibling();
            _drawContentLayout.GetComponent<Image>().color = style.UiMedium;

            _labeledNameInput.SetTheme(style);
            _labeledDescriptionInput.SetTheme(style);
            _labeledDataTypeInput.SetTheme(style);
            _createButton.StyleSelectable(style);
            foreach (var button in _newSubLayers.Values)
            {
                button.SetTheme(style);
            }
        }

        private void DataSourceReset()
        {
            // The new model is created before ClearInput. Clearing the fields raises
            // onValueChanged, which writes the empty text into the current model. In this order
            // the cleared values reach the new model, not the one just passed to
            // OnCreateDataSource.
            _dataSourceModel = new NewDataSourceModel();
            ClearInput();

            // The flag is forced false before the subscription, so the button starts disabled and
            // is enabled only by a later valid edit.
            _dataSourceModel.IsValidByNameAndDescription.Value = false;
            _dataSourceModel.IsValidByNameAndDescription.OnChanged += v =>
                                                                      {
                                                                          _createButton.interactable = v;
                                                                      };
            _createButton.interactable = false;
        }

        private void SubLayerReset()
        {
            _subLayerModel = new NewSubLayerModel(_inputSettings, _dataSource);
            ClearInput();

            var dType = _inputSettings.AvailableDataTypes[_labeledDataTypeInput.DropdownTmp.value];
            // Assigning the type runs the model's Validate. The IsValid reset below still leaves
            // the button disabled until the next edit.
            _subLayerModel.DataType.Value = dType;

            _subLayerModel.IsValid.Value = false;
            _subLayerModel.IsValid.OnChanged += v =>
                                                {
                                                    _createButton.interactable = v;
                                                };
            _createButton.interactable = false;
        }

        public void ClearInput()
        {
            _labeledNameInput.InputFieldTmp.text = string.Empty;
            _labeledDescriptionInput.InputFieldTmp.text = string.Empty;
        }

        /// <summary>
        /// Pooled buttons are returned only in data source mode. OnCreateSubLayer is cleared in
        /// both modes, but OnCreateDataSource is left in place.
        /// </summary>
        public void ClearHierarchyAndEvents()
        {
            if (_isMainLayer)
            {
                _newSubLayers.Values.ReturnToPool(_inputPool);
                _newSubLayers.Clear();
            }

            OnCreateSubLayer = null;
        }
    }
}
