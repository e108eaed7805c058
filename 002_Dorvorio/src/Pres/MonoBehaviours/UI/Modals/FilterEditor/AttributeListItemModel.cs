/*
 * Carries one attribute for the filter editor. It holds the attribute with its content type and
 * source, and the add and delete callbacks that the list row invokes. It also holds state shared
 * with the row, such as the expand watchable and the id of the related filter row.
 */
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Internal.Filters;
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class AttributeListItemModel
    {
        /// <summary>
        /// Attribute and FilterContentType are fixed at construction; the group looks up rows by
        /// the attribute's name and this content type.
        /// </summary>
        public readonly FilterAttribute Attribute;
        public string AttributeSource = string.Empty;
        public Action<AttributeListItemModel> OnAdd;
        public Action<Guid> OnDelete;
        public readonly string FilterContentType;

        public bool IsEditMode { get; set; }
        public bool NewDataType { get; set; }
        public BoolWatchable ViewAttributeParameter { get; set; }
        public Guid FilterRowId { get; set; }

        public AttributeListItemModel(FilterAttribute attribute, 
            string filterContentType, string source, bool newDataType = false)
        {
            Attribute = attribute;
            NewDataType = newDataType;
            // Each model gets its own watchable, starting closed.
            ViewAttributeParameter = new BoolWatchable(false);
            FilterContentType = filterContentType;
            IsEditMode = false;
            AttributeSource = source;
        }
    }
}
