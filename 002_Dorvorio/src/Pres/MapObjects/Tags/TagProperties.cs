/*
 * Plain value struct of a tag's name, description, icon index and colour.
 */
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.Tags
{
    public struct TagProperties
    {
        public string Name;
        public string Description;
        public int IconIndex;
        public Color Color;
    }
}
