// Stands in for Emgu CV's VideoCapture: reads a video file through OpenCvSharp.
using System;
using Emgu.CV.CvEnum;
using OpenCvSharp;

namespace Emgu.CV
{
    public class VideoCapture : IDisposable
    {
        public enum API { Any = 0 }

        private readonly OpenCvSharp.VideoCapture capture;

        /// <summary>
        /// Throws when the file cannot be opened as a video.
        /// </summary>
        public VideoCapture(string fileName, API captureApi = API.Any)
        {
            capture = new OpenCvSharp.VideoCapture(fileName, (VideoCaptureAPIs)captureApi);
            if (!capture.IsOpened())
            {
                capture.Dispose();
                throw new ArgumentException("Unable to open the video file " + fileName);
            }
        }

        public int Width => capture.FrameWidth;
        public int Height => capture.FrameHeight;

        /// <summary>
        /// The next frame as a new BGR Mat, or null past the last frame.
        /// </summary>
        public Mat QueryFrame()
        {
            var frame = new OpenCvSharp.Mat();
            if (capture.Read(frame) && !frame.Empty())
                return new Mat(frame);
            frame.Dispose();
            return null;
        }

        public double GetCaptureProperty(CapProp property) => capture.Get((VideoCaptureProperties)property);

        public bool SetCaptureProperty(CapProp property, double value) => capture.Set((VideoCaptureProperties)property, value);

        public void Dispose() => capture.Dispose();
    }
}
