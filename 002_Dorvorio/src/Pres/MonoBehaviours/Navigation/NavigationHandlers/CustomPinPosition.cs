/*
 * Holds one map pin: a lat/lon position, a name, an icon sprite, whether it shows on the map and
 * on the globe, and an optional info-panel view model. Values are set only in a constructor,
 * either passed in directly or read from a ScriptableCustomPinPosition asset.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers
{
    [Serializable]
    public class CustomPinPosition
    {
        public LatLonCoordinate Position { get; }
        public string Name { get; }
        public Sprite Icon { get; }
        public bool ShowInMap { get; }
        public bool ShowOnGlobe { get; }
        public InfoPanelFromScriptableViewModel FromScriptableViewModel { get; }

        /// <summary>
        /// Leaves FromScriptableViewModel null, for pins that have no info-panel view model.
        /// </summary>
        public CustomPinPosition(LatLonCoordinate position, string name, Sprite icon, bool showInMap, bool showOnGlobe) : this(position, name, icon, showInMap, showOnGlobe, null)
        {
        }

        public CustomPinPosition(LatLonCoordinate position, string name, Sprite icon, bool showInMap, bool showOnGlobe, InfoPanelFromScriptableViewModel fromScriptableViewModel)
        {
            Position = position;
            Name = name;
            Icon = icon;
            ShowInMap = showInMap;
            ShowOnGlobe = showOnGlobe;
            FromScriptableViewModel = fromScriptableViewModel;
        }

        /// <summary>
        /// Builds the coordinate from the asset's latitude and longitude, resolves the icon through
        /// GetSprite, and wraps the asset's ViewModel in a new InfoPanelFromScriptableViewModel.
        /// </summary>
        public CustomPinPosition(ScriptableCustomPinPosition pin)
        {
            Position = new LatLonCoordinate(pin.Latitude, pin.Longitude);
            Name = pin.Name;
            Icon = pin.Icon.GetSprite();
            ShowInMap = pin.ShowInMap;
            ShowOnGlobe = pin.ShowOnGlobe;
            FromScriptableViewModel = new InfoPanelFromScriptableViewModel(pin.ViewModel);
        }
    }
}
