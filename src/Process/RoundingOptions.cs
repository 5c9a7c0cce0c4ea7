/*
 * Holds one set of rounding choices: the selected mode index, plus the precision and offsets used
 * by the rounding routines.
 */
namespace VAP_GUI.Process
{
    public class RoundingOptions
    {
        public int SelectedIndex { get => selectedIndex; set => selectedIndex = value; }
        public double Precision
        {
            get
            {
                return precision;
            }
            set
            {
                // Zero or negative values are ignored, so each property keeps its default or last
                // accepted value.
                if (value > 0) precision = value;
            }
        }

        public double LowOffset
        {
            get
            {
                return lowOffset;
            }
            set
            {
                if (value > 0) lowOffset = value;
            }
        }

        public double HiOffset
        {
            get
            {
                return hiOffset;
            }
            set
            {
                if (value > 0) hiOffset = value;
            }
        }
        private double precision = 1.0f;
        private double lowOffset = 0.8;
        /// <summary>
        /// The float literal 0.5f converts exactly to the double 0.5.
        /// </summary>
        private double hiOffset = 0.5f;
        private int selectedIndex = 0;

        public RoundingOptions()
        {
            selectedIndex = 0;
            precision = 1.0f;
            lowOffset = 0.8;
            hiOffset = 0.5f;
        }
    }
}
