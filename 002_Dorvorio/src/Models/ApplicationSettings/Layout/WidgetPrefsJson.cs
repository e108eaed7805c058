using System;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The JSON form of a widget's prefs. Made from null, it reads back as null.
    /// </summary>
    [Serializable]
    public class WidgetPrefsJson : ISerializable<IWidgetPrefs>
    {
        public bool Open;
        public bool Locked;
        public float X;
        public float Y;
        /// <summary>False when made from null prefs.</summary>
        public bool HasValue;

        public WidgetPrefsJson() { }

        public WidgetPrefsJson(IWidgetPrefs source)
        {
            if (source == null) return;
            HasValue = true;
            Open = source.Open;
            Locked = source.Locked;
            X = source.Position.x;
            Y = source.Position.y;
        }

        public IWidgetPrefs ToNiceObject()
        {
            return HasValue ? new WidgetPrefs(Open, Locked, new UnityEngine.Vector2(X, Y)) : null;
        }
    }
}
