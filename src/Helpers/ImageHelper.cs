using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Emgu.CV;
using Emgu.CV.Structure;

namespace VAP_GUI.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Scales a coordinate from one size to another, e.g. from the displayed image to the
        /// video frame and back.
        /// </summary>
        public static double MapValue(double value, double fromSize, double toSize)
        {
            return value * toSize / fromSize;
        }

        /// <summary>
        /// The result can be frozen and handed to the UI thread from a worker thread.
        /// </summary>
        public static BitmapSource ToBitmapSource(this IImage image)
        {
            using (var bitmap = image.Bitmap)
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>
        /// A small cross centred on the point.
        /// </summary>
        public static Cross2DF pointFToCross(PointF point)
        {
            return new Cross2DF(point, 6, 6);
        }

        /// <summary>
        /// The (2r+1)x(2r+1) pixels around (x, y): the green channel of a colour image, the
        /// intensity of a gray one.
        /// </summary>
        public static byte[] GetNeighborhood(IImage image, int x, int y, int radius)
        {
            int width = 2 * radius + 1;
            var values = new byte[width * width];
            using (var bitmap = image.Bitmap)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = bitmap.GetPixel(x - radius + i % width, y - radius + i / width).G;
                }
            }
            return values;
        }

        /// <summary>
        /// Longer side over shorter side, so tall and wide blobs give the same ratio.
        /// </summary>
        public static double CalculateRatio(int width, int height)
        {
            return (double)Math.Max(width, height) / Math.Min(width, height);
        }
    }
}
