namespace Dorvorio.Shared.Models.Generic
{
    /// <summary>
    /// A problem found while importing a file: where (sheet and cell) and what.
    /// </summary>
    public class ImportError
    {
        public ImportError(string sheetName, string cellAddress, string errorMessage)
        {
            SheetName = sheetName;
            CellAddress = cellAddress;
            ErrorMessage = errorMessage;
        }

        public string SheetName { get; }
        public string CellAddress { get; }
        public string ErrorMessage { get; }

        public override string ToString()
        {
            return $"{SheetName} {CellAddress}: {ErrorMessage}";
        }
    }
}
