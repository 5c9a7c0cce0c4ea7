/*
 * Checks that ThresholdParams keeps its hue, saturation and value bounds in range and keeps each
 * low below its high.
 */
using VAP_GUI.Models;
using Xunit;

namespace VAP_GUI.Tests
{
    public class ThresholdParamsTests
    {
        [Fact]
        public void KeepsEachLowBelowItsHighWithinRange()
        {
            var threshold = new ThresholdParams();

            threshold.LowHue = 181;
            threshold.HighSaturation = 256;
            Assert.Equal(0, threshold.LowHue);
            Assert.Equal(255, threshold.HighSaturation);

            threshold.HighHue = 100;
            threshold.LowHue = 120;
            // Asking for a low of 120 above a high of 100 gives 99, one under the high.
            Assert.Equal(99, threshold.LowHue);

            threshold.LowValue = 50;
            threshold.HighValue = 30;
            Assert.Equal(51, threshold.HighValue);
        }
    }
}
