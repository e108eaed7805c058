using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Core;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Factories
{
    public static class MaterialFactory
    {
        #region Unlit
        private static Dictionary<string, Material> _materialCache = new Dictionary<string, Material>();
        private const float OutlineTint = .95f;

        public static Material UnlitHighlightable(Color color, Guid sublayerContentId = new Guid(), string activeAttribute = null)
        {
            var mat = MakeMaterialFromCache("Graphs/Dorvorio/DorvorioUberShaderUnlit", GetCacheKey(sublayerContentId, activeAttribute));
            mat.SetColor("_mainColor", color);
            return mat;
        }

        public static Material UnlitStripedHighlightable(Color colorA, Color colorB, Guid sublayerContentId = new Guid(), string activeAttribute = null)
        {
            var mat = MakeMaterialFromCache("Graphs/Dorvorio/DorvorioUberShaderStripedUnlit", GetCacheKey(sublayerContentId, activeAttribute));
            mat.SetColor("_colorA", colorA);
            mat.SetColor("_colorB", colorB);
            return mat;
        }

        public static Material UnlitCircleStripedHighlightable(Color colorA, Color colorB, Guid sublayerContentId = new Guid(), string activeAttribute = null)
        {
            var mat = MakeMaterialFromCache("Graphs/Dorvorio/DorvorioUberShaderCircleStripedUnlit", GetCacheKey(sublayerContentId, activeAttribute));
            mat.SetColor("_colorA", colorA);
            mat.SetColor("_colorB", colorB);
            return mat;
        }

        public static Material UnlitCircle(Guid sublayerContentId, string activeAttribute)
        {
            return MakeMaterialFromCache("Graphs/Dorvorio/DorvorioUberShaderCircleUnlit", GetCacheKey(sublayerContentId, activeAttribute));
        }

        public static Material UnlitDottedLine(Guid sublayerContentId, string activeAttribute)
        {
            var mat = MakeMaterialFromCache("Legacy Shaders/Particles/Alpha Blended", GetCacheKey(sublayerContentId, activeAttribute));
            mat.mainTexture = UiManager.Instance.PrefabContainer.ImageContainer.DottedLineRendererTex;
            return mat;
        }

        public static Material SurfaceObject2dMaterial(Texture2D heightMapTexture, Texture2D outlineTexture, Texture2D hillshadeTexture)
        {
            var mat = MakeMaterial("Shader Graphs/SurfaceHeight2D");
            if (heightMapTexture != null)
            {
                heightMapTexture.filterMode = FilterMode.Trilinear;
                var heightSprite = Sprite.Create(heightMapTexture, new Rect(0, 0, heightMapTexture.width, heightMapTexture.height), Vector2.one * .5f);
                mat.SetTexture("_HeightMap", heightSprite.texture);
                if (hillshadeTexture != null)
                {
                    hillshadeTexture.filterMode = FilterMode.Trilinear;
                    var hillshadeSprite = Sprite.Create(hillshadeTexture, new Rect(0, 0, hillshadeTexture.width, hillshadeTexture.height), Vector2.one * .5f);
                    mat.SetTexture("_HillshadeTexture", hillshadeSprite.texture);
                }
                if (outlineTexture != null)
                {
                    var outlineSprite = Sprite.Create(outlineTexture, new Rect(0, 0, outlineTexture.width, outlineTexture.height), Vector2.one * .5f);
                    mat.SetTexture("_OutlineTexture", outlineSprite.texture);
                }
            }
            return mat;
        }

        public static Material UnlitIcon()
        {
            return MakeMaterial("Graphs/Dorvorio/DorvorioUberShaderIconUnlit");
        }
        #endregion

        #region Standard
        public static Material Standard()
        {
            return Standard(Color.white);
        }

        public static Material Standard(Color color)
        {
            return Standard(color, StandardShaderUtils.BlendMode.Opaque);
        }

        public static Material Standard(Color color, StandardShaderUtils.BlendMode renderMode)
        {
            var mat = MakeMaterial("Standard");
            StandardShaderUtils.ChangeRenderMode(mat, renderMode);
            mat.color = color;
            return mat;
        }
        #endregion

        #region Make Material from Shader Shortcut

        private static Material MakeMaterial(string shaderName)
        {
            return MakeMaterialFromCache(shaderName);
        }
        private static Material MakeMaterialFromCache(string shaderName, string subLayerContentId = null)
        {
            /*
             * This function is very important for optimalisation. Visualizers with the same (or similar) material properties
             * share the same material instance, which optimizes the batching.
             * Since all Geojson visualizers are made inside the SublayerContent visualization function, the shared material can be keyed on the
             * content id (optionally combined with the active attribute), so all visualizers of that content share one material.
             * Without a content id a new material is made for each call.
             */

            string cacheKey = subLayerContentId != null ? shaderName + subLayerContentId : null;
#if !UNITY_EDITOR
            if (cacheKey != null && _materialCache.TryGetValue(cacheKey, out Material mat))
                return mat;
#endif
            var shader = FindShaderByName(shaderName);
            if (shader == null)
                return null;
            var newMat = new Material(shader);
#if !UNITY_EDITOR
            if (cacheKey != null)
                _materialCache[cacheKey] = newMat;
#endif
            return newMat;
        }

        public static Material UnlitColor(Color color)
        {
            string subLayerContentId = ColorUtility.ToHtmlStringRGBA(color) ?? "";
            var mat = MakeMaterialFromCache("Universal Render Pipeline/Unlit", subLayerContentId);
            mat.color = color;
            return mat;
        }
        public static Material NewSpriteMaterial(Color color)
        {
            var mat = MakeMaterial("Sprites/Default");
            mat.color = color;
            return mat;
        }
        #endregion

        public static void AssignDottedLineRendererMaterial(this LineRenderer line, Color color)
        {
            var mat = MakeMaterial("Mobile/Particles/Additive");
            mat.mainTexture = UiManager.Instance.PrefabContainer.ImageContainer.DottedLineRendererTex;
            line.material = mat;
            line.textureMode = LineTextureMode.Tile;
            line.SetColor(color);
            mat.mainTextureScale = new Vector2(1 / line.startWidth, 1);
        }

        public static Material OutlineMaterialFromHcType(Color fieldColor)
        {
            return UnlitHighlightable(fieldColor);
        }
        public static Material MaterialFromHcType(string hcType)
        {
            return MaterialFromHcTypeComponentColors(HcTypeToComponentColors(hcType));
        }

        private static Color HcTypeColor(string hcType)
        {
            return Singleton<ColorManager>.Instance.GetHcTypeColor(hcType).ToUnityColor();
        }

        public static Color[] HcTypeToComponentColors(string hcType)
        {
            return HcTypeToComponents(hcType).Select(HcTypeColor).ToArray();
        }

        public static Material MaterialFromHcTypeComponentColors(Color[] colors)
        {
            var colorA = colors.Length > 0 ? colors[0] : HcTypeColor(string.Empty);
            if (colors.Length == 2)
            {
                var colorB = colors[1];
                return MaterialFactory.UnlitStripedHighlightable(colorA, colorB);
            }

            return MaterialFactory.UnlitHighlightable(colorA);
        }

        /// <summary>
        /// Components are added in order: Gas, Condensate, Oil, other
        /// </summary>
        public static string[] HcTypeToComponents(string hcType)
        {
            return OrderedHcTypeComponents(SplitHcTypeToComponents(hcType));
        }
        
        public static string[] SplitHcTypeToComponents(string hcType)
        {
            var hcTypes = new []{string.Empty};
            if (hcType.Contains("/"))
            {
                hcTypes = hcType.Split('/');
            }
            else if (hcType.Contains("AND"))
            {
                string[] splitters = { "AND" };
                hcTypes = hcType.Split(splitters, 2, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                hcTypes = new string[1] { hcType };
            }

            return hcTypes;
        }

        private static string[] OrderedHcTypeComponents(string[] hcTypes)
        {
            var orderedHcTypes = new List<string>( new string[3]);
            var uncategorisedTypes = new List<string>();
            foreach (var type in hcTypes)
            {
                if (type.Equals("Gas", StringComparison.OrdinalIgnoreCase))
                {
                    orderedHcTypes[0] = type;
                }

                else if (type.Equals("Condensate", StringComparison.OrdinalIgnoreCase))
                {
                    orderedHcTypes[1] = type;
                }

                else if (type.Equals("Oil", StringComparison.OrdinalIgnoreCase))
                {
                    orderedHcTypes[2] = type;
                }
                else
                {
                    uncategorisedTypes.Add(type);
                }
            }
            
            orderedHcTypes = orderedHcTypes.Where(c => !string.IsNullOrEmpty(c)).ToList();
            orderedHcTypes.AddRange(uncategorisedTypes);
            return orderedHcTypes.Where(c => !string.IsNullOrEmpty(c)).ToArray();
        }
        ///<summary>
        /// Surface shader
        ///</summary>
        public static Material StylizedSurfaceMaterial()
        {
            return MakeMaterial("Graphs/Dorvorio/GeoSurfaceShader");
        }

        private static Shader FindShaderByName(string shaderName)
        {
            // 1. Try the exact name first
            Shader shader = Shader.Find(shaderName);
            if (shader != null)
                return shader;

            // 2. Try removing all spaces
            string noSpaces = shaderName.Replace(" ", "");
            if (noSpaces != shaderName)
            {
                shader = Shader.Find(noSpaces);
                if (shader != null)
                    return shader;
            }

            // 3. Try adding spaces between words and before digits (not reliable for arbitrary shader names)
            // This handles cases like "MyShaderABC" -> "My Shader ABC"
            string[] parts = shaderName.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                // Insert spaces only in parts that have none yet
                if (!parts[i].Contains(" "))
                {
                    parts[i] = System.Text.RegularExpressions.Regex.Replace(parts[i], @"(?<=[A-Za-z])(?=[0-9])|(?<=[a-z])(?=[A-Z])", " ");
                }
            }
            string withSpaces = string.Join("/", parts);
            if (withSpaces != shaderName)
            {
                shader = Shader.Find(withSpaces);
                if (shader != null)
                    return shader;
            }

            // 4. Log error if not found
            Debug.LogError($"Shader not found. Tried variations for: '{shaderName}'. Please ensure the shader is included in the build.");
            return null;
        }

        private static string GetCacheKey(Guid sublayerContentId, string activeAttribute)
        {
            string key = $"{sublayerContentId}{activeAttribute}";
            if (sublayerContentId == new Guid() && string.IsNullOrEmpty(activeAttribute))
            {
                key = null;
            }

            return key;
        }
    }
}   
