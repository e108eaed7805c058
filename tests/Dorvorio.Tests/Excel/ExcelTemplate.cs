using System.IO;
using NPOI.XSSF.UserModel;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// A blank stand-in for a downloaded Excel template: the given number of sheets, each with
    /// every cell of the given rows and columns present (the exporters write into existing cells).
    /// </summary>
    internal static class ExcelTemplate
    {
        public static MemoryStream Blank(int sheets, int rows, int columns)
        {
            var workbook = new XSSFWorkbook();
            for (var s = 0; s < sheets; s++)
            {
                var sheet = workbook.CreateSheet("Sheet" + (s + 1));
                for (var r = 0; r < rows; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (var c = 0; c < columns; c++)
                    {
                        row.CreateCell(c);
                    }
                }
            }

            var bytes = new MemoryStream();
            workbook.Write(bytes, true);
            bytes.Position = 0;
            return bytes;
        }
    }
}
