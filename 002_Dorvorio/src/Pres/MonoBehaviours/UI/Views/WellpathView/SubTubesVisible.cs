/*
 * Plain struct of wellpath sub-tube display switches plus the welltop PlotSource; every flag
 * defaults to false.
 */
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public struct SubTubesVisible
    {
        public PlotSource WelltopSource;
        public bool ShowColors;
        public bool ShowLabels;
        public bool ShowCuttingsPhotoStrip;
        public bool ShowCpiTubes;
    }
}
