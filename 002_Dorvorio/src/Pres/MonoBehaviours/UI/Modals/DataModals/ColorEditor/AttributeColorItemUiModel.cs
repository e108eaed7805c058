/*
 * Data for one row of the attribute list: the attribute name it shows and an optional callback
 * that the row invokes with that name when clicked.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class AttributeColorItemUiModel
    {
        public string AttributeName { get; set; }
        public Action<string> AttributeSelected { get; set; }

        public AttributeColorItemUiModel(string name)
        {
            AttributeName = name;
        }
    }
}
