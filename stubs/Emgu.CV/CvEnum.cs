// Stands in for Emgu CV's enums (Emgu.CV.CvEnum); the values are OpenCV's own, so they pass straight to OpenCvSharp.
namespace Emgu.CV.CvEnum
{
    public enum CapProp { PosFrames = 1, FrameCount = 7 }

    public enum DepthType { Default = -1, Cv8U = 0 }

    public enum BorderType { Reflect101 = 4, Default = Reflect101 }

    public enum Inter { Nearest = 0 }

    public enum LineType { EightConnected = 8 }
}
