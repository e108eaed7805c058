/*
 * Collapsible sidebar: a toggle slides and fades the list in or out and rotates the toggle's
 * arrow, and RefreshTags fills the list with one image per tag of a map object.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public class InfoPanelSidebarUi : MonoBehaviour
    {
        public RectTransform Content => _list;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private RectTransform _list;
        public bool IsOpen { get; private set; }
        /// <summary>
        /// How far left, in local units, the list slides when closed.
        /// </summary>
        private const float Offset = 30;
        public static float ButtonSize => 22f;

        /// <summary>
        /// Starts closed, and the toggle's value change then drives SetOpen.
        /// </summary>
        public InfoPanelSidebarUi Init()
        {
            _toggle.onValueChanged.AddListener(SetOpen);
            SetOpen(false);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _toggle.SetSelectableColors();
            _toggle.transform.GetChild(0).GetComponent<Image>().color = style.IconColor;
            _list.GetComponent<Image>().color = style.UiLight;
            _list.GetComponent<SoftShadow>().effectColor = style.UiDropShadowColor;
            // Every button in the list gets icon colors and a square size of ButtonSize, 22.
            foreach (var child in _list.GetComponentsInChildren<Button>())
            {
                child.SetSelectableColors(SelectableStyle.Icon);
                child.RectTr().sizeDelta = Vector2.one * ButtonSize;
            }
        }

        public void SetOpen(bool open)
        {
            if(EventSystem.current.currentSelectedGameObject != _toggle) _toggle.isOn = open;
            IsOpen = open;
            // All four tweens last 0.2 seconds. The list moves between x 0 and -30 and fades, the
            // toggle widens from 20 to 40, and its first child turns 180 degrees.
            _list.DOLocalMoveX(open ? 0 : -Offset, 0.2f);
            _list.GetComponent<CanvasGroup>().DOFade(open ? 1 : 0, 0.2f);
            _toggle.RectTr().DOSizeDelta(new Vector2(open ? 40 : 20, 25), 0.2f);
            _toggle.transform.GetChild(0).transform.DOLocalRotate(Vector3.forward * (open ? 180 : 0), 0.2f);
        }

        public void RefreshTags(MapObject mapObject)
        {
            // Old tags are found by the name "Tag" given at creation. Unity destroys them at the
            // end of the frame, so calling Destroy does not disturb this loop.
            foreach (Transform child in _list) if (child.name == "Tag") Object.Destroy(child.gameObject);
            var tags = TagsManager.Instance.GetTags(mapObject);
            foreach (var tag in tags)
            {
                // Each tag becomes a 20 by 20 image in the tag's color that keeps its sprite's
                // aspect.
                var tagUi = UiSetupProvider.NewImageObject("Tag", _list, tag.Color, tag.GetSpriteFromId(), false).rectTransform;
                tagUi.GetComponent<Image>().preserveAspect = true;
                tagUi.sizeDelta = Vector2.one * 20;
            }
        }
    }
}
