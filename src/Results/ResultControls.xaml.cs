/*
 * Drives a window of smoothing, rounding, displacement and trimming controls for paired series of
 * estimated values, and hands the results to a separate ResultView window for plotting. The
 * constructor loads UserSettings for the workbook at path and fills the controls from them.
 * GenerateGraphData then rebuilds three lists from kalmanEstimated: a filtered copy of each
 * series, a rounded copy of each filtered series, and one rounded displacement series per
 * consecutive pair. Text-changed handlers check input with regular expressions and keep the last
 * accepted value in fields that GenerateGraphData reads, while buttons and some checkboxes rerun
 * the pipeline and redraw the pair at currentIndex. StoreValues writes the settings and results
 * back into the workbook with EPPlus.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using VAP_GUI.Process;

namespace VAP_GUI.Results
{
    /// <summary>
    /// Interaction logic for ResultControls.xaml
    /// </summary>
    public partial class ResultControls : Window
    {
        /// <summary>
        /// Series names, taken as consecutive pairs: pair i covers headers[2i] and headers[2i+1],
        /// which is why navigation and trim indexing multiply by two.
        /// </summary>
        List<string> headers;
        /// <summary>
        /// Raw detected values; in this window they are only passed to UserSettings.SettingsLoader.
        /// </summary>
        List<List<double>> detected;
        /// <summary>
        /// Input to every filter run in GenerateGraphData, one inner list per series, assumed to
        /// follow the order of headers because StoreValues labels column i with headers[i].
        /// </summary>
        List<List<double>> kalmanEstimated;

        /// <summary>
        /// Rebuilt by GenerateGraphData: smoothed and rounded hold one list per kalmanEstimated
        /// series, displacement one list per pair, so six series give six, six and three lists.
        /// </summary>
        List<List<double>> smoothed = new List<List<double>>();
        List<List<double>> rounded = new List<List<double>>();
        List<List<double>> displacement = new List<List<double>>();
        /// <summary>
        /// Only chooses what the view draws; the displacement lists are computed on every pipeline
        /// run either way.
        /// </summary>
        bool showDisplacement = false;
        /// <summary>
        /// Index of the displayed pair, not of a series; it runs from 0 to headers.Count / 2 - 1.
        /// </summary>
        int currentIndex = 0;
        /// <summary>
        /// Accepts 0, 0. or 0 followed by a fraction such as 0.35; it rejects 1, .5 and empty text,
        /// so any accepted weight is below one.
        /// </summary>
        Regex smallDecimalRegex = new Regex("^(0[.]|(0([.][0-9]+)?))$");
        /// <summary>
        /// Accepts digits with an optional point and optional fraction digits, such as 12, 3. or
        /// 1.5; a leading point like .5, a sign or empty text is rejected.
        /// </summary>
        Regex decimalRegex = new Regex("^[0-9]+([.]?)([0-9]+)?$");
        /// <summary>
        /// Digits only; empty text, signs and points are rejected.
        /// </summary>
        Regex integerRegex = new Regex("^[0-9]+$");
        string weight = "0.2";
        string path = "";
        string selectedFilter = "";
        bool useHysteresis = false;
        /// <summary>
        /// Names of the last rounding choices, set by GenerateGraphData and shown by UpdateTitle;
        /// the displacement name is set only when at least one pair has been processed.
        /// </summary>
        string selectedRounding;
        string selectedRounding_displacement;
        UserSettings settings;
        ResultView view;

        /// <summary>
        /// Defaults until the matching text-changed handlers store an accepted value;
        /// GenerateGraphData reads these six for rounding and StoreValues writes them to the
        /// Settings sheet.
        /// </summary>
        double lowOffset = 0.8;
        double hiOffset = 0.5;
        double decimal_precision = 1;
        double lowOffset_displacement = 0.8;
        double hiOffset_displacement = 0.5;
        double decimal_precision_displacement = 1;
        /// <summary>
        /// Length passed only to the length-filtered displacement; it is not written to the
        /// Settings sheet.
        /// </summary>
        double vector_size = 1;

        /// <summary>
        /// Constructor of the window for displaying the smoothed graphs. Takes the results from the 
        /// analysis and opens up a windows with controls for the smoothing.
        /// </summary>
        /// <param name="_headers"></param>
        /// <param name="_detected"></param>
        /// <param name="_KalmanEstimated"></param>
        /// <param name="_path"></param>
        public ResultControls(List<string> _headers, List<List<double>> _detected, List<List<double>> _KalmanEstimated, string _path)
        {
            headers = _headers;
            detected = _detected;
            kalmanEstimated = _KalmanEstimated;
            path = _path;

            // The named controls must exist before InitControls and the handlers touch them, so
            // this comes before everything that reads a control.
            InitializeComponent();

            // Loaded before InitControls, which copies these settings into the controls, and
            // before GenerateGraphData, which reads GlobalTrimm.
            settings = UserSettings.SettingsLoader(path, detected);

            // Fills the controls and computes the first smoothed, rounded and displacement lists,
            // so DisplayGraph below has data to hand to the view.
            InitControls();

            OpenViewDialog();
            DisplayGraph();
        }

        /// <summary>
        /// Initializes the concrol layout with values
        /// </summary>
        private void InitControls()
        {
            // Ten odd sizes from 3 to 21; settings.WindowSizeIndex selects a position in this
            // list.
            Window_Size.ItemsSource = new List<string> { "3", "5", "7", "9", "11", "13", "15", "17", "19", "21" };

            Smoothing_Type.SelectedIndex = settings.FilteringModeIndex;
            Window_Size.SelectedIndex = settings.WindowSizeIndex;

            // Saved numbers are written as text; fields such as decimal_precision and lowOffset
            // change only through the text-changed handlers below, so saved values reach
            // GenerateGraphData only by way of those handlers.
            RoundingTypeSelector.SelectedIndex = settings.FilterRounding.SelectedIndex;
            RoundingPrecision.Text = settings.FilterRounding.Precision.ToString();
            LowOffSetInput.Text = settings.FilterRounding.LowOffset.ToString();
            HiOffSetInput.Text = settings.FilterRounding.HiOffset.ToString();

            // Weight_Input_TextChanged accepts only text matching smallDecimalRegex, so a saved
            // weight like 1 or .5 is not taken into weight, which keeps its 0.2 default.
            Weight_Input.Text = settings.FilterWeight.ToString();

            GlobalStartInput.Text = settings.GlobalTrimm.Start.ToString();
            TrimValueLabel.Content = "Current value: " + settings.GlobalTrimm.Start;

            // The displacement type is not restored from settings; each window starts at option 0,
            // the plain displacement.
            Displacement_Type.SelectedIndex = 0;

            RoundingTypeSelectorD.SelectedIndex = settings.DisplacementRounding.SelectedIndex;
            RoundingPrecisionD.Text = settings.DisplacementRounding.Precision.ToString();
            LowOffSetInputD.Text = settings.DisplacementRounding.LowOffset.ToString();
            HiOffSetInputD.Text = settings.DisplacementRounding.HiOffset.ToString();

            // Runs the full pipeline once with the values just placed in the controls.
            GenerateGraphData();
        }

        /// <summary>
        /// Opens up the result view window, creating it if it is not open
        /// </summary>
        private void OpenViewDialog()
        {
            // A WPF window cannot be shown again after it has been closed, so a fresh ResultView
            // is made from the same settings object; otherwise the open one is reused.
            if (view == null || view.IsClosed)
            {
                view = new ResultView(settings);
            }
            view.Show();
        }

        /// <summary>
        /// Changes current index for display, scrolls up but starts from 0 after maximum
        /// </summary>
        public void increaseIndex()
        {
            // Wraps past the last pair: with six headers there are three pairs, so the index goes
            // 0, 1, 2 and then back to 0.
            currentIndex = currentIndex < (headers.Count / 2 - 1) ? currentIndex + 1 : 0;
        }

        /// <summary>
        /// Changes current index for display, scrolls down but ends up at max index after minimum index 0
        /// </summary>
        public void decreaseIndex()
        {
            // Wraps below zero to the last pair: with six headers, 0 goes to 2.
            currentIndex = currentIndex == 0 ? (headers.Count / 2 - 1) : currentIndex - 1;
        }

        /// <summary>
        /// Will display the graph at the current index.
        /// The graph generation is in another module
        /// </summary>
        private void DisplayGraph(int index = 0)
        {
            // Reopens the view if the user closed it, so navigating brings the plot back.
            OpenViewDialog();
            // The trim boxes show the trim of the first series of the pair, at position 2 * index.
            TrimStartInput.Text = settings.TrimmOptions[2 * index].Start.ToString();
            TrimEndInput.Text = settings.TrimmOptions[2 * index].End.ToString();
            // The view receives the whole lists plus the pair index and the displacement flag and
            // picks what to draw.
            view.DisplayGraphExternal(headers, kalmanEstimated,smoothed, rounded, displacement, index, showDisplacement);
        }

        /// <summary>
        /// Displays the graph at the current index
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void windowsFormsHost1_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayGraph(currentIndex);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            increaseIndex();
            DisplayGraph(currentIndex);
        }

        private void previousButton_Click(object sender, RoutedEventArgs e)
        {
            decreaseIndex();
            DisplayGraph(currentIndex);
        }

        /// <summary>
        /// Triggered when the user changes the filter type. The IIR filters show the weight input,
        /// the window based filters show the window size, and no filter hides both.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            // Positions 0 and 3 are the two IIR filters in GenerateGraphData, which take the
            // weight; the last item means no filter; every other position is a window filter. With
            // five items, position 4 hides both inputs.
            if ((c.SelectedIndex == 0) || (c.SelectedIndex == 3))
            {
                Weight_Input.Visibility = Visibility.Visible;
                Window_Size.Visibility = Visibility.Hidden;
            }
            else if (c.SelectedIndex == (c.Items.Count - 1))
            {
                Weight_Input.Visibility = Visibility.Hidden;
                Window_Size.Visibility = Visibility.Hidden;
            }
            else
            {
                Weight_Input.Visibility = Visibility.Hidden;
                Window_Size.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// User can only enter decimal numbers into the text field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Weight_Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rejected text is replaced by the last accepted weight, so typing 1 over 0.2 leaves
            // 0.2 in the box; accepted text becomes the new weight.
            TextBox c = (TextBox)e.Source;
            if (!smallDecimalRegex.IsMatch(c.Text))
            {
                c.Text = weight;
                e.Handled = true;
            }
            else
            {
                weight = c.Text;
            }
        }


        /// <summary>
        /// Will run the Actual filter depending on the current settings
        /// and show the graph.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            // Values typed into the boxes reach the lists only when this or another handler reruns
            // GenerateGraphData.
            GenerateGraphData();
            DisplayGraph(currentIndex);
        }

        /// <summary>
        /// Walks kalmanEstimated in order, filtering and rounding each series with the current
        /// selections and the fields kept by the text handlers; after each odd-numbered series the
        /// pair just finished becomes one displacement list. Labels are refreshed at the end.
        /// </summary>
        private void GenerateGraphData()
        {
            ///clear the lists
            int counter = 0;
            // Clearing first keeps repeated runs from appending to the results of earlier runs.
            smoothed.Clear();
            rounded.Clear();
            displacement.Clear();

            ///Apply the Filters for each list
            foreach (List<double> list in kalmanEstimated)
            {
                List<double> estimated_smooth;
                List<double> estimated_rounded;
                int filterWindowSize = Window_Size.SelectedIndex + 1;
                // Positions 0 to 3 pick a filter; any other position, including -1 for no
                // selection, falls to NoFilter.
                switch (Smoothing_Type.SelectedIndex)
                {
                    case 0:
                        selectedFilter = "Zero-phase IIR";
                        double filterconstant = Convert.ToDouble(weight);
                        estimated_smooth = Filtering.ZeroPhaseIIR(list, filterconstant);
                        break;
                    case 1:
                        selectedFilter = "Median Filter";
                        estimated_smooth = Filtering.MedianFilter(list, filterWindowSize);
                        break;
                    case 2:
                        selectedFilter = "Moving Average";
                        estimated_smooth = Filtering.MovingAverage(list, filterWindowSize);
                        break;
                    case 3:
                        selectedFilter = "First Order IIR";
                        double cutoff = Convert.ToDouble(weight);
                        estimated_smooth = Filtering.FirstOrderIIR(list, cutoff);
                        break;
                    default:
                        selectedFilter = "None";
                        estimated_smooth = Filtering.NoFilter(list);
                        break;
                }

                // The rounding choice comes from RoundingTypeSelector; positions other than 0 and
                // 1 leave the smoothed values unrounded.
                switch (RoundingTypeSelector.SelectedIndex)
                {
                    case 0:
                        selectedRounding = "Nearest Digit";
                        estimated_rounded = Rounding.NearestDigit(estimated_smooth, decimal_precision);
                        break;
                    case 1:
                        selectedRounding = "Hysteresis";
                        estimated_rounded = Rounding.HysteresisRounding(estimated_smooth, lowOffset, hiOffset, decimal_precision);
                        break;
                    default:
                        selectedRounding = "None";
                        estimated_rounded = Rounding.NoRounding(estimated_smooth);
                        break;
                }
                // Both lists are added before the pair check, because the displacement step below
                // reads rounded[counter].
                smoothed.Add(estimated_smooth);
                rounded.Add(estimated_rounded);

                // Odd counters close a pair: at counter 3 the pair is rounded[2] and rounded[3]. A
                // trailing unpaired series gets no displacement.
                if (counter % 2 == 1)
                {
                    List<double> estimated_displacement;
                    switch (Displacement_Type.SelectedIndex)
                    {
                        case 0:
                        default:
                            // Only the global trim start and end are passed here, not the per-pair
                            // TrimmOptions.
                            estimated_displacement = Displacement.GetDisplacement(rounded[counter-1], rounded[counter], settings.GlobalTrimm.Start, settings.GlobalTrimm.End);
                            break;
                        case 1:
                            // vector_size is read only by this variant, which is why the
                            // VectorLength box is hidden for option 0.
                            estimated_displacement = Displacement.GetLengthFilteredDisplacement(rounded[counter-1], rounded[counter], settings.GlobalTrimm.Start, settings.GlobalTrimm.End, vector_size);
                            break;
                    }

                    List<double> estimated_displacement_rounded;

                    // Displacement has its own rounding selector, precision and offsets, separate
                    // from the series rounding above.
                    switch (RoundingTypeSelectorD.SelectedIndex)
                    {
                        case 0:
                            selectedRounding_displacement = "Nearest Digit";
                            estimated_displacement_rounded = Rounding.NearestDigit(estimated_displacement, decimal_precision_displacement);
                            break;
                        case 1:
                            selectedRounding_displacement = "Hysteresis";
                            estimated_displacement_rounded = Rounding.HysteresisRounding(estimated_displacement, lowOffset_displacement, hiOffset_displacement, decimal_precision_displacement);
                            break;
                        default:
                            selectedRounding_displacement = "None";
                            estimated_displacement_rounded = Rounding.NoRounding(estimated_displacement);
                            break;
                    }

                    // One entry per pair, so displacement[i] belongs to headers 2i and 2i+1.
                    displacement.Add(estimated_displacement_rounded);

                }
                counter++;
            }

            // Runs once after the loop, so the labels name the choices of the last series
            // processed; with no series the names keep their earlier values.
            UpdateTitle();
        }

        /// <summary>
        /// Function for storing the settings and results for this screen to the result workbook
        /// </summary>
        private void StoreValues()
        {
            // Rewrites four sheets in the workbook at path: Settings, Smoothed, Trimmed and
            // Displacement. Any exception is passed on, so a failed write reaches
            // GlobalStartButton_Click.
            try
            {
                FileInfo fileInfo = new FileInfo(path);
                using (ExcelPackage excelPackage = new ExcelPackage(fileInfo))
                {
                    string sheetName = "Settings";
                    try
                    {
                        // The sheet is deleted and added again so it starts empty; if either step
                        // fails, the message is logged and writing continues with whatever sheet
                        // has that name.
                        excelPackage.Workbook.Worksheets.Delete(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet does not exist: " + sheetName);
                    }

                    try
                    {
                        excelPackage.Workbook.Worksheets.Add(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet already exists: " + sheetName);

                    }
                    ExcelWorksheet Settings_Worksheet = excelPackage.Workbook.Worksheets[sheetName];

                    // Values go down column 2 starting at row 1, one setting per row; the thirteen
                    // labels loaded into column 1 below must keep this same order.
                    int row = 1;
                    int dest = 2;

                    Settings_Worksheet.Cells[row++, dest].Value = Smoothing_Type.SelectedIndex;
                    Settings_Worksheet.Cells[row++, dest].Value = Window_Size.SelectedIndex;
                    Settings_Worksheet.Cells[row++, dest].Value = Convert.ToDouble(weight);
                    Settings_Worksheet.Cells[row++, dest].Value = RoundingTypeSelector.SelectedIndex;
                    Settings_Worksheet.Cells[row++, dest].Value = decimal_precision;
                    // High offset comes before low offset, matching the label order below.
                    Settings_Worksheet.Cells[row++, dest].Value = hiOffset;
                    Settings_Worksheet.Cells[row++, dest].Value = lowOffset;
                    Settings_Worksheet.Cells[row++, dest].Value = settings.GlobalTrimm.Start;
                    Settings_Worksheet.Cells[row++, dest].Value = settings.GlobalTrimm.End;
                    Settings_Worksheet.Cells[row++, dest].Value = RoundingTypeSelectorD.SelectedIndex;
                    Settings_Worksheet.Cells[row++, dest].Value = decimal_precision_displacement;
                    Settings_Worksheet.Cells[row++, dest].Value = hiOffset_displacement;
                    Settings_Worksheet.Cells[row++, dest].Value = lowOffset_displacement;

                    var headerLabels = new List<string>() { "Smoothing Type", "Window Size", "Filter constant", "Rounding Type", "Rounding Precision", "Rounding HiOffset", "Rounding LowOffset", "TrimStart", "TrimEnd", "Rounding Type Displacement", "Rounding Precision Displacement", "Rounding HiOffset Displacement", "Rounding LowOffset Displacement" };
                    // Each label is wrapped in a one-element row, so LoadFromArrays writes them
                    // down column 1 rather than across row 1.
                    Settings_Worksheet.Cells[1, 1].LoadFromArrays(headerLabels.Select(val => new object[] { val }));

                    // An existing sheet is cleared before it is written, so older, longer columns
                    // leave no extra cells.
                    sheetName = "Smoothed";
                    try
                    {
                        excelPackage.Workbook.Worksheets.Add(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet already exists: " + sheetName);

                    }
                    ExcelWorksheet Smoothed_Worksheet = excelPackage.Workbook.Worksheets[sheetName];
                    Smoothed_Worksheet.Cells.Clear();

                    // Column i + 1 holds series i: its name in row 1 and its values from row 2
                    // down.
                    for (int i = 0; i < smoothed.Count; i++)
                    {

                        Smoothed_Worksheet.Cells[1, (i + 1)].Value = headers[i];
                        Smoothed_Worksheet.Cells[2, (i + 1)].LoadFromArrays((smoothed[i]).Select(val => new object[] { val }));
                    }

                    sheetName = "Trimmed";
                    try
                    {
                        excelPackage.Workbook.Worksheets.Delete(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet does not exist: " + sheetName);
                    }
                    try
                    {
                        excelPackage.Workbook.Worksheets.Add(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet already exists: " + sheetName);

                    }
                    ExcelWorksheet Trimmed_Worksheet = excelPackage.Workbook.Worksheets[sheetName];

                    for (int i = 0; i < headers.Count; i++)
                    {
                        Trimmed_Worksheet.Cells[1, (i + 1)].Value = headers[i];
                        // Trim start and end are 1-based and inclusive: with Start 3 and End 10,
                        // GetRange(2, 8) takes items 3 through 10. The loop runs over
                        // headers.Count, so rounded needs one list per header, and the range must
                        // lie inside each list or GetRange throws.
                        Trimmed_Worksheet.Cells[2, (i + 1)].LoadFromArrays((rounded[i].GetRange(settings.GlobalTrimm.Start - 1, settings.GlobalTrimm.End - settings.GlobalTrimm.Start + 1)).Select(val => new object[] { val }));
                    }

                    sheetName = "Displacement";
                    try
                    {
                        excelPackage.Workbook.Worksheets.Delete(sheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet does not exist: " + sheetName);

                    }
                    // Unlike the other sheets, this Add has no catch, so a failure here is passed
                    // on to the caller.
                    excelPackage.Workbook.Worksheets.Add(sheetName);
                    ExcelWorksheet Displacement_Worksheet = excelPackage.Workbook.Worksheets[sheetName];

                    for (int i = 0; i < displacement.Count; i++)
                    {
                        // One column per pair, titled with the first header of the pair plus Y.
                        Displacement_Worksheet.Cells[1, (i + 1)].Value = headers[2 * i] + "Y";
                        Displacement_Worksheet.Cells[2, (i + 1)].LoadFromArrays((displacement[i]).Select(val => new object[] { val }));
                    }

                    // Nothing reaches the file until Save, so an exception before this point
                    // leaves the workbook on disk as it was.
                    excelPackage.Save();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void HysteresisCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            useHysteresis = true;
            GenerateGraphData();
            DisplayGraph(currentIndex);
        }

        private void HysteresisCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            useHysteresis = false;
            GenerateGraphData();
            DisplayGraph(currentIndex);
        }

        private void UpdateTitle()
        {
            // Shows the names stored by the last GenerateGraphData run.
            this.FilterTitle.Content = "Smoothing Type: " + selectedFilter;
            this.RoundingInfo.Content = "Rounding (after filter): " + selectedRounding;
            this.RoundingInfoD.Content = "Rounding (for displacement): " + selectedRounding_displacement;
            this.TrimValueLabel.Content = "Current value: " + settings.GlobalTrimm.Start;
            // The global start box is reset to the smallest per-series trim start, so starts 5, 5,
            // 12 and 12 show 5; Min throws if TrimmOptions is empty.
            int currentMin = settings.TrimmOptions.Min(o => o.Start);
            GlobalStartInput.Text = currentMin.ToString();
        }

        private void VectorLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            // Rejected text reverts to the last accepted length; accepted text updates vector_size
            // at once, but it affects the lists only at the next pipeline run.
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = vector_size.ToString();
                e.Handled = true;
            }
            else
            {
                vector_size = Convert.ToDouble(c.Text);
            }
        }

        private void RoundingPrecision_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            // Same revert-or-store pattern as the other boxes; the new precision applies at the
            // next GenerateGraphData run.
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = decimal_precision.ToString();
                e.Handled = true;
            }
            else
            {
                decimal_precision = Convert.ToDouble(c.Text);
            }
        }

        private void RoundingTypeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox c = (ComboBox)sender;
            // The last item means no rounding, which needs no precision.
            if (c.SelectedIndex == (c.Items.Count - 1))
            {
                RoundingPrecision.Visibility = Visibility.Hidden;
                PrecisionTitle.Visibility = Visibility.Hidden;
            }
            else
            {
                RoundingPrecision.Visibility = Visibility.Visible;
                PrecisionTitle.Visibility = Visibility.Visible;
            }
            // The null check skips the panels if the handler runs before they exist; position 1,
            // Hysteresis, is the only rounding choice that reads the offsets.
            if (HysteresisOptionsPanel != null)
            {
                if (c.SelectedIndex == 1)
                {
                    HysteresisOptionsPanel.Visibility = Visibility.Visible;
                    HysteresisOptionsPanel2.Visibility = Visibility.Visible;
                }
                else
                {
                    HysteresisOptionsPanel.Visibility = Visibility.Hidden;
                    HysteresisOptionsPanel2.Visibility = Visibility.Hidden;
                }
            }
        }

        private void HiOffSetInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            // Keeps hiOffset and the box in agreement by restoring the last accepted value on
            // rejected text.
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = hiOffset.ToString();
                e.Handled = true;
            }
            else
            {
                hiOffset = Convert.ToDouble(c.Text);
            }
        }

        private void LowOffSetInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = lowOffset.ToString();
                e.Handled = true;
            }
            else
            {
                lowOffset = Convert.ToDouble(c.Text);
            }
        }

        private void Displacement_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            // Position 0 is the plain displacement, which takes no vector length.
            if (c.SelectedIndex == 0)
            {
                VectorLength.Visibility = Visibility.Hidden;
            }
            else
            {
                VectorLength.Visibility = Visibility.Visible;
            }
        }

        private void ToggleDButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the view changes; the displacement lists already exist, so no pipeline run is
            // needed.
            showDisplacement = !showDisplacement;
            DisplayGraph(currentIndex);
        }

        private void DisplacementCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox and the toggle button share one flag, so each overrides whatever the
            // other last set.
            showDisplacement = true;
            DisplayGraph(currentIndex);
        }

        private void DisplacementCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            showDisplacement = false;
            DisplayGraph(currentIndex);
        }

        private void TrimmData_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the pipeline and redraws after the trim boxes have changed
            // settings.TrimmOptions.
            GenerateGraphData();
            DisplayGraph(currentIndex);
        }

        private void TrimStartInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;

            // Both series of the current pair get the same start; rejected text reverts to the
            // stored start of the second series.
            if (integerRegex.IsMatch(c.Text))
            {
                settings.TrimmOptions[2 * currentIndex].Start = Convert.ToInt32(c.Text);
                settings.TrimmOptions[2 * currentIndex + 1].Start = Convert.ToInt32(c.Text);
            }
            else
            {
                c.Text = settings.TrimmOptions[2 * currentIndex + 1].Start.ToString();
                e.Handled = true;
            }
        }

        private void TrimEndInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;

            if (integerRegex.IsMatch(c.Text))
            {
                // Same pairing as the start handler, for the inclusive end.
                settings.TrimmOptions[2 * currentIndex].End = Convert.ToInt32(c.Text);
                settings.TrimmOptions[2 * currentIndex + 1].End = Convert.ToInt32(c.Text);
            }
            else
            {
                c.Text = settings.TrimmOptions[2 * currentIndex + 1].End.ToString();
                e.Handled = true;
            }
        }

        private void ClearTrim_Click(object sender, RoutedEventArgs e)
        {

            // Resets the pair to its full range, start 1 and end at each series' MaxSize, the
            // 1-based inclusive form also used for the Trimmed sheet.
            settings.TrimmOptions[2 * currentIndex].Start = 1;
            settings.TrimmOptions[2 * currentIndex + 1].Start = 1;
            settings.TrimmOptions[2 * currentIndex].End = settings.TrimmOptions[2 * currentIndex].MaxSize;
            settings.TrimmOptions[2 * currentIndex + 1].End = settings.TrimmOptions[2 * currentIndex + 1].MaxSize;
            GenerateGraphData();
            DisplayGraph(currentIndex);
        }

        private void GlobalStartButton_Click(object sender, RoutedEventArgs e)
        {
            // The text handler keeps this box to digits, but a number beyond the int range still
            // makes Convert.ToInt32 throw.
            int newStart = Convert.ToInt32(GlobalStartInput.Text);
            // Only Start is changed; GlobalTrimm.End keeps its loaded value.
            settings.GlobalTrimm.Start = newStart;
            TrimValueLabel.Content = "Current value: " + settings.GlobalTrimm.Start;
            GenerateGraphData();
            DisplayGraph(currentIndex);

            // Saving follows the rerun so the workbook receives the lists computed with the new
            // start, and the Settings sheet records it as TrimStart.
            StoreValues();
        }

        private void GlobalStartInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = e.Source as TextBox;
            // Only validates; the value is applied when GlobalStartButton_Click reads the box.
            if (!integerRegex.IsMatch(c.Text))
            {
                c.Text = settings.GlobalTrimm.Start.ToString();
                e.Handled = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window also closes the plot window, if one was created.
            view?.Close();
        }

        private void RoundingTypeSelectorD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = (ComboBox)sender;
            // Mirrors the series rounding handler for the displacement rounding controls, with the
            // same last-item and position-1 rules.
            if (c.SelectedIndex == (c.Items.Count - 1))
            {
                RoundingPrecisionD.Visibility = Visibility.Hidden;
                PrecisionTitleD.Visibility = Visibility.Hidden;
            }
            else
            {
                RoundingPrecisionD.Visibility = Visibility.Visible;
                PrecisionTitleD.Visibility = Visibility.Visible;
            }
            if (HysteresisOptionsPanelD != null)
            {
                if (c.SelectedIndex == 1)
                {
                    HysteresisOptionsPanelD.Visibility = Visibility.Visible;
                    HysteresisOptionsPanelD2.Visibility = Visibility.Visible;
                }
                else
                {
                    HysteresisOptionsPanelD.Visibility = Visibility.Hidden;
                    HysteresisOptionsPanelD2.Visibility = Visibility.Hidden;
                }
            }
        }

        private void RoundingPrecisionD_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = decimal_precision_displacement.ToString();
                e.Handled = true;
            }
            else
            {
                decimal_precision_displacement = Convert.ToDouble(c.Text);
            }
        }

        private void HiOffSetInputD_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = hiOffset_displacement.ToString();
                e.Handled = true;
            }
            else
            {
                hiOffset_displacement = Convert.ToDouble(c.Text);
            }
        }

        private void LowOffSetInputD_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox c = (TextBox)e.Source;
            if (!decimalRegex.IsMatch(c.Text))
            {
                c.Text = lowOffset_displacement.ToString();
                e.Handled = true;
            }
            else
            {
                lowOffset_displacement = Convert.ToDouble(c.Text);
            }
        }
    }
}
