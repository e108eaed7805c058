/*
 * Adapts LasReader to ILogIo, using a fresh reader per load so no load inherits header or curve
 * state from another.
 */
using Dorvorio.Models.WellLogs;

namespace Dorvorio.IO.LAS
{
    public class LogIoDev : ILogIo
    {
        public ILog LoadFromStream(string text)
        {
            LasReader r = new LasReader();
            return r.ParseLasFromTextStream(text);
        }
        public ILog LoadFromDisk(string path)
        {
            LasReader r = new LasReader();
            return r.ParseLasFromFile(path);
        }
    }
}
