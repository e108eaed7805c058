using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Table;

namespace Dorvorio.Data.Managers
{
    /// <summary>
    /// The attributes each content type of a data type has, as listed by the table attributes the
    /// ContentManager fetched from the cloud (TableDataType names the data type, TableContentType
    /// the content type).
    /// </summary>
    public class DataTypeAttributesManager : Singleton<DataTypeAttributesManager>
    {
        /// <summary>The attributes of one content type.</summary>
        public class ContentTypeAttributes
        {
            public readonly string ContentType;
            public readonly TableAttributes[] Attributes;

            public ContentTypeAttributes(string contentType, TableAttributes[] attributes)
            {
                ContentType = contentType;
                Attributes = attributes;
            }
        }

        /// <summary>
        /// Per data type, the attribute lists of its content types; built from the current table
        /// attributes on each read.
        /// </summary>
        public Dictionary<DataType, ContentTypeAttributes[]> Attributes =>
            ContentManager.Instance.TableAttributes
                .Where(t => !string.IsNullOrEmpty(t.TableDataType))
                .GroupBy(t => t.TableDataType.GetDataType())
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(t => new ContentTypeAttributes(t.TableContentType, t.Attributes.ToArray())).ToArray());
    }
}
