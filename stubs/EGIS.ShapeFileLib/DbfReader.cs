// Stand-in for EGIS.ShapeFileLib (Esri shapefile reader), written from this project's calls.
using System.Collections.Generic;

namespace EGIS.ShapeFileLib
{
    /// <summary>Rendering settings of a shapefile; here only its attribute table.</summary>
    public class RenderSettings
    {
        internal RenderSettings(DbfReader dbfReader)
        {
            DbfReader = dbfReader;
        }

        /// <summary>The attribute (.dbf) table of the shapefile.</summary>
        public DbfReader DbfReader { get; }
    }

    /// <summary>The attribute (.dbf) table of a shapefile.</summary>
    public class DbfReader
    {
        internal DbfReader(DbfFileHeader header)
        {
            DbfRecordHeader = header;
        }

        /// <summary>The table header with its field descriptions.</summary>
        public DbfFileHeader DbfRecordHeader { get; }
    }

    /// <summary>The header of a .dbf table.</summary>
    public class DbfFileHeader
    {
        private readonly List<DbfFieldDesc> _fields;

        internal DbfFileHeader(List<DbfFieldDesc> fields)
        {
            _fields = fields;
        }

        /// <summary>The descriptions of the table's fields, in file order.</summary>
        public DbfFieldDesc[] GetFieldDescriptions() => _fields.ToArray();
    }

    /// <summary>The description of one .dbf field.</summary>
    public class DbfFieldDesc
    {
        /// <summary>Field name.</summary>
        public string FieldName { get; set; }
        /// <summary>dBase type letter (C, N, F, D, L).</summary>
        public char FieldType { get; set; }
        /// <summary>Field width in characters.</summary>
        public int FieldLength { get; set; }
        /// <summary>Digits after the decimal point.</summary>
        public int DecimalCount { get; set; }

        /// <inheritdoc />
        public override string ToString() => FieldName + "(" + FieldType + "," + FieldLength + "," + DecimalCount + ")";
    }
}
