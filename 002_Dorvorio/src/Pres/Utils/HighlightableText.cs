using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.Utils
{
    [RequireComponent(typeof(Text))]
    public class HighlightableText : Selectable
    {
        private Text _text;

        // Start is called before the first frame update
        public void Start() {
            _text = this.GetComponent<Text>();
            // The Text needs raycastTarget so this Selectable can get pointer events.
            _text.raycastTarget = true;
        }
    }
}
