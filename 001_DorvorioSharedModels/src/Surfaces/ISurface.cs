/*
 * Contract for a named surface with a multipolygon outline and content identity. It carries a UTM
 * zone and position, domain, geodetic datum, coordinate helpers, free-form properties, GDAL
 * metadata and an original image held as a string.
 */
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Surfaces;

public interface ISurface : IMultiPolygonObject, IContentModel
{ 
    string Name { get; }
    DataType DataType { get; }
    int UtmZone { get; }

    UtmCoordinate UtmPosition { get; set; }
    Domain Domain { get; set; }
    string GeodeticDatum { get; set; }
    SurfaceCoordinateUtilities SurfaceCoordinateUtilities { get; set; } 

    Dictionary<string, object> SurfaceProperty { get; set;  }

    GdalMetaData Metadata { get; set;  }
    string OriginalImagePng { get; set; }
}
