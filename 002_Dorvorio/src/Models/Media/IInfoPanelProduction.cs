/*
 * An info panel attachment that points to a production profile through its parent id and names.
 */
using System;

namespace Dorvorio.Models.Media
{
    public interface IInfoPanelProduction : IInfoPanelAttachment
    {
        Guid ProductionProfileParentId { get; }
        string ResourceClassName { get; }
        string ProductionProfileName { get; }
    }
}
