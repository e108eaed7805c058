using System;

namespace Dorvorio.Models.WellLogs
{
    /// <summary>
    /// Thrown when a named instance (e.g. a mineral of a QEMSCAN log set) is not there.
    /// </summary>
    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException(string message) : base(message)
        {
        }
    }
}
