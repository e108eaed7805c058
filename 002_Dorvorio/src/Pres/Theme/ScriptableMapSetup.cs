using System;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// A map setup kept as an asset in the scene (general setups and each theme's own one).
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Theme/Assets/Map Setup")]
    public class ScriptableMapSetup : ScriptableObject
    {
        [SerializeField]
        private string _contentId;

        [SerializeField]
        private string _mapName;

        [SerializeField]
        private Color _mapBackgroundColor = new Color(0.11f, 0.13f, 0.16f);

        /// <summary>
        /// Id of the setup as stored in the user preferences; an unset or unreadable id gives an id
        /// made from the asset's name, so it stays the same from run to run.
        /// </summary>
        public Guid ContentId
        {
            get
            {
                if (Guid.TryParse(_contentId, out var id))
                {
                    return id;
                }
                using var md5 = System.Security.Cryptography.MD5.Create();
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(MapName ?? string.Empty)));
            }
        }

        /// <summary>Display name; the asset's name when unset.</summary>
        public string MapName => string.IsNullOrEmpty(_mapName) ? name : _mapName;

        /// <summary>Background colour of the map camera.</summary>
        public Color MapBackgroundColor => _mapBackgroundColor;
    }
}
