/*
 * Shows the plot data sources of a well as a panel of clickable items, one fixed slot per kind of
 * source plus pooled generic items for CPI files. InitBase must run once before Init, because it
 * builds the item pool and gives each fixed slot its plot type and label. Each Init call then
 * hides everything, picks a slot for every source from its log type and its item or input type,
 * and makes a click on that slot raise OnPlotSourceSelected with the source. After that it hides
 * header groups left with no visible items, shows the CPI layout only if CPI items were added, and
 * applies the current theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using LogType = Dorvorio.Models.WellLogs.LogType;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class PlotSourceUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first access and reuses it afterwards.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [Header("RWI")]
        [SerializeField] private PlotSourceItemUi _majorElements;

        [SerializeField] private PlotSourceItemUi _traceElements;
        [SerializeField] private PlotSourceItemUi _elementRatios;

        [Space]
        [SerializeField] private PlotSourceItemUi _toc;

        [Space]
        [SerializeField] private PlotSourceItemUi _groupMinerals;
        [SerializeField] private PlotSourceItemUi _mainMineralsByLithoptypes;
        [SerializeField] private PlotSourceItemUi _detailedMineralList;
        [SerializeField] private PlotSourceItemUi _averegeGrainSizeByLithotypes;
        [SerializeField] private PlotSourceItemUi _gammaRayByLithotypes;

        [Space]
        [SerializeField] private PlotSourceItemUi _xrd;

        [Header("Other")]
        [SerializeField] private RectTransform _customSourceLayout;

        [Header("Prefabs")]
        [SerializeField] private PlotSourceItemUi _itemPrefab;
        [Space]
        [SerializeField] private TMP_Text[] _headerText;
        [SerializeField] private TMP_Text[] _text;

        /// <summary>
        /// Generic items taken from the pool for CPI sources during the last Init; they are handed
        /// back at the start of the next Init.
        /// </summary>
        private readonly List<PlotSourceItemUi> _activeGenericItems = new List<PlotSourceItemUi>();
        /// <summary>
        /// Builds a new array of the fixed slots on each access; pooled generic items are never in
        /// it.
        /// </summary>
        private PlotSourceItemUi[] AllItems => new[]
        {
            _majorElements,
            _traceElements,
            _elementRatios,
            _toc,
            _xrd,
            _groupMinerals,
            _mainMineralsByLithoptypes,
            _detailedMineralList,
            _averegeGrainSizeByLithotypes,
            _gammaRayByLithotypes,
        };

        /// <summary>
        /// Made in InitBase, so Init and GetItemUi need InitBase to have run first.
        /// </summary>
        private Pool<PlotSourceItemUi> _itemsPool;
        /// <summary>
        /// Raised with the PlotSource whose item was clicked.
        /// </summary>
        public Action<PlotSource> OnPlotSourceSelected;

        public PlotSourceUi InitBase()
        {
            // New items are instantiated from the prefab under the CPI layout; the two delegates
            // switch an item's GameObject on and off.
            _itemsPool = new Pool<PlotSourceItemUi>(
                () => Instantiate(_itemPrefab, _customSourceLayout),
                i => i.gameObject.SetActive(true),
                i => i.gameObject.SetActive(false));

            foreach (PlotSourceItemUi plotSourceItem in AllItems)
            {
                plotSourceItem.BaseInit();
            }

            _majorElements.PlotType = PlotItemType.MajorElement;
            _majorElements.Label = PlotItemType.MajorElement.Name();

            _traceElements.PlotType = PlotItemType.TraceElement;
            _traceElements.Label = PlotItemType.TraceElement.Name();

            _elementRatios.PlotType = PlotItemType.RatioElement;
            _elementRatios.Label = PlotItemType.RatioElement.Name();

            _toc.PlotType = PlotItemType.Organic;
            _toc.Label = PlotItemType.Organic.Name();

            // The four QEMSCAN slots all share Mineral, so PlotItemType.Name would give each one
            // the same "Minerals" label; they get fixed labels instead.
            _groupMinerals.PlotType = PlotItemType.Mineral;
            _groupMinerals.Label = "Group minerals";
            _mainMineralsByLithoptypes.PlotType = PlotItemType.Mineral;
            _mainMineralsByLithoptypes.Label = "Main minerals by lithotype";
            _detailedMineralList.PlotType = PlotItemType.Mineral;
            _detailedMineralList.Label = "Detailed mineral list";
            _averegeGrainSizeByLithotypes.PlotType = PlotItemType.Mineral;
            _averegeGrainSizeByLithotypes.Label = "Grain size by lithotype";
            _gammaRayByLithotypes.PlotType = PlotItemType.Gamma;
            _gammaRayByLithotypes.Label = "Gamma ray by lithotype";

            // The XRD slot also uses Mineral and takes the generic name from PlotUtility.Name.
            _xrd.PlotType = PlotItemType.Mineral;
            _xrd.Label = PlotItemType.Mineral.Name();

            // Returns this so the caller can chain the call.
            return this;
        }

        /// <summary>
        /// Can be called again at any time; a null or empty array leaves all slots hidden.
        /// </summary>
        public void Init(PlotSource[] sources)
        {
            // Returning generic items first keeps CPI items from piling up across repeated calls.
            _activeGenericItems.ReturnToPoolAndClear(_itemsPool);
            // Every fixed slot starts hidden, so only slots matched by a source end up visible.
            foreach (PlotSourceItemUi allItem in AllItems) allItem.gameObject.SetActive(false);

            if (sources != null)
                foreach (PlotSource source in sources)
                {
                    // When two sources map to the same fixed slot, the slot appears once and the
                    // later source's handler replaces the earlier one.
                    PlotSourceItemUi ui = GetItemUi(source);
                    ui.gameObject.SetActive(true);
                    ui.OnClick = () => OnPlotSourceSelected?.Invoke(source);
                }

            // header group
            foreach (TMP_Text tmpText in _headerText)
            {
                Transform parentTr = tmpText.transform.parent;
                // Counts the children whose own active flag is set. With the header text active, a
                // group stays visible only while at least one other child is active. activeSelf
                // ignores the parent, so a group hidden by an earlier call is shown again once one
                // of its items is reactivated.
                parentTr.gameObject.SetActive(parentTr.Children().Count(c => c.gameObject.activeSelf) > 1);
            }

            // The CPI layout is shown only when at least one generic item was taken from the pool.
            _customSourceLayout.gameObject.SetActive(_activeGenericItems.Count > 0);

            // style
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            // XRF sources pick a slot by item type, QEMSCAN sources by input type, and other log
            // types by log type alone; any case not listed throws.
            PlotSourceItemUi GetItemUi(PlotSource h)
            {
                switch (h.FileData.Type)
                {
                    case LogType.Xrf:
                        switch (h.ItemType)
                        {
                            case PlotItemType.TraceElement:
                                return _traceElements;
                            case PlotItemType.MajorElement:
                                return _majorElements;
                            case PlotItemType.RatioElement:
                                return _elementRatios;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                    case LogType.Xrd:
                        return _xrd;
                    case LogType.QemScan:
                        switch (h.InputType)
                        {
                            case PlotInputType.Selection:
                                // Ordinal, case-sensitive match: only this exact file name goes to
                                // the group minerals slot, and any other selection file goes to
                                // the detailed list.
                                if (h.FileData.FileName == "QEMSCAN combined")
                                    return _groupMinerals;
                                return _detailedMineralList;
                            case PlotInputType.MineralByLithotype:
                                return _mainMineralsByLithoptypes;
                            case PlotInputType.GrainSizeByLithotype:
                                return _averegeGrainSizeByLithotypes;
                            case PlotInputType.GammaByLithotype:
                                return _gammaRayByLithotypes;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    case LogType.Toc:
                        return _toc;
                    case LogType.Cpi:
                        // Each CPI source gets its own pooled item, labelled with the file name
                        // and with its icon cleared. It is recorded so the next Init can return
                        // it; its PlotType is not set.
                        PlotSourceItemUi plotSourceItem = _itemsPool.Get();
                        _activeGenericItems.Add(plotSourceItem);
                        plotSourceItem.Icon = null;
                        plotSourceItem.Label = h.FileData.FileName;
                        return plotSourceItem;
                    default:
                        // The exception leaves Init after earlier sources have already been shown,
                        // and before the header, layout and theme steps run.
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Styles every fixed slot, restyles body and header texts while keeping their font size,
        /// and then colours the header texts with the style's blue.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            foreach (PlotSourceItemUi plotSourceItem in AllItems)
            {
                plotSourceItem.SetTheme(style);
            }

            ComponentStyling.StyleTextKeepSize(_text);
            foreach (TMP_Text tmpText in _headerText)
            {
                ComponentStyling.StyleTextKeepSize(tmpText);
                tmpText.color = style.UiBlue;
            }
        }
    }
}
