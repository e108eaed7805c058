using Dorvorio.Models.NOD.Wells;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// A search response whose result is a list of metadata records (type, source and values), as
    /// the licence data of the Velvotia data set is read.
    /// </summary>
    public class RootObject
    {
        public WellMetadata[] Result { get; set; }
        public bool Success { get; set; }
    }
}
