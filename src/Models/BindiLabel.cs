using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using System.Windows;

using VAP_GUI.Helpers;
using VAP_GUI.BaseViewModel;


namespace VAP_GUI.Models
{
    /// <summary>
    /// A named marker placed over the video image. X and Y are kept as given, and Margin places the
    /// marker in the view.
    /// </summary>
    public partial class BindiLabel : BaseViewModel.BaseViewModel
    {
        private string name = "";
        private double x = 0.0;
        private double y = 0.0;
        private bool enabled = true;
        private double width = 0.0;
        private double height = 0.0;
        private Thickness margin = new Thickness();

        public string Name { get => name; set => Set(ref name, value); }
        public double X { get => x; set => Set(ref x, value); }
        public double Y { get => y; set => Set(ref y, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public double Width { get => width; set => Set(ref width, value); }
        public double Height { get => height; set => Set(ref height, value); }

        public Thickness Margin { get => margin; set => Set(ref margin, value); }

        /// <summary>
        /// Each property setter raises PropertyChanged, including during construction. Width and
        /// Height keep their defaults here; the caller sets the margin afterwards from the
        /// displayed panel size.
        /// </summary>
        public BindiLabel(string name, double x = 0, double y = 0, Thickness _margin = new Thickness())
        {
            this.Name = name;
            this.Margin = _margin;
            this.X = x;
            this.Y = y;
        }

        public BindiLabel()
        {}

        /// <summary>
        /// Updates the Thickness object to re-position the Bindi Label in the GUI 
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="sizeX"></param>
        /// <param name="sizeY"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public Thickness UpdateMargin(double width, double height, double sizeX, double sizeY, double offsetX = 0d, double offsetY = 0d)
        {
            // X and Y go through ImageHelper.MapValue with the given sizes, and the offsets are
            // added afterwards. Only left and top are set. The result is returned and is not
            // stored in Margin.
            var temp_x = ImageHelper.MapValue(x, width, sizeX);
            var temp_y = ImageHelper.MapValue(y, height, sizeY);
            return new Thickness(temp_x + offsetX, temp_y + offsetY, 0, 0); 
        }



    }
}
