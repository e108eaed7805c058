/*
 * Removes map objects from the loaded rows and from every pending load batch, and lists every map
 * object the content manager holds for this tab's data type, wrapped as new identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects.Tags;
using MapObjectIdentifier = Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Attributes
{
    partial class AttributeTableTabData
    {
        internal void RemoveMapObjects(IMapObjectIdentifier[] mapObjects)
        {
            foreach (var mapObject in mapObjects)
            {
                RowsUnsorted.Remove(mapObject);

                // Pending batches are cleared of the object too, so an object removed while its
                // data is still loading is no longer listed by AddedMapObjects or saved with the
                // tab settings.
                foreach (var d in _pendingNewContentTypeData)
                {
                    d.MapObjects.Remove(mapObject);
                }
            }
        }

        internal IEnumerable<MapObjectIdentifier.MapObjectIdentifier> GetAllAvailableMapObjects()
        {
            if (ContentManager.Instance.TryGetDataTypeContent(DataType, out var dataTypeContent))
            {
                return dataTypeContent.MapObjects.Select(m => new MapObjectIdentifier.MapObjectIdentifier(m));
            }

            // If the content manager has no content for this data type, an empty sequence is
            // returned instead of null.
            return Array.Empty<MapObjectIdentifier.MapObjectIdentifier>();
        }
    }
}
