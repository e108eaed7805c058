// Stand-in for TextMesh Pro (TMPro), written from this project's calls.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A TextMesh Pro font (an asset; only held here).
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The source font, if any.</summary>
        public Font sourceFontFile;
    }
}
