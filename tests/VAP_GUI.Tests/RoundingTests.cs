using System.Collections.Generic;
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class RoundingTests
    {
        [Fact]
        public void NearestDigit_RoundsToTheNearestStepOfThePrecision()
        {
            var rounded = Rounding.NearestDigit(new List<double> { 1.24, 1.26, 2.5, -1.4, -1.6 }, 0.5);

            Assert.Equal(new List<double> { 1.0, 1.5, 2.5, -1.5, -1.5 }, rounded);
        }

        [Fact]
        public void HysteresisRounding_MovesOnlyPastItsOffsets()
        {
            var values = new List<double> { 5, 5.4, 5.6, 4.9, 4.4 };

            var rounded = Rounding.HysteresisRounding(values, 0.8, 0.5);

            // 5.4 holds 5 (rise under 0.5); 5.6 rises to the nearest step, 6; 4.9 falls by 1.1 and
            // truncates to 4; 4.4 holds 4 inside the dead band.
            Assert.Equal(new List<double> { 5, 5, 6, 4, 4 }, rounded);
            // Negative levels seed and rise to the nearest step too: -5.4 gives -5, -4.4 gives -4.
            Assert.Equal(new List<double> { -5, -4 }, Rounding.HysteresisRounding(new List<double> { -5.4, -4.4 }, 0.8, 0.5));
        }
    }
}
