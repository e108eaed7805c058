using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.Table
{
    /// <summary>
    /// Class exposing the JSON data of table attributes 
    /// </summary>
	public class TableAttributes
    {
        /// <summary>
        /// Holds attribute name.
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Contains the TableDataType deserialized from the attributes.
        /// </summary>
        public string Type = string.Empty;

        /// <summary>
        /// List of supported columns
        /// </summary>
        public List<string> Columns = new();
	}
}
