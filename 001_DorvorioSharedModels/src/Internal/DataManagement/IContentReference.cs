using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    /// <summary>
    /// Points from one item to another. The target type is given twice, as a free string and as a
    /// DataType.
    /// </summary>
    public interface IContentReference
    {
        /// <summary>
        ///     Data type of the other data item (e.g. structuralElement, playOutline).
        /// </summary>
        string ReferenceContentType { get; }

        /// <summary>
        ///     Guid of the other data item.
        /// </summary>
        Guid ReferenceContentId { get; }

        /// <summary>
        ///     Data type of the other data item (e.g. structuralElement, playOutline).
        /// </summary>
        DataType ReferenceDataType { get; }

        /// <summary>
        ///     Name of the other referenced content.
        /// </summary>
        string ReferenceContentName { get; }
    }
}
