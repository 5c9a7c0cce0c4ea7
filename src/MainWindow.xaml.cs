/*
 * Lets a user mark bindis on a video frame, track them frame by frame with Emgu CV blob detection,
 * save the tracks to Excel and open them in a filtered results view. The user opens a video and
 * names and clicks each bindi through the shared view model, which seeds viewModel.realValues with
 * one single-point list per bindi. Thresholds can then be tuned in a modal window. StartDetector
 * runs detection on a background thread that appends one centroid per frame to each list in
 * viewModel.detectedValues, writes them to a timestamped .xlsx and, if the user agrees, passes
 * that file to KFilter. Most state lives in the view model; dataPath is the exception, set by
 * startBindiDetection before StoreValues and RunFilter read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Configuration;
using Microsoft.Win32;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Cvb;
using OfficeOpenXml;
using VAP_GUI.Helpers;
using VAP_GUI.ThresholdView;
using VAP_GUI.Models;
using VAP_GUI.Process;
using VAP_GUI.ViewModels;
using VAP_GUI.Results;
using System.Windows.Forms.Integration;
using ZedGraph;
using System.Windows.Forms;
using Point = System.Windows.Point;
using System.Reflection;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using VAP_GUI.ThresholdBW;

namespace VAP_GUI
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Preview window for the zoomed image; it is recreated whenever it is null or has been
        /// closed.
        /// </summary>
        ImagePreview ImagePreview;
        /// <summary>
        /// Worker thread running the detection chain; StopDetector aborts it.
        /// </summary>
        private Thread thread;
        private List<Point> labelList;
        private BindiDetectViewModel viewModel = new BindiDetectViewModel();
        private int zoomLevel = 5;
        /// <summary>
        /// maxLostBindiCount is the number of consecutive missed frames a bindi may have before
        /// detection gives up; minBlobArea is not read in this class.
        /// </summary>
        private int minZoomLevel = 1, maxZoomLevel = 12, maxLostBindiCount = 5, minBlobArea = 100;
        private string zoomWindowName = "zoom";
        /// <summary>
        /// bindiDelta is the half-width, in video pixels, of the square window in which a blob must
        /// lie to match a bindi. offset is the number of leading frames detection discards, raised
        /// by the skip button.
        /// </summary>
        private int bindiIndex, bindiDelta = 6, offset = 0;
        /// <summary>
        /// Video path plus a run timestamp, without extension; the detection workbook is saved as
        /// dataPath + ".xlsx".
        /// </summary>
        private string dataPath;
        private const string fileExtension = ".xlsx", videoExtension = ".mp4";
        public MainWindow()
        {
            InitializeComponent();
            // Bind the window to the view model before ReadConfig writes thresholds into it, so
            // the bound controls see the configured values.
            DataContext = viewModel;
            ReadConfig();
        }

        /// <summary>
        /// Loads the HSV bounds and the gray bounds from the application's appSettings into the
        /// view model.
        /// </summary>
        private void ReadConfig()
        {
            // Convert.ToInt32 turns a missing key (null) into 0 and throws FormatException on
            // non-numeric text, so a bad value stops the window from being constructed.
            int lowHue = Convert.ToInt32(ConfigurationManager.AppSettings["lowHue"]);
            int lowSaturation = Convert.ToInt32(ConfigurationManager.AppSettings["lowSaturation"]);
            int lowValue = Convert.ToInt32(ConfigurationManager.AppSettings["lowValue"]);
            int highHue = Convert.ToInt32(ConfigurationManager.AppSettings["highHue"]);
            int highSaturation = Convert.ToInt32(ConfigurationManager.AppSettings["highSaturation"]);
            int highValue = Convert.ToInt32(ConfigurationManager.AppSettings["highValue"]);
            // The gray bounds go straight onto the view model; the six HSV values are bundled into
            // one ThresholdParams.
            viewModel.LowGray = Convert.ToInt32(ConfigurationManager.AppSettings["lowGray"]);
            viewModel.HiGray = Convert.ToInt32(ConfigurationManager.AppSettings["highGray"]);
            viewModel.Threshold = new ThresholdParams(lowHue, lowSaturation, lowValue, highHue, highSaturation, highValue);
        }
        private void ExitMenu_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenVideo_Click(object sender, RoutedEventArgs e)
        {
            OpenVideo();
        }

      /// <summary>
      /// Shows a file dialog and prepares the view model for naming bindis on the chosen video;
      /// bwMode picks the Laplacian-based detector instead of the green-range one.
      /// </summary>
      private void OpenVideo(bool bwMode=false)
        {
            
          try
          {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Video Files|*.mp4;*.avi;*.wmv;*.mov;*.mkv;*.mpg";
            if (openFileDialog.ShowDialog() == true)
            {
                // Setup_video may throw on an unreadable file; the catch then clears Path so the
                // view model is not left pointing at it.
                viewModel.Setup_video(openFileDialog.FileName);
                viewModel.SelectBindi();
                viewModel.BWMode = bwMode;}
          }
          catch (Exception ex)
          {
            System.Windows.MessageBox.Show(ex.Message);
            viewModel.Path = "";
          }
           
        }

        /// <summary>
        /// Reads the next frame from the view model's capture, and publishes it to the main panel
        /// only when display is true and a frame was returned.
        /// </summary>
        private void GetNextFrame(bool display = true)
        {
            viewModel.Frame = viewModel.Capture.QueryFrame();
            if (display && viewModel.Frame != null)
            {
                viewModel.MainPanel = ImageHelper.ToBitmapSource(viewModel.Frame);
            }
        }

        /// <summary>
        /// Tracks each picked bindi through the video by green-range thresholding and blob
        /// matching, appending one point per frame to detectedValues. It returns false as soon as
        /// any bindi has been missed in more than maxLostBindiCount consecutive frames, otherwise
        /// true. It opens its own VideoCapture, so the view model's capture keeps its position.
        /// </summary>
        private bool Detect_bindis(int length = 0, bool verbose = false, int offset = 0)
        {
            viewModel.DetectorRunning = true;
            VideoCapture capture = new VideoCapture(viewModel.Path);
            CvBlobs blobs = new CvBlobs();
            CvBlobDetector blobDetector = new CvBlobDetector();
            viewModel.detectedValues.Clear();
            // One miss counter per picked bindi, in the same order as realValues and
            // detectedValues.
            List<int> lost = viewModel.realValues.Select(t => 0).ToList();
            // Discard the first offset frames so tracking starts at the same point the skip button
            // moved the preview to.
            for (int i = 0; i < offset; i++)
            {
                capture.QueryFrame();
            }
            // length > 0 limits the run to that many frames; otherwise the container's reported
            // frame count is used.
            int frame_count = length > 0 ? length : Convert.ToInt32(capture.GetCaptureProperty(CapProp.FrameCount));
            for (int i = 0; i < frame_count; i++)
            {
                Mat frame = capture.QueryFrame();
                if (frame is null) 
                    continue;
                if(frame.Bitmap is null)
                    continue;
                Emgu.CV.Image<Bgr, byte> img = frame.ToImage<Bgr, byte>();
                // Only the green channel is constrained; blue and red may take any value from 0 to
                // 255. The result is a binary mask of pixels whose green lies between LowGreen and
                // HiGreen.
                Emgu.CV.Image<Gray, byte> grayImg = img.InRange(new Bgr(0, viewModel.LowGreen, 0), new Bgr(255, viewModel.HiGreen, 255));
                // Dilation by two iterations joins nearby mask pixels so a bindi split by noise is
                // found as one blob.
                grayImg=grayImg.Dilate(2);
                blobDetector.Detect(grayImg, blobs);
                // Blobs outside MinArea..MaxArea are dropped before matching, so specks and large
                // regions cannot be taken for a bindi.
                blobs.FilterByArea(viewModel.MinArea, viewModel.MaxArea);
                Point centroid = new Point(-1, -1);
                List<CvBlob> validBlobs = new List<CvBlob>();
                int simpleIndex = 0;
                // On the first frame, each clicked position is matched and a new track list is
                // created for each bindi. On later frames, the existing lists are extended, so
                // list order always follows realValues.
                if (i == 0)
                {
                    foreach (var initialPoint in viewModel.realValues)
                    {
                        centroid = new Point(-1, -1);
                        var innerList = new List<Point>();
                        // Takes the first blob whose centroid lies strictly within bindiDelta of
                        // the click on both axes. With delta 6 and a click at (100,48), a blob at
                        // (103,50) matches, but one at (106,50) does not, because 6 is not less
                        // than 6.
                        var res = blobs.Values.FirstOrDefault(blob => Math.Abs(blob.Centroid.X - initialPoint.First().X) < bindiDelta && Math.Abs(blob.Centroid.Y - initialPoint.First().Y) < bindiDelta);
                        if (res != null)
                        {
                            centroid.X = res.Centroid.X;
                            centroid.Y = res.Centroid.Y;
                            validBlobs.Add(res);
                            lost[simpleIndex] = 0;
                        }
                        else
                        {
                            lost[simpleIndex]++;
                        }
                        innerList.Add(centroid);
                        viewModel.detectedValues.Add(innerList);
                        simpleIndex++;
                    }

                }
                else
                {
                    // Each list gets exactly one point per frame, either the matched centroid or
                    // (-1,-1) for a miss, so row j of every track refers to the same frame.
                    foreach (var innerList in viewModel.detectedValues)
                    {
                        centroid = new Point(-1, -1);
                        // Searches from the last real detection rather than the last entry, so a
                        // bindi missed for a few frames is looked for where it was last seen.
                        var lastItem = innerList.FindLast(point => point.X != -1 && point.Y != -1);
                        // Unlike the BW detector, this takes the first blob in the window rather
                        // than the nearest one.
                        var res = blobs.Values.FirstOrDefault(blob => Math.Abs(lastItem.X - blob.Centroid.X) < bindiDelta && Math.Abs(lastItem.Y - blob.Centroid.Y) < bindiDelta);
                        if (res != null)
                        {
                            centroid.X = res.Centroid.X;
                            centroid.Y = res.Centroid.Y;
                            validBlobs.Add(res);
                            lost[simpleIndex] = 0;
                        }
                        else
                        {
                            lost[simpleIndex]++;
                        }
                        innerList.Add(centroid);
                        simpleIndex++;
                    }
                }
                // Find returns the first counter above the limit, or 0 when none exceed it. Any
                // match is at least 6, so a positive result means some bindi missed 6 frames in a
                // row; a single hit resets that bindi's counter.
                int lostCount = lost.Find(c => c > maxLostBindiCount);
                // Abort path: the per-frame images, the detector and the capture are released
                // before returning false to startBindiDetection.
                if (lostCount > 0)
                {
                    img.Dispose();
                    frame.Dispose();
                    grayImg.Dispose();
                    blobDetector.Dispose();
                    capture.Dispose();
                    return false;
                }
                // Marks each matched centroid with a red cross (Bgr 0,0,255) on the colour frame
                // that is shown to the user.
                foreach (var blob in validBlobs)
                {
                    img.Draw(ImageHelper.pointFToCross(blob.Centroid), new Bgr(0, 0, 255), 2);
                }
                // This runs on the worker thread, so the panel update is marshalled to the
                // window's dispatcher.
                this.Dispatcher.Invoke(() => viewModel.MainPanel = ImageHelper.ToBitmapSource(img));
                validBlobs.Clear();
                img.Dispose();
                frame.Dispose();
                grayImg.Dispose();
            }
            blobDetector.Dispose();
            capture.Dispose();
            // Cleared here on success; startBindiDetection calls StopDetector on failure, which
            // also clears the flag.
            viewModel.DetectorRunning = false;
            return true;
        }

        /// <summary>
        /// Same tracking loop as Detect_bindis, but blobs come from edge strength in a blurred gray
        /// image instead of a green range. On frames after the first, it picks the nearest blob
        /// inside the match window.
        /// </summary>
        private bool Detect_bindis_BW(int length = 0, bool verbose = false, int offset = 0)
        {
            viewModel.DetectorRunning = true;
            VideoCapture capture = new VideoCapture(viewModel.Path);
            CvBlobs blobs = new CvBlobs();
            CvBlobDetector blobDetector = new CvBlobDetector();
            viewModel.detectedValues.Clear();
            List<int> lost = viewModel.realValues.Select(t => 0).ToList();
            for (int i = 0; i < offset; i++)
            {
                capture.QueryFrame();
            }
            int frame_count = length > 0 ? length : Convert.ToInt32(capture.GetCaptureProperty(CapProp.FrameCount));
            for (int i = 0; i < frame_count; i++)
            {
                Mat frame = capture.QueryFrame();
                if (frame is null)
                    continue;
                if (frame.Bitmap is null)
                    continue;
                // A 3x3 Gaussian blur is applied in place before the Laplacian, reducing pixel
                // noise that would otherwise show up as edges. Sigma 0 lets OpenCV derive it from
                // the kernel size.
                CvInvoke.GaussianBlur(frame, frame, new System.Drawing.Size(3, 3), 0, 0);
                Emgu.CV.Image<Bgr, byte> img = frame.ToImage<Bgr, byte>();
                Emgu.CV.Image<Gray, byte> laplacedImg = frame.ToImage<Gray, byte>();
                // The Laplacian result is stored as 8-bit unsigned, so negative responses become 0
                // and only positive edge strength survives.
                CvInvoke.Laplacian(laplacedImg, laplacedImg, DepthType.Cv8U, viewModel.KernelSize, 1, 0, BorderType.Default);
                // The lower bound is the inverse of LowGray. For example, LowGray 50 with HiGray
                // 255 keeps Laplacian values from 205 to 255.
                Emgu.CV.Image<Gray, byte> grayImg = laplacedImg.InRange(new Gray(255 - viewModel.LowGray), new Gray(viewModel.HiGray));
                // In-place dilate then erode by one iteration closes small gaps in the edge mask
                // without growing blobs overall.
                grayImg._Dilate(1);
                grayImg._Erode(1);
                blobDetector.Detect(grayImg, blobs);
                blobs.FilterByArea(viewModel.MinArea, viewModel.MaxArea);
                var validBlobs = new List<CvBlob>();
                Point centroid = new Point(-1, -1);
                var simpleIndex = 0;
                if (i == 0)
                {
                    foreach (var initialPoint in viewModel.realValues)
                    {
                        centroid = new Point(-1, -1);
                        var innerList = new List<Point>();
                        var res = blobs.Values.FirstOrDefault(blob => Math.Abs(blob.Centroid.X - initialPoint.First().X) < bindiDelta && 
                                                                      Math.Abs(blob.Centroid.Y - initialPoint.First().Y) < bindiDelta);
                        if (res != null)
                        {
                            centroid.X = res.Centroid.X;
                            centroid.Y = res.Centroid.Y;
                            validBlobs.Add(res);
                            lost[simpleIndex] = 0;
                        }
                        else
                        {
                            lost[simpleIndex]++;
                        }
                        innerList.Add(centroid);
                        viewModel.detectedValues.Add(innerList);
                        simpleIndex++;
                    }

                }
                else{
                    foreach (var innerList in viewModel.detectedValues)
                    {
                        centroid = new Point(-1, -1);
                        var lastItem = innerList.FindLast(point => point.X != -1 && point.Y != -1);

                        // Among blobs inside the square window, the nearest by squared Euclidean
                        // distance is chosen. This matters when two bindis sit closer than
                        // bindiDelta.
                        var res = blobs.Values.Where(blob => Math.Abs(lastItem.X - blob.Centroid.X) < bindiDelta &&
                                                                      Math.Abs(lastItem.Y - blob.Centroid.Y) < bindiDelta)
                                                                      .OrderBy(blob => Math.Pow(lastItem.X - blob.Centroid.X,2) + Math.Pow(lastItem.Y - blob.Centroid.Y,2))
                                                                      .FirstOrDefault();
                        if (res != null)
                        {
                            centroid.X = res.Centroid.X;
                            centroid.Y = res.Centroid.Y;
                            validBlobs.Add(res);
                            lost[simpleIndex] = 0;
                        }
                        else
                        {
                            lost[simpleIndex]++;
                        }
                        innerList.Add(centroid);
                        simpleIndex++;
                    }
                }
                // Same give-up rule as the colour detector: a positive result means some bindi has
                // missed more than maxLostBindiCount consecutive frames.
                int lostCount = lost.Find(c => c > maxLostBindiCount);
                if (lostCount > 0)
                {
                    img.Dispose();
                    frame.Dispose();
                    grayImg.Dispose();
                    blobDetector.Dispose();
                    capture.Dispose();
                    return false;
                }
                foreach (var blob in validBlobs)
                {
                    img.Draw(ImageHelper.pointFToCross(blob.Centroid), new Bgr(0, 0, 255), 2);
                }
                this.Dispatcher.Invoke(() => viewModel.MainPanel = ImageHelper.ToBitmapSource(img));
                validBlobs.Clear();
                img.Dispose();
                frame.Dispose();
                grayImg.Dispose();
            }
            blobDetector.Dispose();
            capture.Dispose();
            viewModel.DetectorRunning = false;
            return true;
        }

        /// <summary>
        /// Converts a mouse position on the displayed image into video coordinates, asks the view
        /// model for a zoomed crop there, and shows it in the preview window when that succeeds.
        /// </summary>
        private void DisplayZoomedImage(double x, double y)
        {
            double mappedX = ImageHelper.MapValue(x, sourceImage.ActualWidth, viewModel.Capture.Width);
            double mappedY = ImageHelper.MapValue(y, sourceImage.ActualHeight, viewModel.Capture.Height);
            switch (viewModel.GenerateZoomImage(mappedX, mappedY))
            {
                case ZoomImageResult.OK:
                    // A closed WPF window cannot be shown again, so a fresh ImagePreview is
                    // created after the user closes it.
                    if (ImagePreview == null || ImagePreview.IsClosed)
                    {
                        ImagePreview = new ImagePreview(viewModel);
                    }
                    ImagePreview.Show();
                    ImagePreview.Focus();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Stores a clicked bindi position in video coordinates. The displayed image and panel
        /// sizes are passed along so the view model can also place the on-screen label.
        /// </summary>
        private void SaveCentroidPosition(double x, double y)
        {
            double mappedX = ImageHelper.MapValue(x, sourceImage.ActualWidth, viewModel.Capture.Width);
            double mappedY = ImageHelper.MapValue(y, sourceImage.ActualHeight, viewModel.Capture.Height);
            viewModel.SaveCentroidPosition(mappedX, mappedY, sourceImage.ActualWidth, sourceImage.ActualHeight, Itemspanel.ActualWidth, Itemspanel.ActualHeight);
        }

        /// <summary>
        /// Updates the coordinate readout while a video is loaded, and keeps the zoom preview
        /// following the cursor while bindis are being picked.
        /// </summary>
        private void sourceImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point pos = e.GetPosition(sourceImage);
            if (viewModel.PathSelected)
            {
                viewModel.CurrentX = ImageHelper.MapValue(pos.X, sourceImage.ActualWidth, viewModel.Capture.Width);
                viewModel.CurrentY = ImageHelper.MapValue(pos.Y, sourceImage.ActualHeight, viewModel.Capture.Height);
            }
            if (viewModel.PickingCentroids) DisplayZoomedImage(pos.X, pos.Y);
        }
        private void SelectCentroid_Click(object sender, RoutedEventArgs e)
        {
            viewModel.NamingLabels = false;
            viewModel.PickingCentroids = true;
        }
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            StopBindiSelection();
        }
        private void sourceImage_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The raw wheel delta is handed to the view model, and the zoom preview is redrawn at
            // the cursor.
            viewModel.ZoomLevel = e.Delta;
            DisplayZoomedImage(e.GetPosition(sourceImage).X, e.GetPosition(sourceImage).Y);
        }

        /// <summary>
        /// Stops any running detection thread and closes the preview so it does not outlive the
        /// main window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopDetector();
            ImagePreview?.Close();
        }

        private void SetThreshold_Click(object sender, RoutedEventArgs e)
        {
            // validList is filled only when naming finishes in nextFrameButton_Click, so the
            // threshold window needs that step first.
            if (viewModel.validList.Count > 0)
                openThresholdWindow();
            else
                System.Windows.MessageBox.Show("Please, pick all your bindis first ", "Data missing!");
        }
        /// <summary>
        /// Closes the zoom preview and opens the modal threshold editor that matches the current
        /// mode. Both share the view model, so thresholds changed there are what the detectors
        /// read.
        /// </summary>
        private void openThresholdWindow()
        {
            ImagePreview?.Close();
            if (viewModel.BWMode)
            {
                ThresholdBW.ThresholdBW thresholdWindow = new ThresholdBW.ThresholdBW(viewModel);
                thresholdWindow.Closed += ThresholdWindow_Closed;
                thresholdWindow.ShowDialog();
            }
            else
            {
                ThresholdView.ThresholdView thresholdWindow = new ThresholdView.ThresholdView(viewModel);
                thresholdWindow.Closed += ThresholdWindow_Closed;
                thresholdWindow.ShowDialog();
            }
        }
        /// <summary>
        /// After the threshold dialog closes, naming and picking are switched off, so later clicks
        /// on the image no longer record positions.
        /// </summary>
        private void ThresholdWindow_Closed(object sender, EventArgs e)
        {
            viewModel.NamingLabels = false;
            viewModel.PickingCentroids = false;
        }

        /// <summary>
        /// While picking, the first press ends naming. It copies the enabled labels into validList
        /// and starts one realValues track per label, seeded with its clicked position. Each press
        /// then advances the preview by one frame.
        /// </summary>
        private void nextFrameButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.PickingCentroids)
            {
                if (viewModel.NamingLabels)
                {
                    viewModel.NamingLabels = false;
                    // Only labels left enabled become bindis to track; the right-click toggle in
                    // TextBox_ContextMenuOpening changes the text box's enabled state.
                    viewModel.validList = viewModel.CurrentList.Where(label => label.Enabled == true).ToList();
                    foreach (var label in viewModel.validList)
                    {
                        viewModel.realValues.Add(new List<Point>());
                        viewModel.realValues.Last().Add(new Point(label.X, label.Y));
                    }
                }
                // Resets the prompt to the first valid bindi; genText shows "Click next" when none
                // remain.
                bindiIndex = 0;
                viewModel.HelpText = genText(bindiIndex);
                viewModel.GetNextFrame();
            }


        }

        /// <summary>
        /// A right-click toggles the text box's IsEnabled, and marking the event handled keeps the
        /// context menu from opening.
        /// </summary>
        private void TextBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).IsEnabled = !(sender as System.Windows.Controls.TextBox).IsEnabled;
            e.Handled = true;
        }

        /// <summary>
        /// Repositions every label overlay after a resize so it stays on its bindi in the rescaled
        /// image.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            foreach (var label in viewModel.CurrentList)
            {
                // The last two arguments are half the spare space around the image inside
                // Itemspanel. For example, a panel 800 wide holding a 600-wide image gives an x
                // offset of 100.
                label.Margin = label.UpdateMargin(viewModel.Capture.Width, viewModel.Capture.Height,
                                                  sourceImage.ActualWidth, sourceImage.ActualHeight,
                                                    0.5 * (Itemspanel.ActualWidth - sourceImage.ActualWidth),
                                                    0.5 * (Itemspanel.ActualHeight - sourceImage.ActualHeight));
            }
        }

        private void sourceImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (viewModel.PickingCentroids)
            {
                SaveCentroidPosition(e.GetPosition(sourceImage).X, e.GetPosition(sourceImage).Y);
            }
        }
        private void Detector_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            StartDetector(0, offset);
        }

        /// <summary>
        /// Starts detection on a background thread. The thread runs three delegates in order:
        /// detection, saving to Excel, and an optional prompt to run the filter.
        /// </summary>
        private void StartDetector(int frameCount = 0, int offset = 0)
        {
            // CurrentList holds the labels created while naming; with none, there is nothing to
            // track.
            if (viewModel.CurrentList.Count < 1)
            {
                System.Windows.MessageBox.Show("Please, pick all your bindis first ", "Data missing!");
                return;
            }

            viewModel.DisplayLabel = false;
            // A multicast ThreadStart runs its parts one after another on the same thread. When
            // StopDetector aborts that thread after a failed detection, the save and the prompt
            // are skipped.
            ThreadStart job = new ThreadStart(() => startBindiDetection(viewModel.BWMode, frameCount, offset));
            job += new ThreadStart(() => StoreValues());
            job += new ThreadStart(() =>
            {
                if (System.Windows.MessageBox.Show("Proceed to tracking?", "Detection completed", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RunFilter(dataPath + fileExtension);
                }
            });
            // The thread is stored before Start so StopDetector can abort it. As a background
            // thread, it does not keep the process alive after the window closes.
            thread = new Thread(job);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs the bundled mediapipe-mesh executable on the current video and waits for it to
        /// finish. It then copies the first two columns of the CSV it leaves beside the video into
        /// a FaceCentroid sheet of the detection workbook.
        /// </summary>
        private void RunFaceMeshDetection()
        {
            string exeFile = "mediapipe-mesh\\mediapipe-mesh.exe";
            // The exe path is relative, so it resolves against the process working directory; the
            // video path is quoted to survive spaces.
            using (var procInfo = System.Diagnostics.Process.Start(exeFile, "-i \"" + viewModel.Path + "\""))
            {
                procInfo.WaitForExit();
            }
            try
            {
                // The header row is skipped; every remaining line must have at least two
                // comma-separated numeric fields.
                var lines = File.ReadAllLines(viewModel.Path+".csv").Skip(1).Select(val => val.Split(','));
                FileInfo fileInfo = new FileInfo(dataPath + fileExtension);
                string worksheetName = "FaceCentroid";
                using (ExcelPackage package = new ExcelPackage(fileInfo))
                {
                    // Worksheets.Add throws when the name already exists, so a rerun reuses and
                    // overwrites the existing sheet.
                    try
                    {
                        package.Workbook.Worksheets.Add(worksheetName);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Worksheet already exists : " + worksheetName);
                    }
                    ExcelWorksheet workSheet = package.Workbook.Worksheets[worksheetName];
                    workSheet.Cells[1, 1].Value = "CentroidX";
                    workSheet.Cells[1, 2].Value = "CentroidY";
                    workSheet.Cells[2, 1].LoadFromArrays(lines.Select(val=> new object[] { Convert.ToDouble(val[0]) }));
                    workSheet.Cells[2, 2].LoadFromArrays(lines.Select(val=> new object[] { Convert.ToDouble(val[1]) }));
                    package.Save();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the run's timestamped dataPath, then runs the detector for the chosen mode.
        /// </summary>
        private void startBindiDetection(bool bwMode=false, int frameCount = 0, int offset = 0)
        {
            string timeStamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            // The timestamp is appended directly to the full video path including its extension,
            // and StoreValues later adds ".xlsx".
            dataPath = viewModel.Path + timeStamp;
            // frameCount 0 means the whole video; offset frames are skipped first.
            bool result = bwMode ? Detect_bindis_BW(frameCount, false, offset):Detect_bindis(frameCount, false, offset);
            if (!result)
            {
                // StopDetector aborts this very thread, so nothing after this line, nor the later
                // delegates in the chain, runs.
                System.Windows.MessageBox.Show("Too many points lost. Please reconfigure the threshold", "Detection Error");
                StopDetector();
            }
        }

        private void NameBindiOption_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SelectBindi();
        }

        /// <summary>
        /// Writes a workbook with the clicked starting position of each bindi and its detected
        /// track, saved under the video path plus a new timestamp. The Difference sheet gets only
        /// the header row.
        /// </summary>
        private void StoreValues_Manual()
        {
            // Create the Excel package
            using (ExcelPackage package = new ExcelPackage())
            {
                // Add the worksheet
                package.Workbook.Worksheets.Add("RealValues");
                package.Workbook.Worksheets.Add("DetectedValues");
                package.Workbook.Worksheets.Add("Difference");
                ExcelWorksheet worksheetReal = package.Workbook.Worksheets["RealValues"];
                ExcelWorksheet worksheetDetected = package.Workbook.Worksheets["DetectedValues"];
                ExcelWorksheet worksheetDifference = package.Workbook.Worksheets["Difference"];
                var validBindis = viewModel.CurrentList.Where(bindi => bindi.Enabled == true).ToList();
                for (int i = 0; i < validBindis.Count; i++)
                {
                    // Bindi i takes columns 2i+1 and 2i+2; bindi 2, for example, uses columns 5
                    // and 6.
                    worksheetReal.Cells[1, i * 2 + 1].Value = validBindis[i].Name + "x";
                    worksheetReal.Cells[1, i * 2 + 2].Value = validBindis[i].Name + "y";
                    worksheetDetected.Cells[1, i * 2 + 1].Value = validBindis[i].Name + "x";
                    worksheetDetected.Cells[1, i * 2 + 2].Value = validBindis[i].Name + "y";
                    worksheetDifference.Cells[1, i * 2 + 1].Value = validBindis[i].Name + "x";
                    worksheetDifference.Cells[1, i * 2 + 2].Value = validBindis[i].Name + "y";
                }
                int startRow = 2;
                int startCol = 1;
                for (int i = 0; i < viewModel.realValues.Count; i++)
                {
                    // Only the first point of each realValues list is written, which is the
                    // clicked starting position.
                    for (int j = 0; j < 1; j++)
                    {
                        worksheetReal.Cells[startRow + j, i * 2 + 1].Value = viewModel.realValues[i][j].X;
                        worksheetReal.Cells[startRow + j, i * 2 + 2].Value = viewModel.realValues[i][j].Y;
                    }
                }
                for (int i = 0; i < viewModel.detectedValues.Count; i++)
                {
                    for (int j = 0; j < viewModel.detectedValues[i].Count; j++)
                    {
                        worksheetDetected.Cells[startRow + j, i * 2 + 1].Value = viewModel.detectedValues[i][j].X;
                        worksheetDetected.Cells[startRow + j, i * 2 + 2].Value = viewModel.detectedValues[i][j].Y;
                    }
                }
                string timeStamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                var path = viewModel.Path + timeStamp + fileExtension;
                var excelFile = new FileInfo(path);

                package.SaveAs(excelFile);
            }
        }
        /// <summary>
        /// Saves detectedValues to dataPath.xlsx. An Info sheet holds the snapshot image, and a
        /// DetectedValues sheet has one X/Y column pair per bindi and one row per processed frame.
        /// </summary>
        private void StoreValues()
        {
            try
            {
                // Create the Excel package
                using (ExcelPackage package = new ExcelPackage())
                {
                    // Row 1 holds headers; data start at row 2.
                    int startRow = 1, startCol = 1;
                    package.Workbook.Worksheets.Add("Info");
                    package.Workbook.Worksheets.Add("DetectedValues");
                    ExcelWorksheet worksheetDetected = package.Workbook.Worksheets["DetectedValues"];
                    ExcelWorksheet worksheetInfo = package.Workbook.Worksheets["Info"];
                    var validBindis = viewModel.CurrentList.Where(bindi => bindi.Enabled == true).ToList();
                    try
                    {
                        // ScreenShotPath is set by TakeSnapshot when bindi selection stops. If the
                        // file is missing or unset, the picture is skipped and the sheet is still
                        // saved.
                        worksheetInfo.Drawings.AddPicture("bindiPicture", new FileInfo(viewModel.ScreenShotPath));
                    }
                    catch
                    {
                        Console.WriteLine("Error while writing picture");
                    }

                    // Headers come from the enabled labels in CurrentList, while the data come
                    // from detectedValues, which follow realValues. Both orders come from the same
                    // enabled labels.
                    for (int i = 0; i < validBindis.Count; i++)
                    {
                        worksheetDetected.Cells[startRow, i * 2 + startCol].Value = validBindis[i].Name + " X";
                        worksheetDetected.Cells[startRow, i * 2 + startCol + 1].Value = validBindis[i].Name + " Y";
                    }
                    startRow += 1;
                    // Column pair per bindi and row per frame: frame j of bindi i lands in row
                    // j+2, columns 2i+1 and 2i+2.
                    for (int i = 0; i < viewModel.detectedValues.Count; i++)
                    {
                        for (int j = 0; j < viewModel.detectedValues[i].Count; j++)
                        {
                            worksheetDetected.Cells[startRow + j, i * 2 + startCol].Value = viewModel.detectedValues[i][j].X;
                            worksheetDetected.Cells[startRow + j, i * 2 + startCol + 1].Value = viewModel.detectedValues[i][j].Y;
                            // A miss is stored as (-1,-1), and both of its cells are filled
                            // crimson so gaps are visible in the sheet.
                            if (viewModel.detectedValues[i][j].X == -1)
                            {
                                worksheetDetected.Cells[startRow + j, i * 2 + startCol, startRow + j, i * 2 + startCol + 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheetDetected.Cells[startRow + j, i * 2 + startCol, startRow + j, i * 2 + startCol + 1].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Crimson);
                            }
                        }
                    }

                    // RunFilter is later given this same path, so dataPath must still hold this
                    // run's value when the prompt is answered.
                    var excelFile = new FileInfo(dataPath + fileExtension);
                    package.SaveAs(excelFile);
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
                // Ends the detector thread's chain, so tracking is not offered on an unsaved file.
                StopDetector();
            }
        }


        /// <summary>
        /// Resets all picked and named bindis and reloads the video so naming starts again from the
        /// beginning.
        /// </summary>
        private void SelectBindi()
        {
            bindiIndex = 0;
            viewModel.realValues.Clear();
            viewModel.validList.Clear();
            viewModel.realValues.Clear();
            viewModel.CurrentList.Clear();
            viewModel.Setup_video();
            viewModel.DisplayLabel = true;
            viewModel.NamingLabels = true;
            viewModel.PickingCentroids = true;
            viewModel.HelpText = "Click on a Bindi to start naming." +
                "Click \"Done\" when all bindis are selected";
        }

        /// <summary>
        /// Asks the view model to finish selection. On success it closes the zoom preview and saves
        /// a snapshot, whose path StoreValues embeds later.
        /// </summary>
        private void StopBindiSelection()
        {
            switch (viewModel.StopBindiSelection())
            {
                case StopBindiDetectionResult.Success:
                    ImagePreview?.Close();
                    TakeSnapshot();
                    break;
                case StopBindiDetectionResult.MissingData:
                    System.Windows.MessageBox.Show("Please, select all your bindis first ", "Missing data!");
                    break;
                case StopBindiDetectionResult.Ignore:

                    break;
                default:
                    System.Windows.MessageBox.Show("An error occurred. Please try again", "Error");
                    break;
            }

        }

        private void stopDetector_Click(object sender, RoutedEventArgs e)
        {
            StopDetector();
        }

        /// <summary>
        /// Clears the running flag and aborts the worker thread if one was started. It is also
        /// called from the worker thread itself to end its delegate chain early.
        /// </summary>
        private void StopDetector()
        {
            viewModel.DetectorRunning = false;
            thread?.Abort();
        }

        /// <summary>
        /// Builds the prompt for the bindi at index in validList, or "Click next" once index is
        /// past the end.
        /// </summary>
        private String genText(int index)
        {
            return index < viewModel.validList.Count ? "Select the position for bindi: " + viewModel.validList[index].Name : "Click next";
        }
        
        /// <summary>
        /// Runs KFilter on a saved workbook and opens the results window with the headers, raw and
        /// filtered series. Any failure is shown in a message box rather than thrown, including
        /// when called from the worker thread.
        /// </summary>
        private void RunFilter(string path)
        {
            try
            {
                // BWMode is passed along so the filter reads the workbook in the layout of the
                // current mode.
                KFilter filters = new KFilter(path,viewModel.BWMode);
                var results = filters.processFile();
                openResults(results.headers, results.detectedValues, results.filteredValues, path);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// Moves the preview 500 frames ahead and drops the picked and detected points, since they
        /// belong to the earlier frames.
        /// </summary>
        private void skip()
        {
            // offset accumulates, so two presses make Detector_Click skip 1000 frames before
            // tracking.
            offset += 500;
            viewModel.realValues.Clear();
            viewModel.detectedValues.Clear();
            skipFrames(500);
        }

        /// <summary>
        /// Reads frame_count frames without drawing them, then reads one more and shows it. The
        /// view model's capture ends up frame_count + 1 frames further on.
        /// </summary>
        private void skipFrames(int frame_count)
        {
            for (int j = 0; j < frame_count; j++)
            {
                viewModel.GetNextFrame(false);
            }
            viewModel.GetNextFrame();
        }

        private void skipButton_Click(object sender, RoutedEventArgs e)
        {
            skip();
        }

        /// <summary>
        /// Renders the element po at its current size, 96 DPI and Pbgra32, to a PNG named after the
        /// video path plus a timestamp, and keeps that path in ScreenShotPath for StoreValues.
        /// </summary>
        private void TakeSnapshot(bool verbose = false)
        {
            try
            {
                viewModel.DisplayLabel = true;
                // A zero or fractional size is truncated by the int cast; any failure here ends in
                // the generic error message below.
                var renderTarget = new RenderTargetBitmap((int)po.ActualWidth, (int)po.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                renderTarget.Render(po);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTarget));
                string timeStamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                viewModel.ScreenShotPath = viewModel.Path + timeStamp + ".png";
                using (Stream stm = File.Create(viewModel.ScreenShotPath))
                {
                    encoder.Save(stm);
                    if (verbose) System.Windows.MessageBox.Show("Screenshot saved");
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Error while trying to save image");
            }
        }

        private void TakeScreen_Click(object sender, RoutedEventArgs e)
        {
            TakeSnapshot(true);
        }
        /// <summary>
        /// Hides the main window and shows the results window until it closes. Dispatcher.Invoke
        /// lets this be called from the detection thread.
        /// </summary>
        private void openResults(List<string> headers, List<List<double>> detected, List<List<double>> filtered, string path)
        {

            this.Dispatcher.Invoke(() =>
            {
                Visibility = Visibility.Hidden;
                ResultControls resultControls = new ResultControls(headers, detected, filtered, path);
                resultControls.Show();
                resultControls.Closed += new EventHandler(Resultview_Closed);
            });

        }

        /// <summary>
        /// Brings the main window back once the results window closes.
        /// </summary>
        private void Resultview_Closed(object sender, EventArgs e)
        {
            Visibility = Visibility.Visible;
        }

        private void OpenBWVideo_Click(object sender, RoutedEventArgs e)
        {
            OpenVideo(true);
        }

        /// <summary>
        /// The mode flag is set before opening, so RunFilter passes the right mode to KFilter.
        /// </summary>
        private void OpenBWResultsOption_Click(object sender, RoutedEventArgs e)
        {
            viewModel.BWMode = true;
            OpenResultsWindow();
        }

        private void OpenResults_Click(object sender, RoutedEventArgs e)
        {
            viewModel.BWMode = false;
            OpenResultsWindow();
        }
        /// <summary>
        /// Lets the user pick an existing .xlsx and runs the filter on it. RunFilter catches its
        /// own errors, so the catch here mainly covers the dialog itself.
        /// </summary>
        private void OpenResultsWindow()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                // Set filter for file extension
                openFileDialog.Filter = "Excel files (*.xlsx)|*.xlsx";
                // Display OpenFileDialog by calling ShowDialog method 
                if (openFileDialog.ShowDialog() == true)
                    RunFilter(openFileDialog.FileName);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                // After the message, the exception is rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Resets the coordinate readout to zero once the cursor leaves the image.
        /// </summary>
        private void sourceImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            viewModel.CurrentX = 0;
            viewModel.CurrentY = 0;
        }
    }
}
