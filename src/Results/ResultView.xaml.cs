/*
 * A WPF window hosting a ZedGraph control that plots one pair of tracked series at a time.
 * DisplayGraphExternal rebuilds the master pane for a pair index, using series 2*index and
 * 2*index+1 of the Kalman, smoothed and rounded lists. The values cover the frame window set in
 * settings, and a displacement graph can be added. The load and resize handlers only reposition
 * the control, and IsClosed tells the owner the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZedGraph;
using System.Drawing;
using VAP_GUI.Process;

namespace VAP_GUI.Results
{
    public partial class ResultView : Window
    {
        UserSettings settings;
        public bool IsClosed { get; private set; } = false;

        public ResultView(UserSettings _settings)
        {
            InitializeComponent();
            settings = _settings;
        }
        private void SetSize()
        {
            zedGraphControl1.Location = new System.Drawing.Point(10, 10);
            // Подпись для вывода и лоцирование их вверху
            zedGraphControl1.IsShowPointValues = true;
        }

        public void DisplayGraphExternal(List<string> headers, List<List<double>> kalmanValues, List<List<double>> smoothedValues, List<List<double>> roundedValues, List<List<double>> displacement, int index = 0, bool showDisplacement = false)
        {
            var pane = zedGraphControl1.MasterPane;
            // Cleared first, so each call replaces the graphs instead of stacking new panes.
            pane.PaneList.Clear();

            var kalmanPane = new GraphPane();
            var smoothedPane = new GraphPane();
            var displacementPane = new GraphPane();

            // Настройка графика
            displacementPane.Title.Text = "Displacement";
            displacementPane.YAxis.Title.Text = "Value";
            displacementPane.XAxis.Title.Text = "Frame";

            // Series come in pairs: index 1 uses headers and series 2 and 3.
            kalmanPane.Title.Text = headers[2 * index];
            smoothedPane.Title.Text = headers[2 * index + 1];

            kalmanPane.XAxis.Title.Text = "Frame";
            kalmanPane.YAxis.Title.Text = "Value";

            smoothedPane.XAxis.Title.Text = "Frame";
            smoothedPane.YAxis.Title.Text = "Value";

            double kalmanValue, smoothedValue, kalmanValue_smooth, smoothedValue_smooth, roundedValue, roundedValue_smooth;
            var xAxis = new List<double>();

            // Кастомный выбор трима
            var trimmedValues = new List<List<double>>();
            // Slots 0–1 take the smoothed and Kalman values of the pair's first series, slots 2–3
            // those of the second series, and slots 4–5 the rounded values of both.
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
            trimmedValues.Add(new List<double>());
			// Trim bounds are 1-based and inclusive, and the first series' bounds serve both
			// series. Example: Start 5 and End 8 read list indexes 4 to 7 and plot frames 5 to 8.
			for (int i  = settings.TrimmOptions[2 * index].Start - 1; i < settings.TrimmOptions[2 * index].End; i++)
            {
                smoothedValue = smoothedValues[2 * index][i];
                kalmanValue = kalmanValues[2 * index][i];
                smoothedValue_smooth = smoothedValues[2 * index + 1][i];
                kalmanValue_smooth = kalmanValues[2 * index + 1][i];
                roundedValue = roundedValues[2 * index][i];
                roundedValue_smooth = roundedValues[2 * index + 1][i];

                trimmedValues[0].Add(smoothedValue);
                trimmedValues[1].Add(kalmanValue);

                trimmedValues[2].Add(smoothedValue_smooth);
                trimmedValues[3].Add(kalmanValue_smooth);

                trimmedValues[4].Add(roundedValue);
                trimmedValues[5].Add(roundedValue_smooth);

                xAxis.Add(i + 1);
            }

            // Добавление данных в кривую
            // Graph 1
            kalmanPane.AddCurve("Kalman Estimated", xAxis.ToArray(), trimmedValues[1].ToArray(), Color.Blue, SymbolType.None);
            // The smoothed and rounded curves are drawn as steps, with the smoothed one thicker.
            var curve = kalmanPane.AddCurve("Smoothed", xAxis.ToArray(), trimmedValues[0].ToArray(), Color.Red, SymbolType.None);
            var roundness = kalmanPane.AddCurve("Rounded", xAxis.ToArray(), trimmedValues[4].ToArray(), Color.Black, SymbolType.None);
            curve.Line.Width = 2f;
            curve.Line.StepType = StepType.ForwardStep;
            roundness.Line.StepType = StepType.ForwardStep;

            // Graph 2
            smoothedPane.AddCurve("Kalman Estimated", xAxis.ToArray(), trimmedValues[3].ToArray(), Color.Blue, SymbolType.None);
            var curve_smooth = smoothedPane.AddCurve("Smoothed", xAxis.ToArray(), trimmedValues[2].ToArray(), Color.Red, SymbolType.None);
            var roundness_smooth = smoothedPane.AddCurve("Rounded", xAxis.ToArray(), trimmedValues[5].ToArray(), Color.Black, SymbolType.None);
            curve_smooth.Line.Width = 2f;
            curve_smooth.Line.StepType = StepType.ForwardStep;
            roundness_smooth.Line.StepType = StepType.ForwardStep;

            // x Vals processing
            var xVals = displacement[index];
            // Graph 3
            var displacementScatter = displacementPane.AddCurve("Displacement", xVals.Select((val, i) => (double)(i + settings.GlobalTrimm.Start)).ToArray(), displacement[index].ToArray(), Color.Red, SymbolType.None);
            displacementScatter.Line.Width = 2f;
            displacementScatter.Line.StepType = StepType.ForwardStep;

            kalmanPane.XAxis.Scale.Min = settings.TrimmOptions[2 * index].Start;
            kalmanPane.XAxis.Scale.Max = settings.TrimmOptions[2 * index].End;

            smoothedPane.XAxis.Scale.Min = settings.TrimmOptions[2 * index].Start;
            smoothedPane.XAxis.Scale.Max = settings.TrimmOptions[2 * index].End;

            // Leaves one frame of margin on each side of the global window.
            displacementPane.XAxis.Scale.Min = settings.GlobalTrimm.Start - 1;
            displacementPane.XAxis.Scale.Max = settings.GlobalTrimm.End + 1;


            pane.Add(kalmanPane);
            pane.Add(smoothedPane);
            if (showDisplacement) pane.Add(displacementPane);

            // Обновление и отображение графика
            zedGraphControl1.AxisChange();

            // Расположение графиков
            using (Graphics g = zedGraphControl1.CreateGraphics())
            {
                // Three panes are laid out as two above one; two panes are stacked in a single
                // column.
                pane.SetLayout(g, showDisplacement? PaneLayout.ExplicitRow21 : PaneLayout.SingleColumn);
                zedGraphControl1.Refresh();
            }

        }

        private void windowsFormsHost1_Loaded(object sender, RoutedEventArgs e)
        {
            // The position and point-value tooltips are applied when the hosted control loads and
            // again on every resize.
            SetSize();
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Stays true once set; a closed WPF window cannot be shown again, so callers can check
            // this before reusing it.
            IsClosed = true;
        }
    }
}
