/*
 * An image processing algorithm for finding an object. Its title, object name and test image come
 * from resources. GetObjectRectangle wraps the bitmap in an Emgu CV BGR image and returns the
 * rectangle found by BoundingBox.FindObject.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageProcessorModule.Properties;

namespace ImageProcessorModule
{
    /// <summary>
    /// Object image detection and processing logic (i.e. image processing algorithm).
    /// </summary>
    public class ObjectImageProcessing : IImageProcessingAlgorithm
    {
        public string Title
        {
            get { return Resources.ObjectImageProcessing_Title; }
        }

        public string ObjectName
        {
            get { return Resources.ObjectName_Object; }
        }

        public Bitmap TestImage
        {
            get { return Resources.ObjectFindTestImage; }
        }

        public Rectangle GetObjectRectangle(Bitmap image)
        {
            // The Emgu image is disposed when the using block ends. The returned Rectangle is a
            // struct, so it stays valid after that.
            using (var bgr = new Image<Bgr, byte>(image))
                return BoundingBox.FindObject(bgr);
        }
    }
}
