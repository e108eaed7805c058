using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// A named, coloured depth interval from well metadata (lithology, facies, environments),
    /// with its top and base in measured depth.
    /// </summary>
    public abstract class WelltopBase : IWelltop
    {
        public string Name { get; }
        public float TopDepth { get; }
        public float BaseDepth { get; }
        public FloatRange DepthRange => new FloatRange(TopDepth, BaseDepth);
        /// <summary>
        /// The colour is looked up once and then cached.
        /// </summary>
        public Color Color => _color ??= GetColor();

        Color? _color;

        protected WelltopBase(string name, double topDepth, double baseDepth)
        {
            Name = name;
            TopDepth = (float)topDepth;
            BaseDepth = (float)baseDepth;
        }

        protected abstract Color GetColor();

        /// <summary>
        /// The colour of name in the dataset's colour set, or fallback when the set lacks it.
        /// </summary>
        protected static Color GetDatasetColor(string name, string dataset, Color fallback)
        {
            return StratigraphyExtensions.TryGetColorFromDataset(name ?? string.Empty, dataset, out Color color) ? color : fallback;
        }

        /// <summary>
        /// Reads metadata values that hold either a bare array of rows or an object with the array
        /// under key.
        /// </summary>
        internal static T[] ParseRows<T>(object values, string key)
        {
            var token = values as JToken ?? JToken.Parse(values.ToString());
            if (token is JObject obj)
            {
                token = obj[key] ?? obj.Properties().Select(p => p.Value).FirstOrDefault(v => v is JArray);
            }
            return token?.ToObject<T[]>() ?? Array.Empty<T>();
        }
    }
}
