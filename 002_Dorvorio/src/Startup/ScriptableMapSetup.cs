using UnityEngine;

namespace Dorvorio.Startup
{
    /// <summary>
    /// A map setup kept as an asset in the scene (the general setups MainSceneInit offers).
    /// </summary>
    public class ScriptableMapSetup : ScriptableObject
    {
        [SerializeField] private string _contentId;
        [SerializeField] private string _mapName;
        [SerializeField] private Color _mapBackgroundColor = Color.black;

        public string ContentId => _contentId;
        public string MapName => _mapName;
        public Color MapBackgroundColor => _mapBackgroundColor;
    }
}
