/*
 * A discovery's description text with its NPD id, update date and sync date.
 */
using System;

namespace Dorvorio.Models.NPD.Discoveries
{
    public interface IDiscoveryDescription
    {
        string DiscoveryName { get; }
        string DescriptionText { get; }
        int NpdIdDiscovery { get; }
        DateTime DescriptionDateUpdated { get; }
        DateTime DatesyncNpd { get; }

    }
}
