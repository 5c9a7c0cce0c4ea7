// Stands in for Emgu CV's Image<TColor, TDepth>: 8-bit BGR, gray or HSV pixels in an OpenCvSharp matrix.
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// TDepth is ignored in this stub: every image holds 8-bit pixels, unlike Emgu CV, where TDepth
    /// sets the depth of each pixel.
    /// </summary>
    public class Image<TColor, TDepth> : IImage, ICvArray where TColor : struct
    {
        private readonly OpenCvSharp.Mat data;

        internal Image(OpenCvSharp.Mat data)
        {
            this.data = data;
        }

        public Image(Bitmap bitmap) : this(CvData.FromBitmap(bitmap, typeof(TColor)))
        {
        }

        /// <summary>
        /// A black image of the given size.
        /// </summary>
        public Image(System.Drawing.Size size)
            : this(new OpenCvSharp.Mat(size.Height, size.Width, MatType.CV_8UC(CvData.Channels(typeof(TColor))), Scalar.All(0)))
        {
        }

        OpenCvSharp.Mat ICvArray.Data => data;

        public int Width => data.Width;
        public int Height => data.Height;
        public System.Drawing.Size Size => new System.Drawing.Size(Width, Height);
        public Bitmap Bitmap => ToBitmap();

        public Bitmap ToBitmap() => CvData.ToBitmap(data);

        /// <summary>
        /// 255 where every channel lies within lower..higher, inclusive, else 0.
        /// </summary>
        public Image<Gray, TDepth> InRange(TColor lower, TColor higher)
        {
            var mask = new OpenCvSharp.Mat();
            Cv2.InRange(data, CvData.ToScalar(lower), CvData.ToScalar(higher), mask);
            return new Image<Gray, TDepth>(mask);
        }

        /// <summary>
        /// A new image dilated with a 3x3 square, the given number of times.
        /// </summary>
        public Image<TColor, TDepth> Dilate(int iterations)
        {
            var result = new OpenCvSharp.Mat();
            Cv2.Dilate(data, result, null, iterations: iterations);
            return new Image<TColor, TDepth>(result);
        }

        public void _Dilate(int iterations) => Cv2.Dilate(data, data, null, iterations: iterations);

        public void _Erode(int iterations) => Cv2.Erode(data, data, null, iterations: iterations);

        public void Draw(Cross2DF cross, TColor color, int thickness)
        {
            float halfWidth = cross.Width / 2, halfHeight = cross.Height / 2;
            var center = cross.Center;
            Cv2.Line(data, (int)(center.X - halfWidth), (int)center.Y, (int)(center.X + halfWidth), (int)center.Y, CvData.ToScalar(color), thickness);
            Cv2.Line(data, (int)center.X, (int)(center.Y - halfHeight), (int)center.X, (int)(center.Y + halfHeight), CvData.ToScalar(color), thickness);
        }

        /// <summary>
        /// Outlines the contour; a negative thickness fills it.
        /// </summary>
        public void Draw(System.Drawing.Point[] contour, TColor color, int thickness)
        {
            var points = new[] { contour.Select(point => new OpenCvSharp.Point(point.X, point.Y)) };
            Cv2.DrawContours(data, points, 0, CvData.ToScalar(color), thickness);
        }

        public void Draw(LineSegment2D line, TColor color, int thickness, LineType lineType)
        {
            Cv2.Line(data, new OpenCvSharp.Point(line.P1.X, line.P1.Y), new OpenCvSharp.Point(line.P2.X, line.P2.Y),
                CvData.ToScalar(color), thickness, (LineTypes)lineType);
        }

        /// <summary>
        /// The part of this image inside the rectangle, sharing its pixels.
        /// </summary>
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            return new Image<TColor, TDepth>(new OpenCvSharp.Mat(data, new Rect(rect.X, rect.Y, rect.Width, rect.Height)));
        }

        public Image<TColor, TDepth> Resize(double scale, Inter interpolationType)
        {
            var result = new OpenCvSharp.Mat();
            Cv2.Resize(data, result, new OpenCvSharp.Size(), scale, scale, (InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(result);
        }

        /// <summary>
        /// Only the colour changes here; TOtherDepth is ignored and the pixels stay 8-bit, whereas
        /// Emgu CV also converts the depth.
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() where TOtherColor : struct
        {
            return new Image<TOtherColor, TOtherDepth>(CvData.To(data, typeof(TOtherColor)));
        }

        public static Image<TColor, TDepth> operator -(double value, Image<TColor, TDepth> image)
        {
            var result = new OpenCvSharp.Mat();
            Cv2.Subtract(Scalar.All(value), image.data, result);
            return new Image<TColor, TDepth>(result);
        }

        public void Dispose() => data.Dispose();
    }
}
