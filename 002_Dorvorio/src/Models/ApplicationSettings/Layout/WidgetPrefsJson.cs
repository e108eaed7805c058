using System;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The JSON form of a widget's prefs. Made from null (a widget not built yet), it reads back
    /// as closed prefs, so a stored layout has an entry for every widget.
    /// </summary>
    [Serializable]
    public class WidgetPrefsJson : ISerializable<IWidgetPrefs>
    {
        public bool Open;
        public bool Locked;
        public float X;
        public float Y;

        public WidgetPrefsJson() { }

        public WidgetPrefsJson(IWidgetPrefs source)
        {
            if (source == null) return;
            Open = source.Open;
            Locked = source.Locked;
            X = source.Position.x;
            Y = source.Position.y;
        }

        public IWidgetPrefs ToNiceObject()
        {
            return new WidgetPrefs(Open, Locked, new UnityEngine.Vector2(X, Y));
        }
    }
}
