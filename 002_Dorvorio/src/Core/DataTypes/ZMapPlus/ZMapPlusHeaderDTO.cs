namespace Dorvorio.Core.DataTypes.ZMapPlus
{
  /// <summary>
  /// Header fields of a ZMap Plus grid file, grouped by the file line they come from.
  /// </summary>
  public class ZMapPlusHeaderDTO
  {
    // Line 1
    // Examples:
    // GRID(19+)
    // HORIZON(113)
    // SEISMIC(110)
    public string FileType { get; set; }

    // Line 2 Map FIle comment
    public string FileCategory { get; set; }

    // Line 3:
    // will always be 9
    public int NodesPerLine { get; set; }

    // Line 4
    // ID of the grid
    public string Id { get; set; }

    // Line 4: FieldWith
    // 15 is used in the Ps Maps
    public int FieldWidth { get; set; }

    // Line 4: NullDataValue
    // -999 in Ps Maps, why why why does it not matter according to the docs
    public double NullDataValue { get; set; }

    // Line 4:
    // Err: mostly unused space, but I found something that gets used later
    //  0000000000 104 1738773946.68377                                    4990313.75 fzbias
    public string UserDefinedText { get; set; }

    // Line 5: Fake the Years not sure what what this means
    // e.g: 1941
    public int DecimalPlaces { get; set; }

    // Line 5:
    // Will always be -88888
    public int StartingColumn { get; set; }

    // Line 5:
    // Is same for all the NumCols but not sure why you would need this if you can just take the last one
    public int NumRows { get; set; }

    // Line 6:
    // Is the total amount of grid points
    public int NumColumns { get; set; }

    // Line 6: Bounding box
    // Left Min_X, bottom Min_Y, right MAX_X, top MAX_Y
    public float MinX { get; set; }
    public float MaxX { get; set; }
    public float MinY { get; set; }
    public float MaxY { get; set; }

    // Will always be 0, I think
    public float MinDepth { get; set; }
    public float MaxDepth { get; set; }

    public float ScaleX { get; set; }

    public float ScaleY { get; set; }
    
    public ZMapPlusHeaderDTO(string fileType, string fileCategory, int nodesPerLine, int fieldWidth, double nullDataValue, string userDefinedText, int decimalPlaces, int startingColumn, int numRows, int numColumns, float minX, float maxX, float minY, float maxY)
    {
      FileType = fileType;
      FileCategory = fileCategory;
      NodesPerLine = nodesPerLine;
      FieldWidth = fieldWidth;
      NullDataValue = nullDataValue;
      UserDefinedText = userDefinedText;
      DecimalPlaces = decimalPlaces;
      StartingColumn = startingColumn;
      NumRows = numRows;
      NumColumns = numColumns;
      MinX = minX;
      MaxX = maxX;
      MinY = minY;
      MaxY = maxY;
      // Scale starts at zero and is not set by this constructor; MinDepth, MaxDepth and Id are
      // also left unset.
      ScaleX = 0;
      ScaleY = 0;
    }
  }
}
