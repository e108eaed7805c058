/*
 * Wraps a plot model's selection as one composite item whose name and symbol both join the
 * selected symbols with ", " and whose color combines theirs; Combo re-reads and casts that
 * selection on every access.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Models.WellLogs
{
	public class ComboCompositeItem : CompositeItem, ITrackModelPlotItem
	{
		public CompositeItem[] Combo => PlotModel.Selection.Cast<CompositeItem>().ToArray();
		public PlotModelData PlotModel { get; }
		public override CompositeType CompositeType => CompositeType.Combo;

		internal ComboCompositeItem(PlotModelData plotModel) : base(
			string.Join(", ", plotModel.Selection.Select(c => c.Symbol)), 
			ColorTools.Combine(plotModel.Selection.Select(c => c.Color).ToArray()))
		{
			PlotModel = plotModel;
		}
	}
}
