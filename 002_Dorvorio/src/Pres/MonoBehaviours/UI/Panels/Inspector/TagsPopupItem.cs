/*
 * One tag toggle in the tags popup. It shows the tag's icon and tints the button with the tag
 * color, at alpha 1 when the object carries the tag and at 0.2 when it does not. A click adds the
 * object to the tag's referenced objects or removes it, then updates the tint.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector
{
    public class TagsPopupItem : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Image _icon;

        private MapObjectTag _tag;
        
        private MapObject _mapObject;
        
        public TagsPopupItem Init(MapObjectTag tag, MapObject mapObject)
        {
            _tag = tag;
            _mapObject = mapObject;
            _icon.sprite = tag.GetSpriteFromId();
            // Items come back from a pool and are reinitialized, so old listeners are cleared
            // first; otherwise one click would also toggle the previous tag or object.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() =>
            {
                // The tagged state is read again at click time, so a change made elsewhere since
                // Init is taken into account before toggling.
                var tagged = tag.IsTagged(mapObject);
                if (tagged)
                {
                    tag.ReferencedTaggedMapObjects.Remove(mapObject);
                }
                else
                {
                    tag.ReferencedTaggedMapObjects.Add(mapObject);
                }
                SetTaggedVisuals(!tagged);
            });
            SetTaggedVisuals(_tag.IsTagged(_mapObject));
            return this;
        }

        private void SetTaggedVisuals(bool isTagged)
        {
            _button.SetTintedSelectableColor(_tag.Color.Alpha(isTagged ? 1 : 0.2f));
        }
    }
}
