/*
 * Joins a point object and content model to replaceable raw wellpath data.
 */
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.Wellpath
{
    public interface IWellpathPres : IPointObject, IContentModel
    {
        IWellpathRaw Data { get; set; }
    }
}
