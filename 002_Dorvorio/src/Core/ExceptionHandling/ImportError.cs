namespace Dorvorio.Core.ExceptionHandling
{
    /// <summary>
    /// One problem met while importing a workbook: where it was (sheet and cell or row) and what
    /// went wrong.
    /// </summary>
    public class ImportError
    {
        /// <summary>
        /// The sheet the problem was found in, or "N/A" for workbook-level problems.
        /// </summary>
        public string SheetName { get; }

        /// <summary>
        /// The cell, row or range, or "N/A".
        /// </summary>
        public string Cell { get; }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string ErrorMessage { get; }

        public ImportError(string sheetName, string cell, string errorMessage)
        {
            SheetName = sheetName;
            Cell = cell;
            ErrorMessage = errorMessage;
        }

        public override string ToString()
        {
            return SheetName + " [" + Cell + "]: " + ErrorMessage;
        }
    }
}
