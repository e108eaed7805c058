
namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// A collection reader for column text (measured depth, X, Y, Z).
    /// </summary>
    public interface IWellpathCollectionIoAsciiXYZ : IWellpathCollectionIo
    {
        /// <summary>
        /// Sets the 1-based columns of measured depth, X, Y and Z.
        /// </summary>
        void SetDataColumns(int colMd, int colX, int colY, int colZ);
    }
}
