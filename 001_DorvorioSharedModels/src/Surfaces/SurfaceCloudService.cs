using System;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    /// All properties have public setters and no constructor is declared, so Json.NET fills them
    /// one by one; a key missing from the JSON leaves its property at its default. HeightMap,
    /// HillShade and OriginalSurfaceImage hold image data as strings with no format or size check.
    /// Unlike Surface, ContentType is settable and not fixed to any value.
    /// </summary>
    [System.Serializable]
    public class SurfaceCloudService : IContentModel
    {
        /// <summary>
        ///     <para>Gets and sets the <see cref="ContentType"/> attached to the surface object.</para>
        /// </summary>
        /// <value>
        ///     <para>The ContentType attached to the surface object.</para>
        /// </value>
        public string ContentType { get; set; }
        
        /// <summary>
        ///     <para>Gets and sets the <see cref="ContentId"/> attached to the surface object.</para>
        /// </summary>
        /// <value>
        ///     <para>The ContentId attached to the surface object.</para>
        /// </value>
        public Guid ContentId { get; set; }
        
        
        /// <summary>
        ///     <para>Gets and sets the name of the SurfaceCoud.</para>
        /// </summary>
        /// <value>
        ///     <para>The name of the content.</para>
        /// </value>
        public string SurfaceName { get; set; }
        
        /// <summary>
        ///     <para>Gets and sets the Metadata <see cref="GdalMetaData"/> of the surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The Metadata attached to the surface.</para>
        /// </value>
        public GdalMetaData Metadata { get; set; }
        
        /// <summary>
        ///     <para>Gets and set the the PNG that the heightpoints for the surface cloud is based on.</para>
        /// </summary>
        /// <value>
        ///     <para>The PNG that the heights are based on.</para>
        /// </value>
        public string HeightMap { get; set; }
        
        /// <summary>
        ///     <para>Gets and set the the PNG that the hillshade on the points for the surface cloud is based on.</para>
        /// </summary>
        /// <value>
        ///     <para>The PNG that the hillshade on the points are based on.</para>
        /// </value>
        public string HillShade { get; set; }
        
        /// <summary>
        ///     <para>Gets and sets the bas64 for the original image of a surface.</para>
        /// </summary>
        /// <value>
        ///     <para>The original PNG image of a surface needed to regenerate certain data.</para>
        /// </value>
        public string OriginalSurfaceImage { get; set; }
    }
    
}
