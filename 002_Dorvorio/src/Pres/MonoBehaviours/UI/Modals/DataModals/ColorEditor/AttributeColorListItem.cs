/*
 * Row view for one attribute: it shows the model's name in the button's first child text and, on
 * click, passes that name to the model's AttributeSelected callback. Theme styling is applied
 * once, on the first Init, and each later Init rebinds the row to new data.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class AttributeColorListItem : TableViewRow<AttributeColorItemUiModel>
    {
        public Button ColorableAttribute;
        
        private bool _baseInited;
        private AttributeColorItemUiModel _attributeColorItemModel;

        /// <summary>
        /// The flag makes styling run only once per row object, however often Init is called.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInited)
            {
                return;
            }
            _baseInited = true;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        public override void Init(AttributeColorItemUiModel data)
        {
            BaseInit();
            // Removing the handler before adding it keeps one click listener when a row is reused
            // for several models; without it, each reuse would add another call per click.
            Clear();
            ColorableAttribute.transform.GetChild(0)
                .GetComponent<TMP_Text>().text = data.AttributeName;
            _attributeColorItemModel = data;
            ColorableAttribute.onClick.AddListener(GetColorAttributes);
        }

        private void Clear()
        {
            ColorableAttribute.onClick.RemoveListener(GetColorAttributes);
        }

        private void GetColorAttributes()
        {
            // The ?. skips the call when no callback was set.
            _attributeColorItemModel.AttributeSelected?.Invoke(_attributeColorItemModel.AttributeName);
        }

        public override void SetTheme(IUiStyle style)
        {
            ColorableAttribute.StyleButton(style);
        }
    }
}
