namespace Dorvorio.Core.ExceptionHandling
{
    /// <summary>
    /// The import problem as the program's Excel readers name it: the shared ImportError (sheet,
    /// cell and message) under the namespace those readers use.
    /// </summary>
    public class ImportError : Dorvorio.Shared.Models.Generic.ImportError
    {
        public ImportError(string sheetName, string cellAddress, string errorMessage)
            : base(sheetName, cellAddress, errorMessage)
        {
        }
    }
}
