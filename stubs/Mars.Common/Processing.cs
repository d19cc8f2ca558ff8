// Stand-in for the host library's image processing contracts, and a base that keeps a photo's EXIF tags.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mars.Common.Processing
{
    public interface IImageProcessorService
    {
        string Name { get; }
        void ResetSettings();
        void Configure();
        ImageProcessorResult ProcessImage(Bitmap image, string sourceFile, ImageProcessorMode mode, bool isLockedMode);
        FaceDetectionResult DetectFace(Bitmap image);
    }

    public class ImageProcessorServiceBase
    {
        private PropertyItem[] tags;

        protected void LoadTags(Bitmap image)
        {
            tags = image.PropertyItems;
        }

        protected ImageProcessorResult RestoreTags(ImageProcessorResult result)
        {
            if (result.Image == null)
                return result;
            // A bitmap decoded from a stream takes tags everywhere; one made in memory does not under libgdiplus.
            // The stream stays open as long as the bitmap lives.
            var stream = new MemoryStream();
            result.Image.Save(stream, ImageFormat.Png);
            result.Image = new Bitmap(stream);
            foreach (var tag in tags)
                result.Image.SetPropertyItem(tag);
            return result;
        }
    }

    /// <summary>
    /// Image is null when the user cancelled.
    /// </summary>
    public class ImageProcessorResult
    {
        public Bitmap Image { get; set; }
    }

    public enum ImageProcessorMode
    {
        Auto,
        Manual
    }

    public class FaceDetectionResult
    {
        public FaceDetectionState State { get; set; }
        public bool NotFit { get; set; }
        public Rectangle Crop { get; set; }
        public Rectangle Face { get; set; }
    }

    public enum FaceDetectionState
    {
        NotFound,
        Found
    }
}
