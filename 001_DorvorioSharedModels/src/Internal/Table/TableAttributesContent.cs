using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.Internal.Table
{
    /// <summary>
    /// Class exposing the JSON data of a well report, parameters and values
    /// </summary>
	public class TableAttributesContent : IContentModel
    {
        /// <summary>
        /// Attributes
        /// </summary>
        public List<TableAttributes> Attributes = new();

        /// <summary>
        /// ContentType Can be of value Wellbore / Field / Discover
        /// </summary>
		public string ContentType { get; set; }

        /// <summary>
        /// Contains the ID of the Wellbore / Field/ Discover
        /// </summary>
		public System.Guid ContentId { get; set; }

        /// <summary>
        /// Name of TableData
        /// </summary>
		public string TableDataType { get; set; }

        /// <summary>
        /// Can be of value Cuttings XRD/XRF
        /// </summary>
		public string TableContentType { get; set; }
    }
}
