/*
 * Converts a table of column names, and of rows keyed by map object reference, into arrays that
 * serialise easily, and converts it back. Rows are stored by position: the i-th entry of
 * rowMapObject pairs with the i-th array in RawValues, so both arrays must keep the same order and
 * length.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class TableDataJson : ISerializable<TableData>
    {
        public string[] Columns;
        public MapObjectIdentifierJson[] rowMapObject;
        public string[][] RawValues;

        public TableDataJson(TableData source)
        {
            var identiList = new List<MapObjectIdentifierJson>();
            Columns = source.Columns.ToArray();
            foreach (var m in source.Rows.Keys)
            {
                var mi = new MapObjectIdentifier(m);
                var jsonMi = new MapObjectIdentifierJson(mi);
                identiList.Add(jsonMi);
            }
            rowMapObject = identiList.ToArray();
            // Relies on Rows.Values enumerating in the same order as Rows.Keys above, which keeps
            // each value array aligned with its identifier.
            RawValues = source.Rows.Values.Select(x => x.ToArray()).ToArray();
        }
        public TableDataJson()
        {
            
        }
        public TableData ToNiceObject()
        {
            TableData t = new TableData();
            for (int i = 0; i < Columns.Length; i++)
            {
                t.Columns.Add(Columns[i]);
                
            }
            for(int i =0; i < rowMapObject.Length; i++)
            {
                t.Rows.Add(rowMapObject[i].ToNiceObject().Reference, new List<string>());
				// RawValues must have at least as many entries as rowMapObject, or RawValues[i]
				// throws.
				for (int j = 0; j < RawValues[i].Length; j++)
				{
                    t.Rows[rowMapObject[i].ToNiceObject().Reference].Add(RawValues[i][j]);
                }
            }
            return t;
        }
	}
}
