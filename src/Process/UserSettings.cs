using OfficeOpenXml;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace VAP_GUI.Process
{

    public class UserSettings
    {
        /// <summary>
        /// Integer representation of the selected filtering mode, -1 means none selected.
        /// </summary>
        public int FilteringModeIndex
        {
            get => filteringModeIndex; set
            {
                // Negative values are ignored, so the stored index stays at 0 or above.
                if (value >= 0) filteringModeIndex = value;
            }
        }

        /// <summary>
        /// Index representing window size value.
        /// </summary>
        public int WindowSizeIndex
        {
            get => windowSizeIndex; set
            {
                if (value >= 0) windowSizeIndex = value;
            }
        }

        /// <summary>
        /// Double value representing filter weight. This is the alpha value used in the exponential averaging.
        /// </summary>
        public double FilterWeight
        {
            get => filterWeight; set
            {
                // Weights of zero or below are ignored and the previous weight is kept.
                if (value > 0f) filterWeight = value;
            }
        }

        /// <summary>
        /// List representing the trimm option for each video.
        /// </summary>
        public List<TrimmOption> TrimmOptions { get; set; }

        /// <summary>
        /// Trimm option only used when global trimming is enabled.
        /// </summary>
        public TrimmOption GlobalTrimm { get; set; }

        /// <summary>
        /// Object representing all options for filtering.
        /// </summary>
        public RoundingOptions FilterRounding { get; set; }

        /// <summary>
        /// Object representing all options for displacement.
        /// </summary>
        public RoundingOptions DisplacementRounding { get; set; }

        private int filteringModeIndex = 0;
        private int windowSizeIndex = 0;
        private double filterWeight = 0.2;

        public UserSettings()
        {
            filteringModeIndex = 0;
            windowSizeIndex = 0;
            filterWeight = 0.2;
            FilterRounding = new RoundingOptions();
            DisplacementRounding = new RoundingOptions();
        }

        #region Save System

        /// <summary>
        /// Loads the settings from the saved excel file if found, otherwise uses defaults and prints error message.
        /// </summary>
        public static UserSettings SettingsLoader(string _path, List<List<double>> detectedValues)
        {
            UserSettings st = new UserSettings();
            // The global range spans the first video's values, and each video's own range spans
            // its own; an empty outer list throws here, outside the try block.
            int size = detectedValues.FirstOrDefault().Count;
            st.GlobalTrimm = new TrimmOption(size);
            st.TrimmOptions = detectedValues.Select(d => new TrimmOption(d.Count)).ToList();
            // The extension is appended only when missing, so "run" and "run.xlsx" load the same
            // file.
            string path = _path.EndsWith(".xlsx") ? _path : _path + ".xlsx";
            try
            {
                var inputFile = new FileInfo(path);
                using (var package = new ExcelPackage(inputFile))
                {
                    // Values are read from column 2 in a fixed row order starting at row 1; the
                    // order must match the one used when saving.
                    int column = 2, row = 1;
                    var sheet = package.Workbook.Worksheets["Settings"];
                    if (sheet != null)
                    {
                        // Setters reject out-of-range cell values, so an empty or invalid cell
                        // leaves the default in place.
                        st.FilteringModeIndex = sheet.Cells[row++, column].GetValue<int>();
                        st.WindowSizeIndex = sheet.Cells[row++, column].GetValue<int>();
                        st.FilterWeight = sheet.Cells[row++, column].GetValue<double>();
                        st.FilterRounding.SelectedIndex = sheet.Cells[row++, column].GetValue<int>();
                        st.FilterRounding.Precision = sheet.Cells[row++, column].GetValue<double>();
                        st.FilterRounding.HiOffset = sheet.Cells[row++, column].GetValue<double>();
                        st.FilterRounding.LowOffset = sheet.Cells[row++, column].GetValue<double>();
                        // Start is set before End, so a saved start at or beyond the default end
                        // (the full size) is rejected.
                        st.GlobalTrimm.Start = sheet.Cells[row++, column].GetValue<int>();
                        st.GlobalTrimm.End = sheet.Cells[row++, column].GetValue<int>();
                        st.DisplacementRounding.SelectedIndex = sheet.Cells[row++, column].GetValue<int>();
                        st.DisplacementRounding.Precision = sheet.Cells[row++, column].GetValue<double>();
                        st.DisplacementRounding.HiOffset = sheet.Cells[row++, column].GetValue<double>();
                        st.DisplacementRounding.LowOffset = sheet.Cells[row++, column].GetValue<double>();
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("Error loading settings");
            }
            return st;
        }
        #endregion
    }
}
