using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    /// The geometry lives in the MultiPolygonObject base, built from surfacePolygon by both
    /// constructors.
    /// </summary>
    [System.Serializable]
    public class Surface : MultiPolygonObject, ISurface
    {

        /// <summary>
        ///     <para>Get the <see cref="ContentType"/> attached to the surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The ContentType attached to the surface.</para>
        /// </value>
        public string ContentType { get; }

        /// <summary>
        ///     <para>Gets the <see cref="ContentId"/> attached to the surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The ContentId attached to the surface.</para>
        /// </value>
        /// <example>
        ///     <para>In case the surface is attached to a group of surfaces the ContentId is
        ///     The unique ID</para>
        /// </example>
        public Guid ContentId { get; }
        
        /// <summary>
        ///     <para>Gets the name of the content.</para>
        /// </summary>
        /// <value>
        ///     <para>The name of the content.</para>
        /// </value>
        public string Name { get; }


        /// <summary>
        ///     <para>Gets the <see cref="DataType"/> attached to the surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The DataType attached to the surface.</para>
        /// </value>
        /// <example>
        ///     <para>You might want to dertermine if a surface is a height point cloud or an attribute
        ///     in this case you could check <see cref="DataType"/> and see if it's the correct type</para>
        /// </example>
        public DataType DataType { get; }
        
        /// <summary>
        /// Has no setter, so only the constructors can set it.
        /// </summary>
        public int UtmZone { get; }

        /// <summary>
        ///     <para>The <see cref="UtmCoordinate"/> of a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The UTM coordinates of a surface.</para>
        /// </value>
        public UtmCoordinate UtmPosition { get; set; }

        /// <summary>
        ///     <para>The <see cref="OriginalImagePng"/> of a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The original PNG image of a surface needed to regenerate certain data.</para>
        /// </value>
        public string OriginalImagePng { get; set; }

        /// <summary>
        ///     <para>Gets and sets the <see cref="Domain"/> attached to a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The domain attached to the surface.</para>
        /// </value>
        public Domain Domain { get; set; }

        /// <summary>
        ///     <para>Gets and sets the <see cref="GeodeticDatum"/> attached to a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The geodeticDatum attached to the surface.</para>
        /// </value>
        public string GeodeticDatum { get; set; }

        /// <summary>
        ///     <para>Gets and sets the <see cref="SurfaceCoordinateUtilities"/> attached to a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The <see cref="SurfaceCoordinateUtilities"/> attached to the surface.</para>
        /// </value>
        public SurfaceCoordinateUtilities SurfaceCoordinateUtilities { get; set; }

        /// <summary>
        ///     <para>Gets and sets the extra additional data attached to a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>Additional data attached to the surface.</para>
        /// </value>
        public Dictionary<String, Object> SurfaceProperty { get; set; }

        /// <summary>
        ///     <para>Gets and sets the Metadata <see cref="GdalMetaData"/> of the surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The Metadata attached to the surface.</para>
        /// </value>
        public GdalMetaData Metadata { get; set; }

        /// <summary>
        ///     <para>Basic Constructor</para>
        /// </summary>
        /// <value>
        ///     <para>The surface.</para>
        /// </value>
        public Surface(string surfaceName, Guid contentId, string contentType, DataType dataType, int utmZone, string geodeticDatum, MultiPolygon surfacePolygon) :
            base(surfacePolygon)
        {
            // UtmPosition, Metadata, SurfaceCoordinateUtilities and OriginalImagePng stay null
            // after this constructor.
            ContentType = contentType;
            ContentId = contentId;
            Name = surfaceName;
            DataType = dataType;
            // A new surface starts with Domain.Unknown; the domain can be set later through its
            // setter.
            Domain = Domain.Unknown;
            GeodeticDatum = geodeticDatum;
            UtmZone = utmZone;

            // A snapshot taken at construction, so later changes to GeodeticDatum or other
            // properties are not copied into it. The "ContentType" entry is always "Surface",
            // whatever contentType was passed. ContentId is stored as Guid.ToString() text: 32 hex
            // digits in hyphenated 8-4-4-4-12 groups.
            SurfaceProperty = new Dictionary<string, object>()
            {
                { "GeodeticDatum", GeodeticDatum },
                { "DataType", dataType.ToString() },
                { "ContentType", "Surface" },
                { "ContentId", contentId.ToString() },
                { "Name", surfaceName }
            };
        }

        /// <summary>
        ///     <para>Advanced Constructor to be used when retrieving a surface</para>
        /// </summary>
        [JsonConstructor]
        public Surface(Guid contentId, [JsonProperty("Name")] string surfaceName, DataType dataType, UtmCoordinate utmPosition
            , int utmZone, Domain domain, string geodeticDatum, GdalMetaData metadata, SurfaceCoordinateUtilities surfaceCoordinateUtilities, string originalImagePng, MultiPolygon surfacePolygon) :
            base(surfacePolygon)
        {
            // Json.NET binds these parameters by name (surfaceName by its "Name" attribute), so
            // renaming a parameter changes which JSON key fills it. ContentType is neither a parameter nor settable, so a surface built
            // here has a null ContentType. SurfaceProperty is not set here and only gets a value
            // if the deserializer assigns it.
            ContentId = contentId;
            Name = surfaceName;
            DataType = dataType;
            UtmPosition = utmPosition;
            UtmZone = utmZone;
            Domain = domain;
            GeodeticDatum = geodeticDatum;
            Metadata = metadata;
            SurfaceCoordinateUtilities = surfaceCoordinateUtilities;
            OriginalImagePng = originalImagePng;
        }
    }
}
