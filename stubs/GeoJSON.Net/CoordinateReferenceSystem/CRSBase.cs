// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.CoordinateReferenceSystem
{
    /// <summary>
    /// A coordinate reference system with its type and its "properties" member.
    /// </summary>
    [JsonConverter(typeof(CrsConverter))]
    public abstract class CRSBase : ICRSObject
    {
        /// <inheritdoc />
        public CRSType Type { get; protected set; }

        /// <summary>
        /// The system's properties ("name", or "href" and "type").
        /// </summary>
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A system given by name, e.g. "EPSG:4326".
    /// </summary>
    public class NamedCRS : CRSBase
    {
        /// <summary>
        /// Creates the system from its name.
        /// </summary>
        public NamedCRS(string name)
        {
            Type = CRSType.Name;
            Properties["name"] = name;
        }
    }

    /// <summary>
    /// A system given by a link to its definition.
    /// </summary>
    public class LinkedCRS : CRSBase
    {
        /// <summary>
        /// Creates the system from its link and the link's format.
        /// </summary>
        public LinkedCRS(string href, string type = "")
        {
            Type = CRSType.Link;
            Properties["href"] = href;
            if (!string.IsNullOrEmpty(type))
            {
                Properties["type"] = type;
            }
        }
    }

    /// <summary>
    /// The system of a "crs": null member, for which no system is given.
    /// </summary>
    public class UnspecifiedCRS : ICRSObject
    {
        /// <inheritdoc />
        public CRSType Type => CRSType.Unspecified;
    }
}
