/*
 * Contract to load point surfaces from a source and save one surface to a destination.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Surfaces
{
    public interface ISurfaceXyzIo
    {
        IList<ISurfaceXyz> Load(string source);
        void Save(string destination, ISurfaceXyz surface);
    }
}
