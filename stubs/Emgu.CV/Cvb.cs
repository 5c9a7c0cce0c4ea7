// Stands in for Emgu CV's blob detector (Emgu.CV.Cvb): 8-connected blobs labelled by OpenCvSharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV.Cvb
{
    public class CvBlob
    {
        internal System.Drawing.Point[] contour = new System.Drawing.Point[0];

        internal CvBlob(PointF centroid, int area, Rectangle boundingBox)
        {
            Centroid = centroid;
            Area = area;
            BoundingBox = boundingBox;
        }

        /// <summary>
        /// The mean position of the blob's pixels.
        /// </summary>
        public PointF Centroid { get; }

        /// <summary>
        /// The number of pixels in the blob.
        /// </summary>
        public int Area { get; }

        public Rectangle BoundingBox { get; }

        /// <summary>
        /// The outer contour of the blob.
        /// </summary>
        public System.Drawing.Point[] GetContour() => contour;
    }

    /// <summary>
    /// Blobs by label, 1 upwards.
    /// </summary>
    public class CvBlobs : Dictionary<uint, CvBlob>
    {
        /// <summary>
        /// Keeps the blobs with minArea &lt;= Area &lt;= maxArea.
        /// </summary>
        public void FilterByArea(int minArea, int maxArea)
        {
            foreach (var label in Keys.Where(label => this[label].Area < minArea || this[label].Area > maxArea).ToList())
                Remove(label);
        }
    }

    public class CvBlobDetector : IDisposable
    {
        /// <summary>
        /// Replaces what blobs holds with the 8-connected blobs of the non-zero pixels, and returns
        /// their count.
        /// </summary>
        public uint Detect(Image<Gray, byte> img, CvBlobs blobs)
        {
            blobs.Clear();
            var mask = CvData.DataOf(img);
            using (var labels = new OpenCvSharp.Mat())
            using (var stats = new OpenCvSharp.Mat())
            using (var centroids = new OpenCvSharp.Mat())
            {
                int count = Cv2.ConnectedComponentsWithStats(mask, labels, stats, centroids, PixelConnectivity.Connectivity8);
                for (int label = 1; label < count; label++)
                {
                    var centroid = new PointF((float)centroids.At<double>(label, 0), (float)centroids.At<double>(label, 1));
                    var box = new Rectangle(stats.At<int>(label, (int)ConnectedComponentsTypes.Left), stats.At<int>(label, (int)ConnectedComponentsTypes.Top),
                        stats.At<int>(label, (int)ConnectedComponentsTypes.Width), stats.At<int>(label, (int)ConnectedComponentsTypes.Height));
                    blobs[(uint)label] = new CvBlob(centroid, stats.At<int>(label, (int)ConnectedComponentsTypes.Area), box);
                }
                // Each outer contour runs over the pixels of one blob, so its first point names the blob.
                Cv2.FindContours(mask, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                foreach (var contour in contours)
                {
                    blobs[(uint)labels.At<int>(contour[0].Y, contour[0].X)].contour =
                        contour.Select(point => new System.Drawing.Point(point.X, point.Y)).ToArray();
                }
                return (uint)(count - 1);
            }
        }

        public void Dispose()
        {
        }
    }
}
