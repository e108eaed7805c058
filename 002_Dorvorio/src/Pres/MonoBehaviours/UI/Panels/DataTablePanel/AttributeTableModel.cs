/*
 * Holds which data-table tab is active and which map objects fill its rows, and converts that
 * state to and from a form suited to JSON. AttributeTableModel compares by value, so two models
 * are equal when they have the same tab key, the same tab label and the same identifiers in the
 * same order. AttributeTableSettingJson stores the tab key as its string name and each identifier
 * as a MapObjectIdentifierJson. Its ToNiceObject parses the name back with GetDataType and
 * rebuilds the identifiers into a new model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Shared.Models.Internal.DataManagement;


namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class AttributeTableModel : IEquatable<AttributeTableModel>
    {
        public readonly MapObjectIdentifier[] TableMapObjects;
        public System.Collections.Generic.KeyValuePair<DataType, string> ActiveTabKeyVal;
        public AttributeTableModel(System.Collections.Generic.KeyValuePair<DataType, string> activeTabKeyVal, MapObjectIdentifier[] tableMapObjects)
        {
            
            ActiveTabKeyVal = activeTabKeyVal;
            // A null row list becomes an empty array, so Equals and the JSON constructor can read
            // Length and enumerate it without null checks.
            TableMapObjects = tableMapObjects ?? Array.Empty<MapObjectIdentifier>();
            Debug.Log($"AttributeTableModel: {TableMapObjects.Length} mapObjects");
        }

        public bool Equals(AttributeTableModel other)
        {
			if (other == null)
			{
				return false;
			}		
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Rows must match element by element in the same order. The same identifiers in a
            // different order make the models unequal.
            return EqualityComparer<DataType>.Default.Equals(ActiveTabKeyVal.Key, other.ActiveTabKeyVal.Key)
                && ActiveTabKeyVal.Value == other.ActiveTabKeyVal.Value
                && TableMapObjects.SequenceEqual(other.TableMapObjects);
        }
        
        public override bool Equals(object obj)
        {
			if (obj == null)
			{
				return false;
			}
			
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so through this overload a subclass instance
            // never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AttributeTableModel)obj);
        }
    }
    
    public class AttributeTableSettingJson : ISerializable<AttributeTableModel>
    {
        public string ActiveContentType { get; set; }
        public string ActiveDataType;
        public MapObjectIdentifierJson[] rowMapObject;
        
        
        public AttributeTableSettingJson(AttributeTableModel source)
        {
            // With a null source all three fields keep their default of null.
            if (source != null)
            {
                ActiveContentType = source.ActiveTabKeyVal.Value;
                ActiveDataType = source.ActiveTabKeyVal.Key.ToString();
                rowMapObject = source.TableMapObjects.Select(m => new MapObjectIdentifierJson(m)).ToArray();
            }
        }
        
        public AttributeTableModel ToNiceObject()
        {
            // Rows are converted only when rowMapObject has content. Otherwise the model gets an
            // empty row array.
            var rowMapObjects = rowMapObject.HasContent() ?   RowIdentifiers().ToArray() : Array.Empty<MapObjectIdentifier>();
            return new AttributeTableModel(new System.Collections.Generic.KeyValuePair<DataType, string>(Map.MapLayers.DataTypeExtensions.GetDataType(ActiveDataType), ActiveContentType), rowMapObjects);
        }

        private IEnumerable<MapObjectIdentifier> RowIdentifiers()
        {
            foreach (var m in rowMapObject)
            {
                yield return m.ToNiceObject();
            }
        }

    }
}
