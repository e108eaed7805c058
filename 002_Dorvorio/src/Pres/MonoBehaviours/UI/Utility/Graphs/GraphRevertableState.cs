/*
 * Captures a WMG_Axis_Graph's settings for both axes at construction and writes them back in
 * SetState, restoring an earlier view. The snapshot covers the range, tick count, label skip
 * interval and the four auto-grow/auto-shrink switches. Later changes to the graph do not alter
 * it. SetState returns null instead of a state for the reverse step, and RevertableObject is also
 * null. CancelState reports true once the graph reference evaluates false.
 */
using Dorvorio.Undoables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    internal class GraphRevertableState : IRevertableState
    {
        private readonly WMG_Axis_Graph _graph;

        private readonly float _minValueX;
        private readonly float _maxValueX;
        private readonly int _ticksX;
        private readonly int _skipIntervalsX;

        private readonly bool _autoShrinkMinX;
        private readonly bool _autoGrowkMinX;

        private readonly bool _autoShrinkMaxX;
        private readonly bool _autoGrowMaxX;

        private readonly float _minValueY;
        private readonly float _maxValueY;
        private readonly int _ticksY;
        private readonly int _skipIntervalsY;

        private readonly bool _autoShrinkMinY;
        private readonly bool _autoGrowkMinY;

        private readonly bool _autoShrinkMaxY;
        private readonly bool _autoGrowMaxY;

        /// <summary>
        /// This state is tied to no revertable object.
        /// </summary>
        public IRevertableObject RevertableObject => null;

        /// <summary>
        /// Reads every value immediately, so the snapshot reflects the graph as it is at this call.
        /// </summary>
        internal GraphRevertableState(WMG_Axis_Graph graph)
        {
            _graph = graph;

            _minValueX = graph.xAxis.AxisMinValue;
            _maxValueX = graph.xAxis.AxisMaxValue;
            _ticksX = graph.xAxis.AxisNumTicks;
            _skipIntervalsX = graph.xAxis.AxisLabelSkipInterval;

            _autoShrinkMinX = graph.xAxis.MinAutoShrink;
            _autoGrowkMinX = graph.xAxis.MinAutoGrow;

            _autoShrinkMaxX = graph.xAxis.MaxAutoShrink;
            _autoGrowMaxX = graph.xAxis.MaxAutoGrow;

            _minValueY = graph.yAxis.AxisMinValue;
            _maxValueY = graph.yAxis.AxisMaxValue;
            _ticksY = graph.yAxis.AxisNumTicks;
            _skipIntervalsY = graph.yAxis.AxisLabelSkipInterval;
            
            _autoShrinkMinY = graph.yAxis.MinAutoShrink;
            _autoGrowkMinY = graph.yAxis.MinAutoGrow;
            
            _autoShrinkMaxY = graph.yAxis.MaxAutoShrink;
            _autoGrowMaxY = graph.yAxis.MaxAutoGrow;
        }
        
        public IRevertableState SetState()
        {
            // On each axis, the auto flags are written before the min and max values, so the
            // values are applied with the snapshot's auto settings already in place.
            _graph.xAxis.MinAutoShrink = _autoShrinkMinX;
            _graph.xAxis.MinAutoGrow = _autoGrowkMinX;
            
            _graph.xAxis.MaxAutoShrink = _autoShrinkMaxX;
            _graph.xAxis.MaxAutoGrow = _autoGrowMaxX;
            
            _graph.xAxis.AxisMinValue = _minValueX;
            _graph.xAxis.AxisMaxValue = _maxValueX;
            _graph.xAxis.AxisNumTicks = _ticksX;
            _graph.xAxis.AxisLabelSkipInterval = _skipIntervalsX;
            
            _graph.yAxis.MinAutoShrink = _autoShrinkMinY;
            _graph.yAxis.MinAutoGrow = _autoGrowkMinY;
            
            _graph.yAxis.MaxAutoShrink = _autoShrinkMaxY;
            _graph.yAxis.MaxAutoGrow = _autoGrowMaxY;

            _graph.yAxis.AxisMinValue = _minValueY;
            _graph.yAxis.AxisMaxValue = _maxValueY;
            _graph.yAxis.AxisNumTicks = _ticksY;
            _graph.yAxis.AxisLabelSkipInterval = _skipIntervalsY;
            
            // Redraws once after both axes are fully restored, rather than after each property
            // change.
            _graph.Refresh();

            // No inverse state is produced.
            return null;
        }
        
        /// <summary>
        /// Returns true when _graph evaluates false, for example when it is null.
        /// </summary>
        public bool CancelState() => !_graph;
    }
}
