/*
 * Loader contract that reads all surfaces from a source, or one surface from a file, text or raw
 * stored text.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Surfaces;

public interface ISurfaceIo
{
    IList<ISurface> LoadAll(string source);
    ISurface LoadFromText(string text);
    ISurface LoadFromFile(string source);
    ISurface LoadFromRawDataCosmos(string text);
}
