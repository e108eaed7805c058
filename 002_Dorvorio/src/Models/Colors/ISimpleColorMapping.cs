/*
 * Defines three color content types. One refers to a library color by id and has no RGB value
 * until one is set; another is a named RGB color marked non-custom when built. The third wraps a
 * color mapping and loads its permissions, but only mappings not named exactly "Default" get a
 * PermissionLoader, which is refreshed at once in the constructor; for "Default" the loader stays
 * null.
 */
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;

namespace Dorvorio.Models.Colors
{
    public class ColorFromLibrary : IMappedColor
    {
        public Guid ContentId { get; set; }
        public RGB? Color { get; set; }

        public ColorFromLibrary(Guid contentId)
        {
            ContentId = contentId;
            Color = null;
        }
    }

    public class ColorRGB : IContentModel
    {
        public string ContentType => "ColorRGB";

        public Guid ContentId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public RGB Color { get; set; }

        public bool IsCustom { get; set; }

        public ColorRGB(Guid contentId, string type, string name, RGB color)
        {
            ContentId = contentId;
            Type = type;
            Name = name;
            Color = color;
            IsCustom = false;
        }
    }

    public class PermissionColorMapping : IPermissionObject
    {
        public ColorMapping Mapping { get; set; }

        public PermissionLoader PermissionLoader { get; }

        public PermissionColorMapping(ColorMapping mapping)
        {
            Mapping = mapping;
            // Case-sensitive comparison, and mapping must be non-null. The loader is read-only, so
            // replacing Mapping later does not rebuild it.
            if (Mapping.Name != "Default")
            {
                PermissionLoader = new PermissionLoader(Mapping.ContentId, Mapping.Name);
                PermissionLoader.Refresh();
            }
        }
    }
}
