/*
 * Something of a plot item type that SetData fills from well metadata and that reports a bool.
 */
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Models.NOD.Wells
{
    public interface IWellMetadataObject
    {
	    PlotItemType Type { get; }
	    string Source { get; }
	    bool HasData { get; }
	    bool SetData(WellMetadata source);
    }
}
