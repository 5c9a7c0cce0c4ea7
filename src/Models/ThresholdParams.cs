/*
 * Holds a low and a high HSV bound for colour thresholding, keeping each channel's low strictly
 * below its high and announcing changes through PropertyChanged. Each setter ignores out-of-range
 * input (hue 0 to 180, saturation and value 0 to 255) and clamps a value one step away when a new
 * low would reach the high or a new high would fall to the low. LowHsv and HighHsv build fresh Hsv
 * values from the current fields on each read, and every channel setter also raises the matching
 * composite name so bindings on those refresh too.
 */
using Emgu.CV;
using Emgu.CV.Cvb;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Forms;

namespace VAP_GUI.Models
{
    public class ThresholdParams : INotifyPropertyChanged
    {
        private int lowHue = 0;
        private int lowSaturation = 0;
        private int lowValue = 0;
        /// <summary>
        /// Defaults span the full range: hue up to 180 as in OpenCV's 8-bit HSV, saturation and
        /// value up to 255.
        /// </summary>
        private int highHue = 180;
        private int highSaturation = 255;
        private int highValue = 255;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The low channels and the high hue are written straight to the fields without range
        /// checks, while high saturation and value go through their setters and so are clamped
        /// against the lows just written.
        /// </summary>
        public ThresholdParams(Hsv low, Hsv high)
        {
            // Convert.ToInt32 on a double rounds to the nearest integer with halves to even, so
            // 12.5 becomes 12 and 13.5 becomes 14.
            this.lowHue = Convert.ToInt32(low.Hue);
            this.lowSaturation = Convert.ToInt32(low.Satuation);
            this.lowValue = Convert.ToInt32(low.Value);
            this.highHue = Convert.ToInt32(high.Hue);
            this.HighSaturation = Convert.ToInt32(high.Satuation);
            this.HighValue = Convert.ToInt32(high.Value);
        }

        public ThresholdParams(int low_hue = 0, int low_sat = 0, int low_value = 0,
            int high_hue = 180, int high_sat = 255, int high_value = 255)
        {
            this.lowHue = low_hue;
            this.lowSaturation = low_sat;
            this.lowValue = low_value;
            this.highHue = high_hue;
            this.HighSaturation = high_sat;
            this.HighValue = high_value;
        }

        public Hsv LowHsv => new Hsv(LowHue, LowSaturation, LowValue);
        public Hsv HighHsv => new Hsv(HighHue, HighSaturation, HighValue);

        public int LowHue
        {
            get { return lowHue; }
            set {
                if (value >= 0 && value <= 180)
                {
                    // Example: with highHue 100, setting 150 stores 99 and setting 40 stores 40;
                    // setting 200 fails the range check, so nothing is stored and no event is
                    // raised.
                    this.lowHue = value < highHue? value : (highHue - 1);
                    OnPropertyChanged("LowHue");
                    OnPropertyChanged("LowHsv");
                }
            }
        }

        public int LowSaturation
        {
            get { return lowSaturation; }
            set
            {
                if (value >= 0 && value <= 255)
                {
                    this.lowSaturation = value < highSaturation? value : (highSaturation - 1);
                    OnPropertyChanged("LowSaturation");
                    OnPropertyChanged("LowHsv");
                }
            }
        }

        public int LowValue
        {
            get { return lowValue; }
            set
            {
                if (value >= 0 && value <= 255)
                {
                    this.lowValue = value < highValue? value : (highValue - 1);
                    OnPropertyChanged("LowValue");
                    OnPropertyChanged("LowHsv");
                }
            }
        }

        public int HighHue
        {
            get { return highHue; }
            set
            {
                if (value >= 0 && value <= 180)
                {
                    // Example: with lowHue 30, setting 20 stores 31, and setting 120 stores 120.
                    this.highHue = value > lowHue ? value : (lowHue + 1);
                    OnPropertyChanged("HighHue");
                    OnPropertyChanged("HighHsv");
                }
            }
        }

        public int HighSaturation
        {
            get { return highSaturation; }
            set
            {
                if (value >= 0 && value <= 255)
                {
                    this.highSaturation = value > lowSaturation? value : (lowSaturation + 1);
                    OnPropertyChanged("HighSaturation");
                    OnPropertyChanged("HighHsv");
                }
            }
        }

        public int HighValue
        {
            get { return highValue; }
            set
            {
                if (value >= 0 && value <= 255)
                {
                    this.highValue = value > lowValue? value : (lowValue + 1);
                    OnPropertyChanged("HighValue");
                    OnPropertyChanged("HighHsv");
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
