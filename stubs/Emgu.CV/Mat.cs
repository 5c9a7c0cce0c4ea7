// Stands in for Emgu CV's Mat and IImage: a video frame held in an OpenCvSharp matrix.
using System;
using System.Drawing;

namespace Emgu.CV
{
    /// <summary>
    /// What a Mat and an Image share: each gives its pixels as a new Bitmap.
    /// </summary>
    public interface IImage : IDisposable
    {
        Bitmap Bitmap { get; }
    }

    public class Mat : IImage, ICvArray
    {
        private readonly OpenCvSharp.Mat data;

        internal Mat(OpenCvSharp.Mat data)
        {
            this.data = data;
        }

        OpenCvSharp.Mat ICvArray.Data => data;

        public Bitmap Bitmap => CvData.ToBitmap(data);

        /// <summary>
        /// Copies the BGR frame into an image of the colour type asked for.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false) where TColor : struct
        {
            return new Image<TColor, TDepth>(CvData.To(data, typeof(TColor)));
        }

        public void Dispose() => data.Dispose();
    }
}
