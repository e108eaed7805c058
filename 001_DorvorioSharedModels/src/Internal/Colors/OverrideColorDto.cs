using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.Colors
{
    /// <summary>
    /// A user's override colours for one value of a colourable attribute, as stored in the cloud.
    /// </summary>
    public class OverrideColorDto
    {
        /// <summary>The attribute, e.g. "Activity Status".</summary>
        public string AttributeName { get; set; }
        /// <summary>The attribute value the colours are for.</summary>
        public string AttributeValueName { get; set; }
        public List<RGB> OverrideColors { get; set; }
        public Guid ContentId { get; set; }
    }
}
