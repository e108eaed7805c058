namespace Dorvorio.Models.WellLogs {
    /// <summary>
    /// Is used for multiple CompositeLogs in the same Borehole
    /// </summary>
    public class CompositeLogs {
        public System.Collections.Generic.List<CompositeLog> Logs { get; set; }

        /// <summary>
        /// Logs must be assigned first. NaN is passed as the reader's null value. A result that is
        /// not a CompositeLog is added as null.
        /// </summary>
        public void ParseLog(string t) {
            var reader = new Dorvorio.IO.LAS.LasReader(double.NaN);
            var log = reader.ParseLasFromTextStream(t) as Dorvorio.Models.WellLogs.CompositeLog;
            this.Logs.Add(log);
        }
    }
}
