/*
 * Drives interactive bindi marking on a video. It opens the file named by Path with an Emgu
 * VideoCapture, shows frames in MainPanel, and turns mouse clicks into labels and positions.
 * SelectBindi resets state and enters naming mode, where each SaveCentroidPosition call adds a
 * BindiLabel to CurrentList. When StopBindiSelection ends naming, InitThresholdValues takes the
 * enabled labels as validList and seeds realValues with one list per label. It also derives color
 * or gray thresholds and blob area limits from the frame around those points. GenerateZoomImage
 * renders a magnified crosshair view around the cursor while picking.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Cvb;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VAP_GUI.Helpers;
using VAP_GUI.Models;
using VAP_GUI.Process;
namespace VAP_GUI.ViewModels
{
    public class BindiDetectViewModel : ThresholdViewModel
    {
        System.Threading.Thread thread;
        /// <summary>
        /// Zoom levels stay within 1..12 and start at 5. The zoom patch is scaled by 2*level+1, so
        /// the factor runs from 3 to 25.
        /// </summary>
        private const int defaultZoom = 5;
        private const int minZoomLevel = 1;
        private const int maxZoomLevel = 12;
        private List<System.Windows.Point> labelList;
        public VideoCapture Capture { get; private set; }
        private int maxLostBindiCount = 5;

        private string zoomWindowName = "zoom";
        /// <summary>
        /// Half-size of the zoom patch: the crop is 2*delta+1 = 21 pixels square, centered on the
        /// rounded cursor point.
        /// </summary>
        private readonly int delta = 10;
        /// <summary>
        /// Blob matching tolerance: a blob counts as near a label when its centroid lies within
        /// bindiDelta+5 = 11 pixels on each axis.
        /// </summary>
        private int bindiDelta = 6;
        private int zoomLevel = defaultZoom;
        private int minBlobArea = 100;
        /// <summary>
        /// Holds one list per validList entry, in the same order. The first point is the naming
        /// click, and later points come from SaveCentroidPosition in picking mode.
        /// </summary>
        public List<List<System.Windows.Point>> realValues = new List<List<System.Windows.Point>>();
        public List<List<System.Windows.Point>> detectedValues = new List<List<System.Windows.Point>>();
        private List<System.Windows.Point> currentFrameRealValues = new List<System.Windows.Point>();
        private List<System.Windows.Point> currentFrameDetectedValues = new List<System.Windows.Point>();
        public int BindiCount = 0;
        private int offset = 0;
        /// <summary>
        /// Enabled labels copied from CurrentList when naming ends. An index into this list matches
        /// the same index into realValues.
        /// </summary>
        public List<BindiLabel> validList = new List<BindiLabel>();
        /// <summary>
        /// Index of the label whose position the next picking click records. Reaching
        /// validList.Count means every label has been placed.
        /// </summary>
        private int bindiIndex;
        private string dataPath;
        private const string fileExtension = ".xlsx";
        private const string videoExtension = ".mp4";
        public string ScreenShotPath { get; set; }
        public int ZoomLevel {
            get => zoomLevel;
            set
            {
                // Only the sign of the assigned value matters. A positive value steps up by one, a
                // negative value steps down by one, and zero does nothing. The level never leaves
                // 1..12, so assigning 100 at level 12 leaves it at 12.
                if (value > 0 && zoomLevel < maxZoomLevel)
                {
                    zoomLevel++;
                } else if(value < 0 && zoomLevel > minZoomLevel)
                {
                    zoomLevel--;
                }
            }
        }
        /// <summary>
        /// Assigning Path also marks a path as selected before the file is opened.
        /// </summary>
        public void Setup_video(string path)
        {
            Path = path;
            Setup_video();
        }

        /// <summary>
        /// Throws when Path is blank or names no existing file. Otherwise it replaces any open
        /// capture, reads the frame count, and loads and displays the first frame.
        /// </summary>
        public void Setup_video()
        {
            if (string.IsNullOrWhiteSpace(Path))
            {
                throw new Exception("Invalid file");
            }
            if (!File.Exists(Path))
            {
                throw new Exception("Invalid file");
            }
            // The previous capture is released before the new one is opened, so reopening a video
            // starts again from its first frame.
            Capture?.Dispose();
            Capture = new VideoCapture(Path);

            // The capture reports the frame count as a double, and Convert.ToInt32 rounds it to
            // the nearest integer.
            double frameCountDouble = Capture.GetCaptureProperty(CapProp.FrameCount);
            FrameCount =  Convert.ToInt32(frameCountDouble);
            GetNextFrame();

        }
        public void GetNextFrame(bool display=true)
        {
            // QueryFrame returns null past the last frame. Frame then becomes null, and MainPanel
            // keeps the previous image.
            Frame = Capture.QueryFrame();
            
            if(display && Frame !=null)
            {
                MainPanel = Frame.ToBitmapSource();
            }
        }
        public void SelectBindi()
        {
            try
            {
                // Resets the counters, zoom and collected positions, reopens the video at its
                // first frame, and switches to naming with picking also on. Clearing CurrentList
                // raises a CurrentList notification, and exceptions from Setup_video reach the
                // caller.
                BindiCount = 0;
                bindiIndex = 0;
                zoomLevel = defaultZoom;

                realValues.Clear();
                validList.Clear();

                currentFrameRealValues.Clear();
                CurrentList.Clear();
                Setup_video();
                DisplayLabel = true;
                NamingLabels = true;
                PickingCentroids = true;
                HelpText = "Click on a Bindi to start naming.Click \"Done\" when all bindis are selected";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns MissingData when no label is enabled and Ignore when labels exist but picking is
        /// off. Returns Success after leaving naming and picking mode, and Error on any exception.
        /// </summary>
        public StopBindiDetectionResult StopBindiSelection()
        {

            StopBindiDetectionResult result = StopBindiDetectionResult.Error;
            try
            {
                result = StopBindiDetectionResult.MissingData;

                if (CurrentList.Where((label) => label.Enabled).Count() > 0)
                {
                    result = StopBindiDetectionResult.Ignore;
                    if (PickingCentroids)
                    {
                        // Thresholds are derived only when leaving naming mode. Stopping from
                        // picking mode alone just clears the flags.
                        if (NamingLabels)
                        {
                            InitThresholdValues();

                        }


                        bindiIndex = 0;
                        PickingCentroids = false;
                        NamingLabels = false;
                        HelpText = "";
                        result = StopBindiDetectionResult.Success;

                    }
                }

            } catch (Exception ex)
            {
                result = StopBindiDetectionResult.Error;
            }
            return result;
            
        }

        /// <summary>
        /// Needs at least one enabled label, which StopBindiSelection checks first, because the Min
        /// calls below throw on an empty sequence. Works on the current Frame.
        /// </summary>
        private void InitThresholdValues()
        {
            CvBlobs blobs = new CvBlobs();

            CvBlobDetector blobDetector = new CvBlobDetector();

            NamingLabels = false;
            validList = CurrentList.Where((label) => label.Enabled).ToList();
            foreach (var item in validList)
            {
                realValues.Add(new List<System.Windows.Point>());
                realValues.Last().Add(new System.Windows.Point(item.X, item.Y));
            }

            Image<Bgr, Byte> copyFrame = Frame.ToImage<Bgr, Byte>(false);
            // A 3x3 Gaussian blur smooths noise before pixel values are sampled around the clicks.
            CvInvoke.GaussianBlur(copyFrame, copyFrame, new System.Drawing.Size(3, 3), 0, 0, BorderType.Reflect101);
            Image<Gray, Byte> croppedImg;
            if (!BWMode)
            {

                
                // Rounds each click to the nearest pixel and takes the smallest value
                // GetNeighborhood returns around it. The smallest of these across all labels is
                // kept.
                byte minGreen = validList.Select((point) => ImageHelper.GetNeighborhood(copyFrame,(int) Math.Truncate(point.X + 0.5),
                    (int) Math.Truncate(point.Y + 0.5),1).Min()).Min();

                // The lower green bound is 80% of that minimum, so 200 gives 160. InRange then
                // keeps pixels with green from 160 to 255 and any blue or red, and two dilation
                // passes grow the mask around each bindi.
                LowGreen = (int)(0.8 * Convert.ToInt32(minGreen));
                croppedImg = copyFrame.InRange(new Bgr(0,LowGreen,0), new Bgr(255,255,255));
                croppedImg = croppedImg.Dilate(2);

                
            }
            else
            {
                Image<Gray, Byte> laplacian = copyFrame.Convert<Gray, byte>();
                // In BW mode the 3-aperture Laplacian of the blurred gray image is thresholded
                // instead of color.
                CvInvoke.Laplacian(laplacian, laplacian, DepthType.Default, 3, 1, 0, BorderType.Reflect101);

                byte minGray = validList.Select((point) => ImageHelper.GetNeighborhood(laplacian, (int)Math.Truncate(point.X + 0.5),
                    (int)Math.Truncate(point.Y + 0.5),0).Min()).Min();
                // LowGray stores 255 minus 80% of the minimum, and InRange uses 255-LowGray, so
                // the effective lower bound is 80% of the minimum. For example, 100 gives LowGray
                // 175 and keeps values 80 to 255. The dilate and erode that follow close small
                // gaps.
                LowGray = 255 - (int)(0.8 * Convert.ToInt32(minGray));
                croppedImg = laplacian.InRange(new Gray(255 -LowGray), new Gray(255));
                croppedImg._Dilate(1);
                croppedImg._Erode(1);
            }

            blobDetector.Detect(croppedImg,blobs);

            // For each label, picks the blob with the smallest squared distance among those within
            // tolerance on both axes, and drops labels with no nearby blob. The query is deferred,
            // so Count, Min and Max below each run it again.
            var minmaxList = (from validBindi in validList
                              select (from blob in blobs.Values
                                      where (Math.Abs(blob.Centroid.X - validBindi.X) < bindiDelta + 5 & Math.Abs(blob.Centroid.Y - validBindi.Y) < bindiDelta + 5)
                                      orderby Math.Pow(validBindi.X - blob.Centroid.X, 2) + Math.Pow(validBindi.Y - blob.Centroid.Y, 2) ascending
                                      select blob).FirstOrDefault())
                      .Where((blob) => blob != null);

            RatioFilter = 1.3;

            if (minmaxList.Count() > 0)
            {
                // The area limits bracket the matched blobs: areas 40 and 60 give MinArea 28 and
                // MaxArea 75. With no match, MinArea becomes 1 and MaxArea keeps its value.
                MinArea = (int) (0.7 * minmaxList.Min((blob) => blob.Area));
                MaxArea = (int)(1.25 * minmaxList.Max((blob) => blob.Area));
            }
            else
            {
                MinArea = 1;
            }
        }
        /// <summary>
        /// Works only while picking, and only when the 21-pixel patch around the point lies inside
        /// the video. Otherwise, or on any exception, it returns Invalid and leaves RightImage
        /// unchanged. The patch is scaled by 2*ZoomLevel+1 with nearest-neighbour sampling, so
        /// level 5 gives 231x231, and black center lines mark the cursor.
        /// </summary>
        public ZoomImageResult GenerateZoomImage(double mappedX, double mappedY) { 
            
            ZoomImageResult result = ZoomImageResult.Invalid;
            try
            {
                if (PickingCentroids && mappedX > delta && mappedY > delta && Capture.Width - mappedX > 2 * delta && Capture.Height - mappedY > 2 * delta)
                {
                    var rect = new Rectangle((int)(Math.Truncate(mappedX +0.5) - delta),(int)(Math.Truncate(mappedY + 0.5) - delta), 2 * delta + 1, 2 * delta + 1);
                    using (var frameImage = Frame.ToImage<Bgr, Byte>(false))
                    using (var patch = frameImage.GetSubRect(rect))
                    {
                        using (var resized = patch.Resize((this.ZoomLevel * 2) + 1, Inter.Nearest))
                        {
                            var hCenter = new LineSegment2D(new System.Drawing.Point(0, (int) Math.Truncate(resized.Height*0.5)), new System.Drawing.Point(resized.Width, (int) Math.Truncate(resized.Height * 0.5)));
                            var vCenter = new LineSegment2D(new System.Drawing.Point((int)Math.Truncate(resized.Width * 0.5), 0), new System.Drawing.Point((int) Math.Truncate((resized.Width * 0.5)), resized.Height));
                            resized.Draw(hCenter, new Bgr(0, 0, 0), 1, Emgu.CV.CvEnum.LineType.EightConnected);
                            resized.Draw(vCenter, new Bgr(0, 0, 0), 1, Emgu.CV.CvEnum.LineType.EightConnected);
                            RightImage = resized.ToBitmapSource();
                            result = ZoomImageResult.OK;
                        }
                            
                    }
                        


                }

            } catch(Exception ex)
            {
                result = ZoomImageResult.Invalid;
            }
            return result;
        }

        /// <summary>
        /// Prompt naming the label whose position is expected next, or a prompt to continue once
        /// every label in validList has one.
        /// </summary>
        private string genText(int index)
        {
            return index < validList.Count ? "Select the position for bindi: " + validList[index].Name : "Click next";
        }
        /// <summary>
        /// In naming mode, adds a label named from the running count at the video coordinates and
        /// places it over the displayed image. UpdateMargin receives the video size, the shown
        /// image size, and half the panel-to-image gap as offset, so an 800 panel with a 640 image
        /// gives 80. In picking mode, the click is appended to the current label's list and the
        /// index advances. Clicks after the last label only change the help text.
        /// </summary>
        public void SaveCentroidPosition(double mappedX, double mappedY, double sourceWidth, double sourceHeight,
            double PanelWidth, double PanelHeight)
        {
            if (PickingCentroids || NamingLabels)
            {

                if (NamingLabels)
                {
                    this.BindiCount += 1;
                    var bindiLabel = new BindiLabel("Bindi " + this.BindiCount.ToString(), mappedX, mappedY,new Thickness());
                    
                    bindiLabel.Margin = bindiLabel.UpdateMargin(Capture.Width,Capture.Height,sourceWidth,sourceHeight,0.5 * (PanelWidth - sourceWidth),0.5 * (PanelHeight - sourceHeight));
                    CurrentList.Add(bindiLabel);
                } else
                {

                    if (bindiIndex < validList.Count)
                    {
                        // Adds a list when realValues has none yet for this index, which keeps it
                        // aligned with validList.
                        if (bindiIndex == realValues.Count)
                        realValues.Add(new List<System.Windows.Point>());
                        realValues[bindiIndex].Add(new System.Windows.Point(mappedX, mappedY));
                        bindiIndex += 1;
                    }
                    HelpText = genText(bindiIndex);
                }
            }
        }
   
        
    }
}
