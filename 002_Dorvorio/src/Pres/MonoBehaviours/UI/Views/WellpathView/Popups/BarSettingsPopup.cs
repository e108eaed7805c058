/*
 * Shows a popup where a graph's alignment, plot type and scale are picked through three radio
 * button groups. Each group's chosen index is cast straight into an enum and published through a
 * watchable. SetSettings must be called for each graph the popup is opened for. It wires the
 * groups once, drops listeners and the remove callback left by the previous graph, copies the
 * graph's current settings into the groups, and shows only the sections the given
 * AvailablePlotSettings allow. A restriction handler on the plot type and scale watchables stops
 * Bar and Logarithmic from being active together unless allowed.
 */
using System;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Popups
{
    public class PlotSettingsPopup : PopupPanel
    {
        /// <summary>
        /// Outside code subscribes to these three watchables to learn the chosen settings; every
        /// SetSettings call drops those subscribers through ClearEvents.
        /// </summary>
        public readonly SWatchable<GraphAlignment> Alignment = new SWatchable<GraphAlignment>();
        public readonly SWatchable<GraphPlotType> PlotType = new SWatchable<GraphPlotType>();
        public readonly SWatchable<GraphScaleType> Scale = new SWatchable<GraphScaleType>();
        public Action OnRemoveClicked;
        private bool _allowBarAndLog;
        /// <summary>
        /// Guards InitBase so buttons and group handlers are wired only once per popup instance,
        /// however many times SetSettings runs.
        /// </summary>
        private bool _bInited;

        [Space]
        [SerializeField] private RadioButtonGroup _alignGroup;
        [SerializeField] private Button _leftAlignButton;
        [SerializeField] private Image[] _leftAlignGraphics;

        [SerializeField] private Button _rightAlignButton;
        [SerializeField] private Image[] _rightAlignGraphics;
        [Space]
        [SerializeField] private RadioButtonGroup _plotTypeGroup;
        [SerializeField] private Button _barPlotButton;
        [SerializeField] private Image[] _barPlotGraphics;

        [SerializeField] private Button _linePlotButton;
        [SerializeField] private Image[] _linePlotGraphics;

        [SerializeField] private Button _pointPlotButton;
        [SerializeField] private Image[] _pointPlotGraphics;
        [Space]
        [SerializeField] private RadioButtonGroup _scaleGroup;
        [SerializeField] private Button _linearScaleButton;
        [SerializeField] private Graphic[] _linearScaleGraphics;

        [SerializeField] private Button _logarithmicScaleButton;
        [SerializeField] private Graphic[] _logarithmicScaleGraphics;
        [Space]
        [SerializeField] private Button _removeButton;
        [Space]
        [SerializeField] private TMP_Text[] _text;

        private void InitBase()
        {
            if (_bInited) return;
            _bInited = true;

            // Buttons are listed right then left, so index 0 is right-align. Each group's button
            // order must match the numeric order of its enum, because the handlers below cast the
            // index directly.
            _alignGroup.Init(new[] { _rightAlignButton, _leftAlignButton }, new[] { _rightAlignGraphics, _leftAlignGraphics });
            _plotTypeGroup.Init(
                new[] { _barPlotButton, _linePlotButton, _pointPlotButton },
                new[] { _barPlotGraphics, _linePlotGraphics, _pointPlotGraphics });
            _scaleGroup.Init(
                new[] { _linearScaleButton, _logarithmicScaleButton },
                new[] { _linearScaleGraphics, _logarithmicScaleGraphics });

            _alignGroup.OnValueChanged += index => Alignment.Value = (GraphAlignment)index;
            _plotTypeGroup.OnValueChanged += index => PlotType.Value = (GraphPlotType)index;
            _scaleGroup.OnValueChanged += index => Scale.Value = (GraphScaleType)index;

            // Invokes the callback set for the current graph, then hides the popup.
            _removeButton.onClick.AddListener(() =>
            {
                OnRemoveClicked?.Invoke();
                SetVisibleForced(false, true);
            });

            SubscribeRestrictions();
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _alignGroup.SetTheme(style);
            _plotTypeGroup.SetTheme(style);
            _scaleGroup.SetTheme(style);

            _removeButton.StyleSelectable(style, DropdownStyle.Regular);
            _text.StyleText(TextType.Regular);
        }

        public void SetSettings(BarPlotGraph graph, AvailablePlotSettings settings)
        {
            InitBase();

            // Listeners of the previous graph are cleared before the groups are synced, so any
            // value changes raised while syncing reach only the restriction handler.
            ClearEvents();

            // The graph's own restriction is set before syncing, since syncing runs it.
            _allowBarAndLog = settings.AllowBarAndLog;

            SyncInput((GraphAlignment)graph.PlotSettings.Alignment,
                (GraphPlotType)graph.PlotSettings.GraphPlotType,
                (GraphScaleType)graph.PlotSettings.Scale);

            // Each section is hidden through the parent of its group's rect, so a hidden section
            // still holds the value synced from the graph.
            _alignGroup.RectTr.parent.gameObject.SetActive(settings.HasAlignment);
            _plotTypeGroup.RectTr.parent.gameObject.SetActive(settings.HasAxisPlotType);
            _scaleGroup.RectTr.parent.gameObject.SetActive(settings.HasScaleTypes);
        }

        private void SyncInput(GraphAlignment align, GraphPlotType plotType, GraphScaleType scale)
        {
            _alignGroup.Value = (int)align;
            _plotTypeGroup.Value = (int)plotType;
            _scaleGroup.Value = (int)scale;
        }

        private void ClearEvents()
        {
            Alignment.RemoveAllListeners();
            PlotType.RemoveAllListeners();
            Scale.RemoveAllListeners();

            OnRemoveClicked = null;

            // Resubscribed after clearing, so the Bar and Logarithmic check stays attached for the
            // next graph.
            SubscribeRestrictions();
        }

        private void SubscribeRestrictions()
        {
            foreach (IWatchable watchable in new IWatchable[] { PlotType, Scale })
            {
                watchable.OnValueChanged += HandleRestrictedModes;
            }
        }

        /// <summary>
        /// Example: with _allowBarAndLog false, setting Scale to Logarithmic while PlotType is Bar
        /// changes PlotType to Line; with Scale Linear, Bar stays. Both the watchable and the group
        /// are set, so the highlighted button matches the published value.
        /// </summary>
        private void HandleRestrictedModes()
        {
            if (!_allowBarAndLog && PlotType.Value == GraphPlotType.Bar && Scale.Value == GraphScaleType.Logarithmic)
            {
                PlotType.Value = GraphPlotType.Line;
                _plotTypeGroup.Value = (int)GraphPlotType.Line;
            }
        }
    }

    /// <summary>
    /// Tells the popup which setting sections to show and whether Bar may be paired with
    /// Logarithmic scale; equality and hashing compare all four flags.
    /// </summary>
    public class AvailablePlotSettings : System.IEquatable<AvailablePlotSettings>
    {
        public bool HasAlignment;
        public bool HasAxisPlotType;
        public bool HasScaleTypes;
        public bool AllowBarAndLog;

        /// <summary>
        /// AllowBarAndLog is not set here and stays false until assigned.
        /// </summary>
        public AvailablePlotSettings(bool alignment, bool axisPlotType, bool scaleTypes)
        {
            HasAlignment = alignment;
            HasAxisPlotType = axisPlotType;
            HasScaleTypes = scaleTypes;
        }

        /// <summary>
        /// Each access builds a new instance, so changing its fields does not affect later calls.
        /// </summary>
        public static AvailablePlotSettings AllDefault => new AvailablePlotSettings(true, true, true);
        public static AvailablePlotSettings None => new AvailablePlotSettings(false, false, false);

        public bool Equals(AvailablePlotSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return HasAlignment == other.HasAlignment
                && HasAxisPlotType == other.HasAxisPlotType
                && HasScaleTypes == other.HasScaleTypes
                && AllowBarAndLog == other.AllowBarAndLog;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a derived type never equals a base
            // instance here.
            return obj.GetType() == GetType() && Equals((AvailablePlotSettings)obj);
        }

        /// <summary>
        /// Mixes the four flags with the multiplier 397. The fields are mutable, so changing one
        /// after the object is used as a dictionary key changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return (((HasAlignment.GetHashCode() * 397) ^ HasAxisPlotType.GetHashCode()) * 397 ^ HasScaleTypes.GetHashCode()) * 397 ^ AllowBarAndLog.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }
    }
}
