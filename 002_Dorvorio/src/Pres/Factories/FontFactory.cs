/*
 * Loads fonts from Unity Resources by fixed path; OpenSansRegular asks Resources.Load for the font
 * on every call, which returns null if no Font asset exists at that path.
 */
using Dorvorio.Pres.MonoBehaviours.Container;
using UnityEngine;

namespace Dorvorio.Pres.Factories
{
    public static class FontFactory
    {
        private static FontContainer _fontContainer;

        private static FontContainer FontContainer => _fontContainer != null
            ? _fontContainer
            : _fontContainer = UnityEngine.Object.FindObjectOfType<PrefabContainer>().FontContainer;
        
        public static Font OpenSansRegular() => LoadFont("Fonts/OpenSans-Regular");

        private static Font LoadFont(string path) => Resources.Load<Font>(path);
    }
}
