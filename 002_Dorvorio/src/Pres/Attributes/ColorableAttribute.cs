using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SolmeRex.Unity.Framework.Core.Diagnostics;
using UnityEngine;
using UnityEngine.Playables;
using Debug = SolmeRex.Unity.Framework.Core.Diagnostics.Debug;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Filters;

namespace Dorvorio.Pres.Attributes
{
    /// <summary>
    /// Component for map objects that defines what colors an object should be given specific attributes/values
    /// </summary>
    public class ColorableAttribute
    {

        public bool HasAttributes => HasPresetColor();

        private List<string> _attributeNames;

        public string[] AttributeWithPresetColor;

        public ParamValue ActiveAttribute { get; private set; }

        readonly MapObjectSubLayer _subLayer;

        public ColorableAttribute(MapObjectSubLayer dataLayer)
        {
            
            // Tracking and vector map layers get no colouring, so _subLayer and the attribute
            // lists stay null for them and HasAttributes is false.
            if (dataLayer.DataType == DataType.Tracking || dataLayer.DataType == DataType.VectorMap)
            {
                return;
            }
            


            _subLayer = dataLayer;
            // A single empty entry counts as no preset colours in HasPresetColor until real
            // attributes are found.
            AttributeWithPresetColor = new[] { string.Empty };
            _attributeNames = new List<string>();

            // The colour sections come with the start's colour answers; resolution waits for them,
            // so the list does not depend on which answer comes first.
            Singleton<ColorManager>.Instance.CallOnColorDataLoaded(() =>
            {
                var filterAttributes = FilterManager.Instance.AdvancedFilterAttributes;
                // When filter attributes are not loaded yet, resolution is deferred until
                // FilterManager raises OnAvailableFilterAttribute; GetFilterAttribute unsubscribes
                // once it has run to the end.
                if ( filterAttributes.Count == 0)
                {
                    FilterManager.Instance.OnAvailableFilterAttribute += GetFilterAttribute;
                }
                else
                {
                    GetFilterAttribute(filterAttributes);
                }
            });
        }
        
        private void GetFilterAttribute(List<FilterAttributes> obj)
        {
            
            // Early returns keep the subscription, so a later, non-empty attribute list can still
            // configure this layer.
            if (obj.Count == 0)
            {
                return;
            }
            
            var filterAttributes = obj.Where(x => x.FilterDataType != DataType.Tracking.ToString())
                .Select(y => y.FilterDataType).ToList();

            if (!filterAttributes
                .Contains(_subLayer.DataType.ToString()))
            {
                return;
            }
            
            // get all attributes under the DataType of the sub layer
            var atts = obj.Where(x => x.FilterDataType == _subLayer.DataType.ToString())
                .SelectMany(x => x.Attributes).ToList();

            if (atts.Count == 0)
            {
                return;
            }

            // get columns for colorable attributes
            // add "Theme" as an additional attribute for the objects of the sub layer
            _attributeNames = atts.Select(x => x.Name).ToList();
            // The layer theme is offered as one more colourable attribute, named "<layer name>
            // theme".
            _attributeNames.Add(_subLayer.Name + " theme");
            
            //check that the attributes are mapped to colors

            AttributeWithPresetColor = GetPresetColorAttributes().ToArray();
            // Must run after AttributeWithPresetColor is filled, because SetActiveAttribute picks
            // its first entry as the fallback.
            SetActiveAttribute();

            if (AttributeWithPresetColor.Length != 0)
            {
                // Attribute values are fetched for the objects the layer holds now, and again
                // whenever the layer's object collection changes.
                SetPresetColorValues();
                _subLayer.OnMapObjectCollectionChanged += SetPresetColorValues;
            }

            FilterManager.Instance.OnAvailableFilterAttribute -= GetFilterAttribute;
        }

        /// <summary>
        /// Prevents null Exception when setting ActiveColorAttribute to null
        /// </summary>
        /// <returns> True if any colorable attributes were found and ActiveColorAttribute exists</returns>
        bool HasPresetColor()
        {
            if (AttributeWithPresetColor == null)
                return false;

            if (AttributeWithPresetColor.Length != 0)
                return AttributeWithPresetColor.Any(presetColorAttribute => presetColorAttribute != string.Empty);
            return false;
        }

        void SetPresetColorValues()
        {
            // The theme entry is excluded because it is not an attribute stored on the objects.
            string[] allAttributes = AttributeWithPresetColor.Where(x => x != _subLayer.Name + " theme").ToArray();
            Singleton<ContentManager>.Instance.GetColorAttributeValues(_subLayer, allAttributes);
        }

        void SetActiveAttribute()
        {
            var allAttributes = AttributeWithPresetColor.ToList();
            // there is an active attribute set
            if (!string.IsNullOrEmpty(_subLayer.Settings.ActiveColorAttribute.ValueName))
            {
                if (AttributeWithPresetColor.Length == 0)
                {
                    Debug.LogWarning("AttributeWithPresetColor is null or empty — cannot set ActiveAttribute.");
                }
                else if (!allAttributes.Contains(_subLayer.Settings.ActiveColorAttribute.ValueName))
                {
                    // A stored attribute that no longer has a colour mapping is replaced by the
                    // first mapped attribute and written back to the layer settings.
                    ActiveAttribute = new ParamValue(AttributeWithPresetColor[0]);
                    _subLayer.Settings.ActiveColorAttribute = ActiveAttribute;
                }
                else
                {
                    ActiveAttribute = _subLayer.Settings.ActiveColorAttribute;
                }
            }
            else
            {

                if (AttributeWithPresetColor != null && AttributeWithPresetColor.Length > 0)
                {
                    ActiveAttribute = new ParamValue(AttributeWithPresetColor[0]);
                    _subLayer.Settings.ActiveColorAttribute = ActiveAttribute;
                }
                else
                {
                    Debug.LogWarning("AttributeWithPresetColor is null or empty — cannot set ActiveAttribute.");
                }
            }
            AttributeWithPresetColor = allAttributes.ToArray();
        }

        List<string> GetPresetColorAttributes()
        {
           // Keeps only attributes whose colour attribute name exists in
           // ColorManager.ColorSections.
           var presetAttributes = _attributeNames.Where(item => Singleton<ColorManager>.Instance.ColorSections.Contains(Singleton<ColorManager>.Instance.ColorAttributeName(item))).ToList();

           return presetAttributes.Distinct().ToList();
       
        }

        /// <summary>
        /// For "Theme" the active attribute becomes "&lt;layer name&gt; theme", while the settings
        /// keep the plain "Theme" value with the parameter.
        /// </summary>
        public void ChangeActiveAttribute(string activeAttribute, string parameterValue = null)
        {
            // if user selects the same attribute as the current active attribute and parameter value is null, return without any further processing
            if (ActiveAttribute.ValueName == activeAttribute && parameterValue == null)
            {
                return;
            }

            // the active attribute is a colorable attribute
            ActiveAttribute = activeAttribute == "Theme" ? new ParamValue($"{_subLayer.Name} {activeAttribute.ToLower()}") : new ParamValue(activeAttribute, new[] { parameterValue });
            _subLayer.Settings.ActiveColorAttribute = new ParamValue(activeAttribute, new[] { parameterValue });

        }

        /// <summary>
        /// Set the material properties for a map object based on color map
        /// </summary>
        /// <param name="mapObject"></param>
        /// <returns>Material properties of the map object</returns>
        public MaterialProperties GetMaterialProperties(MapObject mapObject)
        {
            var colors = new[] { Color.gray, Color.gray };
               
            
            // Objects without attribute values are drawn solid grey.
            if (mapObject.ColorableAttributeDict == null || mapObject.ColorableAttributeDict.Count == 0)
            {
                Debug.LogError("Attribute value missing for mapObject");
                return new  MaterialProperties(new[] { Color.gray, Color.gray }, MaterialType.Solid);
            }

            // The key check ignores case but the indexer uses the dictionary's own comparer, so a
            // case-only mismatch relies on that comparer.
            var value = mapObject.ColorableAttributeDict.Keys.Contains(ActiveAttribute.ValueName,
                StringComparer.OrdinalIgnoreCase)
                ? GetAttributeValue(mapObject.ColorableAttributeDict[ActiveAttribute.ValueName])
                : ""  ;

            var activeColorAttribute = Singleton<ColorManager>.Instance.ColorAttributeName(ActiveAttribute.ValueName);
            
            var allColors =
                Singleton<ColorManager>.Instance.CombinedColor(activeColorAttribute);

            if (allColors.Any() && allColors.Keys.Contains(value, StringComparer.OrdinalIgnoreCase))
            {
                // Lookup uses the lowercased value, so the colour mapping keys are expected to be
                // lowercase.
                var rgb = allColors[value.ToLower()];
                colors = new[] { rgb.ToUnityColor(), rgb.ToUnityColor() };
            }

            var materialProperties = new MaterialProperties(colors, MaterialType.Solid);
            // Only "Hydrocarbon type" can produce stripes; every other attribute stays solid.
            if ( Singleton<ColorManager>.Instance.ColorAttributeName(ActiveAttribute.ValueName) != "Hydrocarbon type")
            {
                return materialProperties;
            };
            
            var hcType = value.ToUpper();
            // A combined type such as "OIL/GAS" or "OIL AND GAS" is split into components, each
            // getting its own stripe colour.
            if (!hcType.Contains("/") && !hcType.Contains("AND"))
            {
                return materialProperties;
            }

            var hcComponents = MaterialFactory.HcTypeToComponents(hcType);
            
            if (colors.Length != hcComponents.Length)
            {
                Debug.LogError($"[ColorableAttribute] Mismatch between color array length ({colors.Length}) and hcComponents length ({hcComponents.Length})");
                // colors starts with two entries, so three components resize it to three before
                // the loop fills each slot.
                Array.Resize(ref colors, hcComponents.Length);
            }
            
            
            for (int i = 0; i < hcComponents.Length; i++)
            {
                var c = Singleton<ColorManager>.Instance.GetColor(activeColorAttribute, hcComponents[i].ToLower());
                colors[i] = c.ToUnityColor() ; 
            }

           return new MaterialProperties(colors, MaterialType.Stripes);
           
        }

        /// <summary>
        /// Gets the value of an attribute; for a list, the single value that the color mapping uses.
        /// The color mapping is per attribute and not per attribute and an additional value
        /// </summary>
        /// <param name="mapObjectAttributeVal"></param>
        /// <returns> An Attribute value </returns>
        private string GetAttributeValue( object mapObjectAttributeVal)
        {
            var value = "";
                     
            if (mapObjectAttributeVal is List<string> s)
            {
                // For list values, "Licensees" yields the selected licensee only if the object has
                // it, and "Hc Type"/"Hc Types" yields the first entry; any other list attribute
                // yields an empty string.
                switch (ActiveAttribute.ValueName)
                {
                    case "Licensees":
                        value = s.Contains(ActiveAttribute.Parameters.First(), StringComparer.OrdinalIgnoreCase) == true
                            ? ActiveAttribute.Parameters.First()
                            : "";
                        break;
                    
                    case "Hc Type" or "Hc Types":
                        value = s.Count == 0 ? "" : s.First();
                        break;
                }
            }
            else
            {
                value = mapObjectAttributeVal.ToString();
            }
      
            return value;
        }
        
        /// <summary>
        /// Gets the value of the active colorable attribute for a map object.
        /// </summary>
        /// <param name="mapObject"></param>
        /// <returns> An attribute value</returns>
        public string GetActiveAttributeValueForMapObject(MapObject mapObject)
        {
         
            if (!mapObject.ColorableAttributeDict.Keys.Contains(ActiveAttribute.ValueName, StringComparer.OrdinalIgnoreCase))
                return "";
            
            return GetAttributeValue(mapObject.ColorableAttributeDict[ActiveAttribute.ValueName]);

        }
    }


}
