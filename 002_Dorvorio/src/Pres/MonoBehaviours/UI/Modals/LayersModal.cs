/*
 * Wraps a LayersLayout in a modal headed "Load data" and binds a toggle to the user preference for
 * hiding data sources on startup. The layout is built with its full settings on the first opening
 * only. Every later opening refreshes its data source collection instead.
 */
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class LayersModal : ModalBase
    {
        [SerializeField] private LayersLayout _layersInput;
        [SerializeField] private Toggle _hideOnStartupToggle;
        [SerializeField] private TMP_Text _hideOnStartupText;
        
        private bool _layersInputInitialized;
        
        public override string ModalHeader => "Load data";
        public override Vector2 ModalSize => new Vector2(656, 492);
        public override void Init()
        {
            _hideOnStartupToggle.isOn = ApplicationSettings.UserPreferences.HideDataSourcesOnStartup;
            // Writes back on every change; the toggle's starting state comes from the same
            // preference just above.
            _hideOnStartupToggle.onValueChanged.AddListener((isOn) =>
            {
                ApplicationSettings.UserPreferences.HideDataSourcesOnStartup = isOn;
            });

            _layersInput.SetSelectionType(Components.ListSelectionInput.SelectionType.None);
            
            IsOpen.OnValueChanged += () =>
            {
                // Closing the modal passes through this handler with no effect; only openings go
                // further.
                if(!IsOpen.Value) return;
                
                // Initialize layers input upon opening of the modal. 
                if (!_layersInputInitialized)
                {
                    // Set before Init so the first-open branch can run only once.
                    _layersInputInitialized = true;
                    _layersInput.Init(new LayersLayout.Settings
                    {
                        ShowFavourite = true,
                        ShowOptions = true,
                        ShowCreateDrawers = true,
                        ShowLoading = true,
                        AvailableDataTypes = DataTypeExtensions.All,
                        RestrictDataTypeSelection = false
                    });
                }
                else
                {
                    _layersInput.RefreshDataSourceCollection();
                }
            };
        }

        /// <summary>
        /// While the layout has popups open, a click outside the modal does not close it.
        /// </summary>
        public override bool CloseOnClickOutside() => !_layersInput.HasOpenPopups;
        public override void SetTheme(IUiStyle style)
        {
            _layersInput.SetTheme(style);
            _hideOnStartupText.StyleText();
        }
    }
}
