/*
 * Base contract for info panel attachments: a permission object with content id, file name and
 * source.
 */
using System;
using Dorvorio.Core.PermissionHandling;

namespace Dorvorio.Models.Media
{
    public interface IInfoPanelAttachment : IPermissionObject
    {
        Guid ContentId { get; }
        string FileName { get; }
        string Source { get; }
    }
}
