// Stand-in for Emgu CV's colour types: only the BGR colour, which marks an image's three channels.
namespace Emgu.CV.Structure
{
    public struct Bgr
    {
    }
}
