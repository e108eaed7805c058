/*
 * Supplies textures and sprites for the presentation layer: gradient textures come from Unity
 * Resources by fixed path, while facility sprites come from the icon set of the current
 * application theme, chosen by facility kind.
 */
using Dorvorio.Shared.Models.NOD.Facilities;
using UnityEngine;

namespace Dorvorio.Pres.Factories
{
    public static class ImageFactory
    {
        public static Texture GetRainbowGradientTexture() => LoadTexture("Textures/RainbowGradient");
        public static Texture GetGrayscaleGradientTexture() => LoadTexture("Textures/GrayscaleGradient");
        private static Texture LoadTexture(string path) => Resources.Load<Texture>(path);

        public static Sprite GetSpriteByFacilityKind(FacilityKind facilityKind) => SpritePathByFacilityKind(facilityKind);

        /// <summary>
        /// Each kind and its underscore-suffixed twin map to the same icon, so both spellings
        /// render alike; any kind not listed, including values added to the enum later, falls back
        /// to the main facility icon.
        /// </summary>
        private static Sprite SpritePathByFacilityKind(FacilityKind facilityKind) =>
            facilityKind switch
            {
                FacilityKind.Fpso or FacilityKind.FPSO_ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.FpsoFacility,
                FacilityKind.SUBSEA or FacilityKind.SUBSEA_ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.SubseaFacility,
                FacilityKind.GENERATION or FacilityKind.GENERATION_ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.Factory,
                FacilityKind.GRID or FacilityKind.GRID_ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.PowerTransformer,
                FacilityKind.WIND or FacilityKind.WIND_ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.WindTurbine,
                _ => Startup.ApplicationSettings.Theme.UiStyle.DataTypeIcons.MainFacility
            };
    }
}
