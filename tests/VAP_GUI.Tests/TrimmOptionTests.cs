/*
 * Checks how TrimmOption clamps or refuses new values for its start and end.
 */
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class TrimmOptionTests
    {
        [Fact]
        public void KeepsOneAtMostStartBelowEndAtMostMaxSize()
        {
            var trim = new TrimmOption(10);

            trim.Start = 0;
            trim.End = 11;
            Assert.Equal(1, trim.Start);
            Assert.Equal(10, trim.End);

            trim.Start = 3;
            trim.End = 3;
            // An end equal to the start is refused, so End keeps 10.
            Assert.Equal(10, trim.End);
            trim.End = 8;
            trim.Start = 8;
            Assert.Equal(3, trim.Start);
            Assert.Equal(8, trim.End);
        }
    }
}
