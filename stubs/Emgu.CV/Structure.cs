// Stands in for Emgu CV's colour and shape types (Emgu.CV.Structure), with the members VAP_GUI calls.
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct Bgr
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue { get; }
        public double Green { get; }
        public double Red { get; }
    }

    public struct Gray
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; }
    }

    /// <summary>
    /// 8-bit HSV: hue 0-180, saturation and value 0-255. "Satuation" is the callers' spelling.
    /// </summary>
    public struct Hsv
    {
        public Hsv(double hue, double satuation, double value)
        {
            Hue = hue;
            Satuation = satuation;
            Value = value;
        }

        public double Hue { get; }
        public double Satuation { get; }
        public double Value { get; }
    }

    /// <summary>
    /// A cross of the given width and height centred on Center.
    /// </summary>
    public struct Cross2DF
    {
        public Cross2DF(PointF center, float width, float height)
        {
            Center = center;
            Width = width;
            Height = height;
        }

        public PointF Center { get; }
        public float Width { get; }
        public float Height { get; }
    }

    public struct LineSegment2D
    {
        public LineSegment2D(Point p1, Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Point P1 { get; }
        public Point P2 { get; }
    }
}
