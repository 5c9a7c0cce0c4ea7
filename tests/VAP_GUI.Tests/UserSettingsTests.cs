/*
 * Writes results workbooks with and without a Settings sheet and checks what
 * UserSettings.SettingsLoader reads back: the saved values, the defaults when the sheet is
 * missing, and the defaults for cells that are out of range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using VAP_GUI.Process;
using Xunit;

namespace VAP_GUI.Tests
{
    public class UserSettingsTests
    {
        /// <summary>
        /// Two detected series of 10 and 6 ones; their lengths become the MaxSize and the default
        /// End of the per-video trim options.
        /// </summary>
        private static readonly List<List<double>> detected =
            new[] { 10, 6 }.Select(count => Enumerable.Repeat(1.0, count).ToList()).ToList();

        /// <summary>
        /// Writes a results workbook, with a Settings sheet holding the values in column 2 in the
        /// row order ResultControls.StoreValues writes them, when any are given.
        /// </summary>
        private static string WriteResults(params object[] settings)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("DetectedValues").Cells[1, 1].Value = "Bindi 1 X";
                // Each setting goes in its own row of column 2, starting at row 1.
                if (settings.Length > 0)
                    package.Workbook.Worksheets.Add("Settings").Cells[1, 2].LoadFromArrays(settings.Select(value => new[] { value }));
                package.SaveAs(new FileInfo(path));
            }
            return path;
        }

        [Fact]
        public void SettingsLoader_ReadsTheSavedSettings()
        {
            // Rows 1 to 13 hold: filtering mode, window size, filter weight, filter rounding
            // index, precision, high and low offsets, global trim start and end, displacement
            // rounding index, then its precision, high and low offsets.
            string path = WriteResults(2, 3, 0.4, 1, 0.5, 0.6, 0.7, 3, 8, 0, 2.0, 0.3, 0.9);

            var settings = UserSettings.SettingsLoader(path, detected);

            Assert.Equal(2, settings.FilteringModeIndex);
            Assert.Equal(3, settings.WindowSizeIndex);
            Assert.Equal(0.4, settings.FilterWeight);
            Assert.Equal(1, settings.FilterRounding.SelectedIndex);
            Assert.Equal(new[] { 0.5, 0.6, 0.7 }, new[] { settings.FilterRounding.Precision, settings.FilterRounding.HiOffset, settings.FilterRounding.LowOffset });
            Assert.Equal(new[] { 3, 8 }, new[] { settings.GlobalTrimm.Start, settings.GlobalTrimm.End });
            Assert.Equal(0, settings.DisplacementRounding.SelectedIndex);
            Assert.Equal(new[] { 2.0, 0.3, 0.9 }, new[] { settings.DisplacementRounding.Precision, settings.DisplacementRounding.HiOffset, settings.DisplacementRounding.LowOffset });
            // MaxSize comes from the detected series, not from the sheet.
            Assert.Equal(new[] { 10, 6 }, settings.TrimmOptions.Select(trim => trim.MaxSize));
            File.Delete(path);
        }

        [Fact]
        public void SettingsLoader_GivesDefaultsWithoutASettingsSheet()
        {
            string path = WriteResults();

            var settings = UserSettings.SettingsLoader(path, detected);

            Assert.Equal(0, settings.FilteringModeIndex);
            Assert.Equal(0.2, settings.FilterWeight);
            Assert.Equal(1.0, settings.FilterRounding.Precision);
            // With no sheet the global range spans 1 to 10, matching the 10-value series.
            Assert.Equal(new[] { 1, 10 }, new[] { settings.GlobalTrimm.Start, settings.GlobalTrimm.End });
            // Each video's trim range spans its own values.
            Assert.Equal(new[] { 10, 6 }, settings.TrimmOptions.Select(trim => trim.End));
            File.Delete(path);
        }

        [Fact]
        public void SettingsLoader_KeepsTheDefaultOfAnOutOfRangeCell()
        {
            // Against the defaults: mode -1, weight 0, precision -0.5, low offset 0 and the trim
            // pair 12 and 11 are out of range; window size 3 is not.
            string path = WriteResults(-1, 3, 0, 1, -0.5, 0.6, 0, 12, 11, 0, 2.0, 0.3, 0.9);

            var settings = UserSettings.SettingsLoader(path, detected);

            Assert.Equal(0, settings.FilteringModeIndex);
            Assert.Equal(0.2, settings.FilterWeight);
            Assert.Equal(1.0, settings.FilterRounding.Precision);
            Assert.Equal(0.8, settings.FilterRounding.LowOffset);
            Assert.Equal(new[] { 1, 10 }, new[] { settings.GlobalTrimm.Start, settings.GlobalTrimm.End });
            // A valid cell keeps its value even when other cells in the sheet are rejected.
            Assert.Equal(3, settings.WindowSizeIndex);
            File.Delete(path);
        }
    }
}
