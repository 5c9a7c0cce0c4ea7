/*
 * Runs blob detection over a video file on a background thread and pushes a source image and a
 * result image for each frame to a ThresholdViewModel. Construction stores the path and parameters
 * and calls Run, which opens a VideoCapture and starts a worker executing Detect_bindis. That
 * worker reads frames from CurrentFrame onward, chooses per frame between a green-channel colour
 * pass and an edge-based pass, and advances CurrentFrame after each. Both passes share the
 * capture, one blob detector and one blob collection, and hand frozen bitmaps to the UI through
 * the application dispatcher, while getFrame reads single frames through a separate capture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;

using Emgu.CV;
using Emgu.CV.Cvb;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using VAP_GUI.Helpers;
using VAP_GUI.Models;
using VAP_GUI.ViewModels;

namespace VAP_GUI.Process
{
    public class Threshold    {
 
        // the video capture device
        private VideoCapture capture;
        /// <summary>
        /// Worker running Detect_bindis; Stop joins it before Run replaces it.
        /// </summary>
        private Thread thresholdThread;

        private string path;

        private ThresholdParams maskingParams;
        /// <summary>
        /// Source of the start frame, mode, thresholds and filter settings read on each frame, and
        /// target of the rendered images.
        /// </summary>
        private ThresholdViewModel viewModel;


        /// <summary>
        /// Processing starts at once: the worker thread is already running when the constructor
        /// returns.
        /// </summary>
        public Threshold(string _path, ThresholdParams _maskingParams, ThresholdViewModel vm = null)
        {          
            viewModel = vm;
            Setup_video(_path, _maskingParams);
        }

        /// <summary>
        /// This method stops the current thread, disposes of the video capture device, sets the new video path and starts tracking 
        /// </summary>
        void Setup_video(string _path, ThresholdParams _maskingParams)
        {
            // Setup_video is called only from the constructor, where capture and thread are still
            // null, so there the disposal and Stop do nothing and the call reduces to storing the
            // inputs and calling Run.
            if (capture != null)
            {
                capture.Dispose();
            }
            path = _path;
            maskingParams = _maskingParams;
            // Stop comes before Run so that the previous worker has ended before a new thread is
            // created and stored.
            Stop();
            Run();
        }

        /// <summary>
        /// Opens the video and starts the detection thread
        /// </summary>
        public void Run()
        {
            // A new capture is opened on every run because Detect_bindis disposes the capture once
            // its loop ends.
            capture = new VideoCapture(path, VideoCapture.API.Any);
            thresholdThread = new Thread(() => Detect_bindis(maskingParams));
            thresholdThread.Start();
        }

        /// <summary>
        /// This is executed if we can stop or in general, kill a thread !!! 
        /// </summary>
        public void Stop()
        {
            if (thresholdThread != null)
            {
                if (thresholdThread.IsAlive)
                {
                    // Join makes Stop return only after the aborted worker has finished, so
                    // nothing from it overlaps with what runs next.
                    thresholdThread.Abort();
                    thresholdThread.Join();
                }
            }
        }
        /// <summary>
        /// This method is the main feature extraction function which is run on a single thread
        /// Calculates the total amount of bindis starting from where the VAP_GUI.ViewModels.ThresholdViewModel is currently at
        /// </summary>
        /// <param name="threshold">Holds the HSV thresholds</param>
        /// <param name="length">Number of frames to process, 0 for the whole video</param>
        /// <param name="paused">Processes only the current frame without advancing</param>
        private void Detect_bindis(ThresholdParams threshold, int length = 0, bool paused = false)
        {

            // One detector and one blob collection serve every frame of this run; the detector is
            // disposed after the loop.
            CvBlobDetector detector = new CvBlobDetector();
            CvBlobs blobs = new CvBlobs();
            // A positive length acts as the end frame index rather than a count: length 50 with
            // CurrentFrame 20 gives 30 iterations, while length 0 on a 300-frame video starting at
            // 120 reads frames 120 to 299.
            int end = length > 0 ? length : Convert.ToInt32(capture.GetCaptureProperty(CapProp.FrameCount));
            int start = viewModel.CurrentFrame;
            // Paused mode runs exactly one iteration and leaves CurrentFrame where it is, so the
            // same frame can be redrawn with new settings.
            if (paused)
            {
                end = start + 1;
            }

            // Seeking once before the loop is enough, since each QueryFrame in the frame passes
            // advances the capture by one.
            capture.SetCaptureProperty(CapProp.PosFrames, viewModel.CurrentFrame);
            for (int i = 0; i < end - start; i++)
            {
                // BWMode is read every iteration, and LowHsv and HighHsv build fresh values on
                // every read, so a change in the view takes effect from the next frame.
                if (viewModel.BWMode)
                {
                    Process_BWframe(detector, blobs, threshold.LowHsv, threshold.HighHsv, viewModel);
                }
                else
                {
                    Process_frame(detector, blobs, threshold.LowHsv, threshold.HighHsv, viewModel);
                }
                if (!paused)
                {
                    // CurrentFrame moves in step with the capture position, so it names the next
                    // frame to be read.
                    viewModel.CurrentFrame++;
                }
            }

            detector.Dispose();
            capture.Dispose();
        }


        /// <summary>
        /// This Method runs the actual main bindi detection algorithm on a per frame basis
        /// https://github.com/emgucv/emgucv/blob/086aa5b1dbb2022c8f97ce9663a0414b3c8f54d0/Emgu.CV/Cvb/CvBlobDetector.cs
        /// </summary>
        /// <param name="detector">Bindi Detector</param>
        /// <param name="blobs">Blob Object with list of all previous "blobs" from detector</param>
        /// <param name="lowHsv">HSV low treshold</param>
        /// <param name="highHsv">HSV high treshold</param>
        /// <param name="viewModel">Required to update the GUI with the image</param>
        void Process_frame(CvBlobDetector detector, CvBlobs blobs, Hsv lowHsv, Hsv highHsv,
            ThresholdViewModel viewModel = null)
        {
 
            try
            {
                // Reads the next frame and advances the capture; null is returned once the video
                // is exhausted, in which case nothing is drawn.
                Mat frame = capture.QueryFrame();

                if (frame != null)
                {
                    if (frame.Bitmap != null)
                    {
                        if (viewModel != null)
                        {
                            var temp = ImageHelper.ToBitmapSource(frame);
                            // Freezing makes the bitmap usable from the UI thread; Invoke blocks
                            // this worker until the UI has assigned it.
                            temp.Freeze();
                            Application.Current.Dispatcher.Invoke(() => viewModel.LeftImage = temp);
                        }

                        Image<Bgr, byte> inputImage = frame.ToImage<Bgr, byte>(false);
                        // Keeps pixels whose green channel lies between LowGreen and HiGreen, with
                        // blue and red left fully open, producing a 0/255 mask.
                        Image<Gray, byte> grayImage = inputImage.InRange(new Bgr(0, viewModel.LowGreen, 0), new Bgr(255, viewModel.HiGreen, 255));
                        // Two in-place dilation passes merge neighbouring mask pixels so one
                        // object is not split into several blobs.
                        grayImage._Dilate(2);
                        detector.Detect(grayImage, blobs);
                        // Drops blobs whose pixel area lies outside MinArea to MaxArea before
                        // anything is drawn.
                        blobs.FilterByArea(viewModel.MinArea, viewModel.MaxArea);

                        // The mask is copied into a colour image so that contours and centroids
                        // can be drawn over it in colour.
                        Image<Bgr, Byte> redImage = new Image<Bgr, byte>(grayImage.ToBitmap());
                        ICollection<CvBlob> resultingBlobs = blobs.Values;
                

                        // Keeps blobs whose bounding-box ratio stays below RatioFilter plus 0.2
                        // and that fill more than 60% of that box: a 10 by 10 box with area 70
                        // fills 0.7 and passes, a ring of area 40 fills 0.4 and is dropped.
                        if (viewModel.UseRatioFilter)
                        {
                            resultingBlobs = blobs.Values.Where(
                                (blob)=> ( ImageHelper.CalculateRatio(blob.BoundingBox.Width, blob.BoundingBox.Height) < viewModel.RatioFilter + 0.2
                                && ((double)blob.Area / (blob.BoundingBox.Width * blob.BoundingBox.Height)) > 0.6
                                )
                            ).ToList();
                        }
                        foreach (CvBlob bindi in resultingBlobs)
                        {
                            // Contours are drawn in red and centroid crosses in blue, since Bgr
                            // takes blue first.
                            redImage.Draw(bindi.GetContour(), new Bgr(0, 0, 255), 2);
                            redImage.Draw(ImageHelper.pointFToCross(bindi.Centroid), new Bgr(255, 0, 0), 2);
                        }

                        if (viewModel != null)
                        {
                            var temp = ImageHelper.ToBitmapSource(redImage);
                            temp.Freeze();
                            Application.Current.Dispatcher.Invoke(() => viewModel.RightImage = temp);
                        }

                        // Any exception in this frame is caught below and discarded, and the loop
                        // in Detect_bindis still moves on to the next frame.
                        redImage.Dispose();
                        frame.Dispose();
                        grayImage.Dispose();
                        inputImage.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// allows to process bw frames without hsv thresholds
        /// </summary>
        /// <param name="detector"></param>
        /// <param name="blobs"></param>
        /// <param name="lowHsv"></param>
        /// <param name="highHsv"></param>
        /// <param name="viewModel"></param>
        void Process_BWframe(CvBlobDetector detector, CvBlobs blobs, Hsv lowHsv, Hsv highHsv,
            ThresholdViewModel viewModel = null)
        {
            try
            {
                Mat frame = capture.QueryFrame();

                if (frame != null)
                {
                    if (frame.Bitmap != null)
                    {
                        // A 3 by 3 Gaussian blur, written back into the frame, damps pixel noise
                        // before the Laplacian amplifies it.
                        CvInvoke.GaussianBlur(frame, frame, new System.Drawing.Size(3, 3), 0);
                        Image<Gray, Byte> image = frame.ToImage<Gray, byte>(false);

                        // The Laplacian with the view's kernel size overwrites the grey image with
                        // an edge response, bright where intensity changes sharply.
                        CvInvoke.Laplacian(image, image, DepthType.Default, viewModel.KernelSize);
                        if (viewModel != null)
                        {
                            // The left view shows the edges inverted, dark lines on white.
                            var inverted = 255 - image;
                            var temp = ImageHelper.ToBitmapSource(inverted);
                            inverted.Dispose();
                            temp.Freeze();
                            Application.Current.Dispatcher.Invoke(() => viewModel.LeftImage = temp);
                        }

                        // Example: LowGray 55 and HiGray 255 keep pixels with values from 200 to
                        // 255, only the strongest edges.
                        Image<Gray, Byte> resImage = image.InRange(new Gray(255 - viewModel.LowGray), new Gray(viewModel.HiGray));
                        // Dilating then eroding once closes small gaps in edge lines without
                        // growing the regions overall.
                        resImage._Dilate(1);
                        resImage._Erode(1);

                        detector.Detect(resImage, blobs);
                        blobs.FilterByArea(viewModel.MinArea, viewModel.MaxArea);
                        // A black canvas of the mask's size, on which the accepted blobs' outlines
                        // are drawn in white.
                        Image<Bgr, Byte> redImage = new Image<Bgr, Byte>(resImage.Size);
                        foreach (CvBlob blob in blobs.Values)
                        {
                            redImage.Draw(blob.GetContour(), new Bgr(255, 255, 255), 2);
                        }
                        // Re-detecting on the drawn outlines yields blobs for the regions those
                        // closed contours form, replacing the raw edge fragments.
                        blobs.Clear();
                        using (var outlines = redImage.Convert<Gray, byte>())
                            detector.Detect(outlines, blobs);
                        ICollection<CvBlob> resultingBlobs = blobs.Values;

                        if (viewModel.UseRatioFilter)
                        {
                            resultingBlobs = blobs.Values.Where(
                                (blob)=> ( ImageHelper.CalculateRatio(blob.BoundingBox.Width, blob.BoundingBox.Height) < viewModel.RatioFilter + 0.2
                                && ((double)blob.Area / (blob.BoundingBox.Width * blob.BoundingBox.Height)) > 0.6
                                )
                            ).ToList();
                        }
                        redImage.Dispose();
                        // A fresh black canvas replaces the outline image so the result shows only
                        // the blobs that passed the filters.
                        redImage = new Image<Bgr, Byte>(resImage.Size);
                        foreach (CvBlob bindi in resultingBlobs)
                        {
                            // Thickness -1 fills each contour, so the right view becomes a
                            // white-on-black mask of the accepted blobs.
                            redImage.Draw(bindi.GetContour(), new Bgr(255, 255, 255), -1);
                        }

                        if (viewModel != null)
                        {
                            var temp = ImageHelper.ToBitmapSource(redImage);
                            temp.Freeze();
                            Application.Current.Dispatcher.Invoke(() => viewModel.RightImage = temp);
                        }

                        redImage.Dispose();
                        frame.Dispose();
                        resImage.Dispose();
                        image.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Function to extract first frame of a video file to display in the GUI
        /// </summary>
        /// <param name="position">The frame number to be displayed</param>
        /// <returns></returns>
        public Mat getFrame(int position = 0)
        {
            // A capture of its own is read, since the worker moves the shared one and disposes it
            // when it finishes. The result is null past the end of the video.
            using (var frameCapture = new VideoCapture(path, VideoCapture.API.Any))
            {
                // Seeking before the read means position 0 yields the first frame and position N
                // the frame with index N.
                frameCapture.SetCaptureProperty(CapProp.PosFrames, position);
                return frameCapture.QueryFrame();
            }
        }

        /// <summary>
        /// Test to detect bindis on a singular frame per method call
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="detector"></param>
        /// <param name="blobs"></param>
        /// <param name="lowHsv"></param>
        /// <param name="highHsv"></param>
        /// <param name="viewModel"></param>
        void Process_frame2(Mat frame, CvBlobDetector detector, CvBlobs blobs, Hsv lowHsv, Hsv highHsv,
           ThresholdViewModel viewModel = null)
        {
            try
            {
                
                if (frame != null)
                {
                    if (frame.Bitmap != null)
                    {
                        if (viewModel != null)
                        {
                            var temp = ImageHelper.ToBitmapSource(frame);
                            temp.Freeze();
                            // CurrentDispatcher belongs to the calling thread, so the assignment
                            // runs on that thread rather than through the application dispatcher
                            // the other passes use.
                            Dispatcher.CurrentDispatcher.Invoke(() => viewModel.LeftImage = temp);
                        }
                    
                        Image<Bgr, byte> inputImage = frame.ToImage<Bgr, byte>(false);
                        // The BGR image goes through a Bitmap into an HSV image so the thresholds
                        // apply in HSV space, unlike the green-channel pass.
                        Image<Hsv, byte> resImage = new Image<Hsv, byte>(inputImage.ToBitmap());
                        Image<Gray, byte> grayImage = resImage.InRange(lowHsv, highHsv);
                        // Dilate returns a new image instead of modifying in place, so the result
                        // is reassigned.
                        grayImage = grayImage.Dilate(2);
                        detector.Detect(grayImage, blobs);
                        blobs.FilterByArea(viewModel.MinArea, viewModel.MaxArea);
                        Image<Bgr, Byte> redImage = new Image<Bgr, Byte>(grayImage.ToBitmap());
                    
                        foreach (var pair in blobs)
                        {
                            CvBlob bindi = pair.Value;
                            redImage.Draw(bindi.GetContour(), new Bgr(0, 0, 255), 2);
                            redImage.Draw(ImageHelper.pointFToCross(bindi.Centroid), new Bgr(255, 0, 0), 2);
                        }

                        if (viewModel != null)
                        {
                            var temp = ImageHelper.ToBitmapSource(redImage);
                            temp.Freeze();
                            Dispatcher.CurrentDispatcher.Invoke(() => viewModel.RightImage = temp);
                        }
                    
                        redImage.Dispose();
                        resImage.Dispose();
                        // The frame passed in is disposed here, so a caller must not use it after
                        // this method returns.
                        frame.Dispose();
                        grayImage.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
