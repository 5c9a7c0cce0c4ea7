using System;
using System.Windows;
using VAP_GUI.ViewModels;

namespace VAP_GUI
{
    /// <summary>
    /// Shows the zoomed patch under the cursor while bindis are picked.
    /// </summary>
    public partial class ImagePreview : Window
    {
        public bool IsClosed { get; private set; } = false;

        public ImagePreview(ThresholdViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
        }
    }
}
