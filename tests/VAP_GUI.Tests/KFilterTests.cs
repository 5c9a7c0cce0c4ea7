/*
 * Writes a small results workbook, runs KFilter over it and checks both the returned series and
 * the KalmanFiltered sheet that it writes back into the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class KFilterTests
    {
        [Fact]
        public void ProcessFile_FiltersEachColumnWithTheShippedGainsAndFillsLostFrames()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var headers = new List<string> { "Bindi 1 X", "Bindi 1 Y", "Bindi 2 X", "Bindi 2 Y" };
            // Laid out as MainWindow.StoreValues writes it; bindi 1 is lost (-1) on the third frame.
            var frames = new[]
            {
                new object[] { 10, 20, 50, 60 },
                new object[] { 12, 21, 50, 60 },
                new object[] { -1, -1, 51, 61 },
                new object[] { 17, 23, 52, 62 },
            };
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Info");
                var sheet = package.Workbook.Worksheets.Add("DetectedValues");
                for (int col = 0; col < headers.Count; col++)
                    sheet.Cells[1, col + 1].Value = headers[col];
                // Frame rows start at row 2, under the header row, with one row per frame and one
                // column per coordinate.
                sheet.Cells[2, 1].LoadFromArrays(frames);
                package.SaveAs(new FileInfo(path));
            }

            var results = new KFilter(path, false).processFile();

            Assert.Equal(headers, results.headers);
            // Alpha 0.2 and beta 0.5: the lost frame takes the prediction 12 + 2 = 14, and the next
            // estimate moves a fifth of the way from the prediction 16 towards 17.
            Assert.Equal(new List<double> { 10, 12, 14, 17 }, results.detectedValues[0]);
            // The filtered values are compared with a tolerance because 16 + 0.2 × (17 − 16) need
            // not come out as exactly 16.2 in floating point.
            Assert.Equal(new[] { 10, 12, 14, 16.2 }, results.filteredValues[0], new Tolerance());
            Assert.Equal(4, results.filteredValues.Count);
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var filtered = package.Workbook.Worksheets["KalmanFiltered"];
                // The sheet repeats the headers in row 1, so the fourth frame of the first column
                // sits in row 5.
                Assert.Equal("Bindi 2 Y", filtered.Cells[1, 4].GetValue<string>());
                Assert.Equal(16.2, filtered.Cells[5, 1].GetValue<double>(), 9);
            }
            File.Delete(path);
        }

        private class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
            /// <summary>
            /// A constant hash keeps GetHashCode consistent with the tolerant Equals.
            /// </summary>
            public int GetHashCode(double value) => 0;
        }
    }
}
