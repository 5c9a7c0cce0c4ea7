using System;
using System.Windows;
using VAP_GUI.Process;
using VAP_GUI.ViewModels;

namespace VAP_GUI.ThresholdView
{
    /// <summary>
    /// Colour threshold dialog: a live preview of the video with the green band and blob filters
    /// that the detector will use.
    /// </summary>
    public partial class ThresholdView : Window
    {
        private readonly ThresholdViewModel viewModel;

        public ThresholdView(ThresholdViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.CurrentFrame = 0;
            viewModel.ThresholdTask = new Threshold(viewModel.Path, viewModel.Threshold, viewModel);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            viewModel.ThresholdTask.Stop();
        }
    }
}
