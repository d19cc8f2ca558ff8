using System.Drawing;

namespace ImageProcessorModule
{
    /// <summary>
    /// Image processing algorithm: its texts, a test image and the object detection.
    /// </summary>
    public interface IImageProcessingAlgorithm
    {
        string Title { get; }

        string ObjectName { get; }

        Bitmap TestImage { get; }

        /// <summary>
        /// The object's rectangle in the image, Rectangle.Empty when there is none.
        /// </summary>
        Rectangle GetObjectRectangle(Bitmap image);
    }
}
