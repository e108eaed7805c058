/*
 * Wraps one import option button so that its click is forwarded through the OnClick delegate and
 * hovering fades an arrow in and out. InitButton must run before use, and SetTheme recolours the
 * button's graphics and restyles its three texts.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import
{
    public class ImportButtonUi : HoverActionController
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private TMP_Text _header;
        [SerializeField]
        private TMP_Text _filetypesText;
        [SerializeField]
        private TMP_Text _description;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _arrow;
        [SerializeField]
        private FadeableElement _arrowFader;

        public System.Action OnClick;
        
        public void InitButton()
        {
            // The lambda reads OnClick only when the click happens, so the caller may assign
            // OnClick after InitButton, as ImportModal.Init does.
            _button.onClick.AddListener(()=>OnClick?.Invoke());
            // The base Init gets the arrow fader's Show with 0f and its Hide with an exit delay of
            // 0.2f. HideImmediate then makes the arrow start hidden, whatever state it had in the
            // scene.
            Init(_arrowFader.Show, 0f , _arrowFader.Hide, exitDelay : 0.2f);
            _arrowFader.HideImmediate();
        }


        public void SetTheme(IUiStyle style)
        {
            // The Dark selectable colours are applied to the button and all five listed graphics.
            _button.SetSelectableColors(SelectableStyle.Dark, new Graphic[]{_icon, _arrow, _header, _filetypesText, _description});
            
            foreach (var text in new[] { _header, _filetypesText, _description }) 
                text.StyleTextKeepSize();
        }
    }
}
