/*
 * Constant upper-case file names for a well's cuttings data files, grouped by measurement; the
 * QEMSCAN pair differs only in its _RAW_ part, which LogInfo's parser choice tests.
 */
namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Holds the structure of ContentItems for a well's "Cuttings" category.
    /// </summary>
    public class Cuttings
    {
        public const string XrfMainName = "CUTTINGS_XRF_1.LAS";
        public const string XrfRawName = "CUTTINGS_XRF_RAW_1.CSV";
        public const string XrdName = "CUTTINGS_XRD_1.LAS";

        public const string QemScanMainName = "CUTTINGS_QEMSCAN_1.CSV";
        public const string QemScanRawName = "CUTTINGS_QEMSCAN_RAW_1.CSV";
        
        public const string SpecCamNameName = "CUTTINGS_SPECCAM_1.CSV";

        public const string TocName = "CUTTINGS_TOC_1.CSV";
    }
}
