/*
 * Holds shared UI state for video thresholding and bindi labeling and reports changes through
 * INotifyPropertyChanged. Each setter stores the value and raises PropertyChanged with the
 * property's name, without comparing to the old value, so reassigning the same value still
 * notifies. Changes inside CurrentList are forwarded as a CurrentList notification by a handler
 * that the constructor attaches and the CurrentList setter moves to each new collection. Some
 * setters have side effects: Path sets PathSelected, PathSelected sets HelpText, and CurrentX and
 * CurrentY also notify the derived CurrentPosition text.
 */
using Emgu.CV;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using VAP_GUI.Helpers;
using VAP_GUI.Models;
using VAP_GUI.Process;

namespace VAP_GUI.ViewModels
{
    public class ThresholdViewModel : INotifyPropertyChanged
    {

        public Threshold ThresholdTask;
        private string path = "";
        private VAP_GUI.Models.ThresholdParams threshold = new Models.ThresholdParams(0,0,0,180,255,255);
        private bool pickingCentroids = false;
        private BitmapSource leftImage = null;
        private BitmapSource rightImage = null;
        private BitmapSource mainPanel = null;
        private bool namingLabels = false;
        private List<List<PointF>> centroidList = new List<List<PointF>>();
        /// <summary>
        /// Label collection shown in the view. Observable_CollectionChanged stays attached to
        /// whichever instance is current.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BindiLabel> currentList = new System.Collections.ObjectModel.ObservableCollection<BindiLabel>();
        private bool pathSelected = false;
        private bool detectorRunning = false;
        private Emgu.CV.Mat frame;
        private string helpText = "Click File and Load Video to begin";
        private bool displayLabel = false;
        /// <summary>
        /// Blob area limits. InitThresholdValues in BindiDetectViewModel overwrites both from the
        /// matched blobs, or only MinArea when nothing matches.
        /// </summary>
        private int minArea = 3;
        private int maxArea = 20;
        /// <summary>
        /// InitThresholdValues stores LowGray as 255 minus the lower bound it actually passes to
        /// InRange.
        /// </summary>
        private int lowGray = 0;
        private int hiGray = 255;
        private int lowGreen = 0;
        private int hiGreen = 255;
        private int thresholdValue = 255;
        /// <summary>
        /// Selects the Laplacian gray path instead of the green color path in InitThresholdValues.
        /// </summary>
        private bool bwMode = false;
        private int frameCount = 0;
        private int currentFrame = 0;
        private int kernelSize = 3;
        private double currentX = 0;
        private double currentY = 0;
        private bool useRatioFilter = false;
        /// <summary>
        /// InitThresholdValues sets this to 1.3 but leaves the separate UseRatioFilter switch
        /// unchanged.
        /// </summary>
        private double ratioFilter = 1;

        /// <summary>
        /// Attaches the forwarding handler to the initial collection so that changes notify even
        /// before CurrentList is replaced.
        /// </summary>
        public ThresholdViewModel()
        {
            currentList.CollectionChanged +=new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Observable_CollectionChanged);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A non-empty path also sets PathSelected to true. A null or empty path leaves
        /// PathSelected unchanged, so this setter never resets it to false.
        /// </summary>
        public string Path { 
            get { 
                return this.path; 
            } 
            set 
            { 
                path = value; 
                OnPropertyChanged("Path");
                
                // path?.Length is null for a null path, and null > 0 is false, so null and empty
                // paths both skip this branch.
                if (path?.Length > 0)
                {
                    this.PathSelected = true;
                }
            } 
        }

        public bool PathSelected { 
            get {
                return this.pathSelected;
            } 
            // Setting true, even when it is already true, replaces HelpText with the loading
            // prompt. Setting false leaves HelpText alone.
            set {
                pathSelected = value;
                OnPropertyChanged("PathSelected");
                if (value) HelpText = "Click on a Bindi to start naming.Click next when all bindis are selected";
            } 
        }

        /// <summary>
        /// Any add, remove, replace or clear in the label collection is reported as a change of the
        /// whole CurrentList property.
        /// </summary>
        private void Observable_CollectionChanged(object sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CurrentList");
        }
        public bool DetectorRunning
        {
            get
            {
                return this.detectorRunning;
            }
            set
            {
                this.detectorRunning = value;
                OnPropertyChanged("DetectorRunning");
            }
        }

        /// <summary>
        /// True when the number of enabled labels equals the point count of the first CentroidList
        /// entry. First throws on an empty CentroidList, and a null first entry gives false.
        /// </summary>
        private bool NextEnabled
        {
            get
            {
                int enabledCount = currentList.Count((label) => label.Enabled);
                return enabledCount == centroidList.First()?.Count;
            }
        }

        public VAP_GUI.Models.ThresholdParams Threshold
        {
            get
            {
                return this.threshold;
            }
            set
            {
                this.threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        public bool PickingCentroids
        {
            get
            {
                return this.pickingCentroids;
            }
            set
            {
                this.pickingCentroids = value;
                OnPropertyChanged("PickingCentroids");
            }
        }

        public string HelpText
        {
            get
            {
                return this.helpText;
            }
            set
            {
                this.helpText = value;
                OnPropertyChanged("HelpText");
            }
        }

        public bool DisplayLabel
        {
            get
            {

                return this.displayLabel;
            }
            set
            {
                this.displayLabel = value;
                OnPropertyChanged("DisplayLabel");
            }
        }

        public int MinArea
        {
            get
            {

                return this.minArea;
            }
            set
            {
                this.minArea = value;
                OnPropertyChanged("MinArea");
            }
        }

        public int MaxArea
        {
            get
            {

                return this.maxArea;
            }
            set
            {
                this.maxArea = value;
                OnPropertyChanged("MaxArea");
            }
        }

        public int LowGray
        {
            get
            {

                return this.lowGray;
            }
            set
            {
                this.lowGray = value;
                OnPropertyChanged("LowGray");
            }
        }

        public int HiGray
        {
            get
            {

                return this.hiGray;
            }
            set
            {
                this.hiGray = value;
                OnPropertyChanged("HiGray");
            }
        }

        public int LowGreen
        {
            get
            {

                return this.lowGreen;
            }
            set
            {
                this.lowGreen = value;
                OnPropertyChanged("LowGreen");
            }
        }

        public int HiGreen
        {
            get
            {

                return this.hiGreen;
            }
            set
            {
                this.hiGreen = value;
                OnPropertyChanged("HiGreen");
            }
        }

        public int ThresholdValue
        {
            get
            {

                return this.thresholdValue;
            }
            set
            {
                this.thresholdValue = value;
                OnPropertyChanged("ThresholdValue");
            }
        }

        public bool BWMode
        {
            get
            {

                return this.bwMode;
            }
            set
            {
                this.bwMode = value;
                OnPropertyChanged("BWMode");
            }
        }

        public int FrameCount
        {
            get
            {

                return this.frameCount;
            }
            set
            {
                this.frameCount = value;
                OnPropertyChanged("FrameCount");
            }
        }

        public int CurrentFrame
        {
            get
            {

                return this.currentFrame;
            }
            set
            {
                this.currentFrame = value;
                OnPropertyChanged("CurrentFrame");
            }
        }

        public int KernelSize
        {
            get
            {

                return this.kernelSize;
            }
            set
            {
                this.kernelSize = value;
                OnPropertyChanged("KernelSize");
            }
        }

        public double CurrentX
        {
            get
            {

                return this.currentX;
            }
            set
            {
                this.currentX = value;
                OnPropertyChanged("CurrentX");
                // CurrentPosition is computed from both coordinates, so a change to either
                // coordinate also notifies it.
                OnPropertyChanged("CurrentPosition");
            }
        }

        public double CurrentY
        {
            get
            {

                return this.currentY;
            }
            set
            {
                this.currentY = value;
                OnPropertyChanged("CurrentY");
                OnPropertyChanged("CurrentPosition");
            }
        }

        public string CurrentPosition
        {
            get
            {

                // Rounds half up by adding 0.5 and truncating, so 12.5 gives 13 and 12.4 gives 12.
                // Negative values truncate toward zero after the shift, so -0.7 gives 0.
                return "X : " + Math.Truncate(this.currentX + 0.5).ToString() + " Y: " + Math.Truncate(this.currentY + 0.5).ToString();
            }
        }

        /// <summary>
        /// Latest decoded video frame. BindiDetectViewModel sets it from QueryFrame, and it becomes
        /// null once no frames remain.
        /// </summary>
        public Emgu.CV.Mat Frame
        {
            get
            {

                return this.frame;
            }
            set
            {
                this.frame = value;
                OnPropertyChanged("Frame");
            }
        }

        public BitmapSource LeftImage
        {
            get
            {

                return this.leftImage;
            }
            set
            {
                this.leftImage = value;
                OnPropertyChanged("LeftImage");
            }
        }



        /// <summary>
        /// Receives the zoomed crosshair patch from GenerateZoomImage.
        /// </summary>
        public BitmapSource RightImage
        {
            get
            {

                return this.rightImage;
            }
            set
            {
                this.rightImage = value;
                OnPropertyChanged("RightImage");
            }
        }



        /// <summary>
        /// Image shown in the main panel, filled from each displayed frame.
        /// </summary>
        public BitmapSource MainPanel
        {
            get
            {

                return this.mainPanel;
            }
            set
            {
                this.mainPanel = value;
                OnPropertyChanged("MainPanel");
            }
        }

        public bool UseRatioFilter
        {
            get
            {

                return this.useRatioFilter;
            }
            set
            {
                this.useRatioFilter = value;
                OnPropertyChanged("UseRatioFilter");
            }
        }

        public double RatioFilter
        {
            get
            {
                return this.ratioFilter;
            }
            set
            {
                this.ratioFilter = value;
                OnPropertyChanged("RatioFilter");
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call lets a notification run with no subscriber attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True while clicks create new labels. Cleared when naming ends.
        /// </summary>
        public bool NamingLabels
        {
            get
            {
                return namingLabels;
            }
            set
            {
                namingLabels = value;
                OnPropertyChanged("NamingLabels");
            }
        }

      

        public List<List<PointF>> CentroidList
        {
            get
            {
                return centroidList;
            }
            set
            {
                centroidList = value;
                OnPropertyChanged("CentroidList");
            }
        }
        /// <summary>
        /// Replacing the collection moves the change handler to the new collection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<BindiLabel> CurrentList
        {
            get
            {
                return currentList;
            }
            set
            {
                // Detaches the handler from the old collection so its later changes no longer
                // notify. The new value must not be null, because attaching the handler to null
                // throws.
                currentList.CollectionChanged -= Observable_CollectionChanged;
                currentList = value;
                currentList.CollectionChanged += Observable_CollectionChanged;
                OnPropertyChanged("CurrentList");
            }
        }
    }
}
