// Stand-in for Emgu CV's enumerations: only the interpolation that resizing uses.
namespace Emgu.CV.CvEnum
{
    public enum INTER
    {
        CV_INTER_LINEAR
    }
}
