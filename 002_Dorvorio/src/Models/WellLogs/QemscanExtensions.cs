/*
 * Picks the plot input types for a QEMSCAN file by its name. Only an exact, case-sensitive match
 * with the main file name gets the main log's types, and any other name gets the raw log's types.
 * QemscanPlotParameters pairs a lithotype with whether values are percentages or grain sizes.
 */
using System;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
    public class QemscanPlotParameters
    {
        public enum ValueType
        {
            Percentage,
            GrainSize
        }

        public Pres.MonoBehaviours.UI.Utility.Mineralogy.Lithotype Lithotype { get; set; }
        public ValueType Type { get; set; }
    }

    public static class QemscanExtensions
    {
        public const string QemscanMainFileName = "CUTTINGS_QEMSCAN_1.CSV";
        public const string QemscanRawFileName = "CUTTINGS_QEMSCAN_RAW_1.CSV";

        public static PlotInputType[] GetInputTypes(string fileName)
        {
            if (fileName == QemscanMainFileName)
            {
                return CuttingsQemscanLogMain.QemscanMainInputTypes;
            }

            return CuttingsQemscanRawLog.QemscanRawInputTypes;
        }
    }
}
