// Stands in for Emgu CV: the conversions that Mat and Image share, done by OpenCvSharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// Holds the OpenCvSharp matrix behind a Mat or an Image.
    /// </summary>
    internal interface ICvArray
    {
        OpenCvSharp.Mat Data { get; }
    }

    internal static class CvData
    {
        internal static OpenCvSharp.Mat DataOf(IImage image) => ((ICvArray)image).Data;

        internal static int Channels(Type color) => color == typeof(Gray) ? 1 : 3;

        internal static Scalar ToScalar(object color)
        {
            switch (color)
            {
                case Bgr bgr: return new Scalar(bgr.Blue, bgr.Green, bgr.Red);
                case Gray gray: return new Scalar(gray.Intensity);
                case Hsv hsv: return new Scalar(hsv.Hue, hsv.Satuation, hsv.Value);
                default: throw new NotSupportedException(color.GetType().Name);
            }
        }

        /// <summary>
        /// Copies BGR or gray data into a new matrix of the colour type asked for.
        /// </summary>
        internal static OpenCvSharp.Mat To(OpenCvSharp.Mat source, Type color)
        {
            var result = new OpenCvSharp.Mat();
            if (color == typeof(Hsv))
                Cv2.CvtColor(source, result, ColorConversionCodes.BGR2HSV);
            else if (source.Channels() == Channels(color))
                source.CopyTo(result);
            else
                Cv2.CvtColor(source, result, color == typeof(Gray) ? ColorConversionCodes.BGR2GRAY : ColorConversionCodes.GRAY2BGR);
            return result;
        }

        internal static OpenCvSharp.Mat FromBitmap(Bitmap bitmap, Type color)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                using (var bgr = Cv2.ImDecode(stream.ToArray(), ImreadModes.Color))
                    return To(bgr, color);
            }
        }

        internal static Bitmap ToBitmap(OpenCvSharp.Mat data)
        {
            using (var stream = new MemoryStream(data.ToBytes(".bmp")))
            using (var decoded = new Bitmap(stream))
                return new Bitmap(decoded);
        }
    }
}
