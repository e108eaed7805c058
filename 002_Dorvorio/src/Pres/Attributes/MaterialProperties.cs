using System;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Attributes
{
    /// <summary>
    /// How a map object is coloured: its material type and its colours (two for stripes).
    /// </summary>
    public class MaterialProperties
    {
        /// <summary>The colours; solid materials use the first, stripes the first two.</summary>
        public Color[] Colors { get; }

        /// <summary>The kind of material.</summary>
        public MaterialType Type { get; }

        /// <summary>Content id of the map object a surface material belongs to.</summary>
        public Guid MapObjectContentId { get; set; }

        /// <summary>
        /// Properties with the given colours and type.
        /// </summary>
        public MaterialProperties(Color[] colors, MaterialType type)
        {
            Colors = colors ?? Array.Empty<Color>();
            Type = type;
        }

        private Color ColorA => Colors.Length > 0 ? Colors[0] : Color.gray;

        private Color ColorB => Colors.Length > 1 ? Colors[1] : ColorA;

        /// <summary>
        /// The material for this type, shared per sub-layer and attribute value through the
        /// material factory's cache; null for None and Surface (the surface builds its own).
        /// </summary>
        public Material GetMaterial(Guid sublayerContentId, string activeAttributeValue)
        {
            return Type switch
            {
                MaterialType.Solid => MaterialFactory.UnlitHighlightable(ColorA, sublayerContentId, activeAttributeValue),
                MaterialType.Stripes => MaterialFactory.UnlitStripedHighlightable(ColorA, ColorB, sublayerContentId, activeAttributeValue),
                MaterialType.Icon => MaterialFactory.UnlitCircleStripedHighlightable(ColorA, ColorB, sublayerContentId, activeAttributeValue),
                _ => null
            };
        }

        /// <summary>
        /// Writes the colours into the material (and the contrast colour into the contrast
        /// material), the way the factory sets them.
        /// </summary>
        public void UpdateMaterial(Material material, Material contrastMaterial)
        {
            if (material != null)
            {
                switch (Type)
                {
                    case MaterialType.Solid:
                        material.SetColor("_mainColor", ColorA);
                        break;
                    case MaterialType.Stripes:
                    case MaterialType.Icon:
                        material.SetColor("_colorA", ColorA);
                        material.SetColor("_colorB", ColorB);
                        break;
                }
            }

            if (contrastMaterial != null && Type != MaterialType.Icon)
            {
                contrastMaterial.SetColor("_mainColor", ColorTools.GetTintedContrastColor(ColorA));
            }
        }
    }
}
