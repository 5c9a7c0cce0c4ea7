// Stands in for Emgu CV's CvInvoke: the filters VAP_GUI calls, run by OpenCvSharp on a Mat or an Image, in place when src is dst.
using Emgu.CV.CvEnum;
using OpenCvSharp;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        public static void GaussianBlur(IImage src, IImage dst, System.Drawing.Size ksize, double sigmaX, double sigmaY = 0,
            BorderType borderType = BorderType.Default)
        {
            Cv2.GaussianBlur(CvData.DataOf(src), CvData.DataOf(dst), new Size(ksize.Width, ksize.Height), sigmaX, sigmaY,
                (BorderTypes)borderType);
        }

        public static void Laplacian(IImage src, IImage dst, DepthType ddepth, int ksize = 1, double scale = 1, double delta = 0,
            BorderType borderType = BorderType.Default)
        {
            Cv2.Laplacian(CvData.DataOf(src), CvData.DataOf(dst), (int)ddepth, ksize, scale, delta, (BorderTypes)borderType);
        }
    }
}
