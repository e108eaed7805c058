/*
 * Popup with add-image, duplicate and delete buttons for a slide. The caller supplies all three
 * callbacks through SetButtons each time the popup is used.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel
{
    public class SlideActionsPopup : PopupPanel
    {
        [SerializeField] private Button _imageButton;
        [SerializeField] private Button _duplicateButton;
        [SerializeField] private Button _deleteButton;
        
        public void SetButtons(UnityAction addImage, UnityAction duplicate, UnityAction delete)
        {
            // Old listeners are removed first, so a click runs only the callbacks from the latest
            // SetButtons call. Callbacks for a slide handled earlier are dropped.
            Clear();
            
            _imageButton.onClick.AddListener(addImage);
            _duplicateButton.onClick.AddListener(duplicate);
            _deleteButton.onClick.AddListener(delete);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var button in new []{_imageButton, _duplicateButton, _deleteButton})
            {
                button.StyleSelectable(style);
            }
        }

        private void Clear()
        {
            _imageButton.onClick.RemoveAllListeners();
            _duplicateButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.RemoveAllListeners();
        }
    }
}
