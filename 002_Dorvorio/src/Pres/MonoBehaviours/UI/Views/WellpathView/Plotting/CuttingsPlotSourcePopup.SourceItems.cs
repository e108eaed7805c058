using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

public partial class CuttingsPlotSourcePopup
{
    /// <summary>
    /// The item that stands for a source: XRF by item type, QEMSCAN by input type (selection
    /// split by file name into group minerals and the detailed list), XRD, SpecCam and TOC to
    /// their fixed items. Any other source gets a pooled item labelled with its file name, which
    /// SetSources returns to the pool on the next change.
    /// </summary>
    PlotSourceItemUi GetItemWithSource(PlotSource source)
    {
        switch (source.FileData.Type)
        {
            case LogType.Xrf:
                switch (source.ItemType)
                {
                    case PlotItemType.TraceElement: return _traceElements;
                    case PlotItemType.MajorElement: return _majorElements;
                    case PlotItemType.RatioElement: return _elementRatios;
                }
                break;
            case LogType.Xrd:
                return _xrd;
            case LogType.SpecCam:
                return _specCam;
            case LogType.Toc:
                return _toc;
            case LogType.QemScan:
                switch (source.InputType)
                {
                    case PlotInputType.Selection:
                        return source.FileData.FileName == CuttingsQemscanLogSet.StandardName ? _groupMinerals : _detailedMineralList;
                    case PlotInputType.MineralByLithotype: return _mainMineralsByLithoptypes;
                    case PlotInputType.GrainSizeByLithotype: return _averegeGrainSizeByLithotypes;
                    case PlotInputType.LithotypeByCutNumber: return _lithotypeNumCut;
                    case PlotInputType.LithotypeByCutSize: return _lithotypeCutDiameter;
                    case PlotInputType.LithotypeByCutSizePercentage: return _lithotypeVolumePercentage;
                    case PlotInputType.GammaByLithotype: return _gammaRayByLithotypes;
                }
                break;
        }

        var item = _itemsPool.Get();
        _activeGenericItems.Add(item);
        item.PlotType = source.ItemType;
        item.Label = source.FileData.FileName;
        return item;
    }
}
