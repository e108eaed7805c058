/*
 * Converts a camera view to flat serializable fields and back. The position Vector3 is split into
 * X, Y and Z, and the view type is stored by name. Map object identifiers and well view
 * preferences go through their own JSON types, and HasValue records whether there was a view at
 * all.
 */
using System;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.Navigation
{
    /// <summary>
    /// The JSON form of a camera view (NavigationProperties). Made from null, it reads back as
    /// null.
    /// </summary>
    [Serializable]
    public class NavigationPropertiesJson : ISerializable<NavigationProperties>
    {
        public string ViewType;
        public float X;
        public float Y;
        public float Z;
        public float Rotation;
        public float Tilt;
        public float Zoom;
        public int Year;
        public MapObjectIdentifierJson[] MapObjectIdentifiers;
        public WellViewPreferencesJson WellViewSettings;
        /// <summary>False when made from null.</summary>
        public bool HasValue;

        public NavigationPropertiesJson() { }

        public NavigationPropertiesJson(NavigationProperties source)
        {
            if (source == null) return;
            HasValue = true;
            ViewType = source.ViewType.ToString();
            X = source.Position.x;
            Y = source.Position.y;
            Z = source.Position.z;
            Rotation = source.Rotation;
            Tilt = source.Tilt;
            Zoom = source.Zoom;
            Year = source.Year;
            // A null identifier list stays null and reads back as null, not as an empty array.
            MapObjectIdentifiers = source.MapObjectIdentifiers?.Select(i => new MapObjectIdentifierJson(i)).ToArray();
            WellViewSettings = source.WellViewSettings != null ? new WellViewPreferencesJson(source.WellViewSettings) : null;
        }

        /// <summary>An unknown view type reads as the map view.</summary>
        public NavigationProperties ToNiceObject()
        {
            if (!HasValue) return null;
            // TryParse fails for a missing or renamed view type name, and the Map fallback keeps
            // such a saved view loadable.
            if (!Enum.TryParse(ViewType, out Pres.MonoBehaviours.Navigation.ViewType viewType))
                viewType = Pres.MonoBehaviours.Navigation.ViewType.Map;

            // The arguments are positional: view type, position, rotation, tilt, zoom, year,
            // identifiers, then well view settings.
            return new NavigationProperties(viewType, new Vector3(X, Y, Z), Rotation, Tilt, Zoom, Year,
                MapObjectIdentifiers?.Select(i => i.ToNiceObject()).ToArray(),
                WellViewSettings?.ToNiceObject());
        }
    }
}
