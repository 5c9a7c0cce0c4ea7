using System.Collections.Generic;
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class DisplacementTests
    {
        [Fact]
        public void GetDisplacement_MeasuresFromTheFirstTrimmedPoint()
        {
            var x = new List<double> { 0, 3, 3, 6, 100 };
            var y = new List<double> { 0, 4, 0, 8, 100 };

            // Trim bounds are 1-based and inclusive: frames 2 to 4.
            var displacement = Displacement.GetDisplacement(x, y, 2, 4);

            Assert.Equal(new List<double> { 0, 4, 5 }, displacement);
        }

        [Fact]
        public void GetLengthFilteredDisplacement_HoldsUntilTheMarkerMovesAVector()
        {
            var x = new List<double> { 9, 0, 1, 3, 3.5 };
            var y = new List<double> { 9, 0, 0, 0, 0 };

            var displacement = Displacement.GetLengthFilteredDisplacement(x, y, 2, 5, 2);

            // 1 is under 2 from the start; 3 is 2 from it; 3.5 is only 0.5 from the last accepted 3.
            Assert.Equal(new List<double> { 0, 0, 3, 3 }, displacement);
        }
    }
}
