/*
 * Checks the series filters of Filtering on short inputs whose results can be worked out by hand.
 */
using System.Collections.Generic;
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class FilteringTests
    {
        [Fact]
        public void MedianFilter_RemovesASpike()
        {
            var values = new List<double> { 1, 1, 9, 1, 1 };

            // With radius 1 each value becomes the median of a three-value window, so the 9
            // becomes median(1, 9, 1) = 1.
            Assert.Equal(new List<double> { 1, 1, 1, 1, 1 }, Filtering.MedianFilter(values, 1));
        }

        [Fact]
        public void MovingAverage_MirrorsTheEnds()
        {
            // [1, 2, 3] is padded to [1, 1, 2, 3, 3].
            var averaged = Filtering.MovingAverage(new List<double> { 1, 2, 3 }, 1);

            Assert.Equal(new[] { 4.0 / 3, 2, 8.0 / 3 }, averaged);
        }

        [Fact]
        public void FirstOrderIIR_LagsAStep_AndZeroPhaseIIRDoesNot()
        {
            var step = new List<double> { 0, 0, 1, 1 };

            // The expected values follow y = y_prev + 0.5 × (x − y_prev): 0 + 0.5 × (1 − 0) = 0.5,
            // then 0.5 + 0.5 × (1 − 0.5) = 0.75.
            Assert.Equal(new List<double> { 0, 0, 0.5, 0.75 }, Filtering.FirstOrderIIR(step, 0.5));
            // The backward pass over the forward result moves the rise back ahead of the step.
            Assert.Equal(new List<double> { 0.15625, 0.3125, 0.625, 0.75 }, Filtering.ZeroPhaseIIR(step, 0.5));
        }

        [Fact]
        public void NoFilter_CopiesTheSeries()
        {
            var values = new List<double> { 3, 1, 2 };

            var copy = Filtering.NoFilter(values);

            Assert.Equal(values, copy);
            Assert.NotSame(values, copy);
        }
    }
}
