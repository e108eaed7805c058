/*
 * Snapshot of a camera view. View type, position, rotation, tilt, zoom and year are fixed at
 * construction, while map object identifiers and well-view settings can be replaced later. Current
 * asks the active camera for its state, and ShortSummary turns a snapshot into a short label.
 */
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation
{
    public class NavigationProperties
    {
        /// <summary>
        /// Map view at the world origin, with zero zoom, rotation, tilt and year.
        /// </summary>
        public static readonly NavigationProperties Default = new NavigationProperties(ViewType.Map, Vector3.zero);

        public static NavigationProperties Current => CameraManager.Instance.ActiveCamera.GetCurrentState(false);

        // Optional
        public MapObjectIdentifier[] MapObjectIdentifiers { get; set; }
        public WellViewPreferences WellViewSettings { get; set; }

        // Required
        public Vector3 Position { get; }
        public float Rotation { get; }
        public float Tilt { get; }
        public float Zoom { get; }
        public int Year { get; }
        public ViewType ViewType { get; }

        /// <summary>
        /// Rotation, tilt and year default to zero.
        /// </summary>
        public NavigationProperties(ViewType viewType, Vector3 position, float zoom = 0) : this(viewType, position, 0, 0, zoom, 0) {}

        public NavigationProperties(ViewType viewType, Vector3 position, float rotation, float tilt, float zoom, int year, MapObjectIdentifier[] mapObjectIdentifiers = null, WellViewPreferences wellViewSettings = null)
        {
            ViewType = viewType;
            Position = position;
            Rotation = rotation;
            Tilt = tilt;
            Zoom = zoom;
            Year = year;
            MapObjectIdentifiers = mapObjectIdentifiers;

            WellViewSettings = wellViewSettings;

            // The settings object receives the same identifier array reference, so from here both
            // point at one array.
            if (wellViewSettings != null)
            {
                // Sync this
                wellViewSettings.WellboreIdentifiers = mapObjectIdentifiers;
            }
        }

        /// <summary>
        /// Wellbore views list their wells: no identifiers gives "Empty well-view", three or more
        /// give a count such as "3 wells", and one or two names are joined by commas. Every other
        /// view type shows its position as latitude and longitude to three places.
        /// </summary>
        public string ShortSummary()
        {
            // Show in detail up to this number
            const int NumToShowInDetail = 2;

            if (ViewType == ViewType.Wellbore)
            {
                if (!MapObjectIdentifiers.HasContent()) return "Empty well-view";

                if (MapObjectIdentifiers.Length > NumToShowInDetail) return $"{MapObjectIdentifiers.Length} wells";

                return string.Join(", ", MapObjectIdentifiers.Select(m => m.NameRef));
            }

            var coordinate = AppManagers.MapManager.Instance.WorldToGeoPosition(Position);

            return $"Lat: {coordinate.x.FormatComma(3)}, Long: {coordinate.y.FormatComma(3)}";
        }
    }
}
