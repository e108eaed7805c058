/*
 * Checks that a ScaleController, locked to one range and then to a second range with the same
 * upper bound, reaches each locked range as its current scale.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.WellView
{
    /// <summary>
    /// A well view graph's axis range (ScaleController), as the bar plot renderer locks it.
    /// </summary>
    public class ScaleControllerTests
    {
        [Fact]
        public void ALockedScaleWithTheSameUpperBoundButAnotherLowerBoundMovesTheAxis()
        {
            var scale = new ScaleController(new FloatRange(0, 1), UnitType.Percentage);
            scale.SetLockedScale(new FloatRange(0, 150));
            // RunUntil steps the player loop until the range matches or the 5f limit runs out; the
            // current range is the failure message.
            Assert.True(PlayerLoop.RunUntil(() => scale.CurrentScale.Equals(new FloatRange(0, 150)), 5f), scale.CurrentScale.ToString());

            // Only the lower bound changes, 0 to 40.
            scale.SetLockedScale(new FloatRange(40, 150));
            Assert.True(PlayerLoop.RunUntil(() => scale.CurrentScale.Equals(new FloatRange(40, 150)), 5f), scale.CurrentScale.ToString());
        }
    }
}
