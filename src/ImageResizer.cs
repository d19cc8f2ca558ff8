/*
 * Scales an Emgu CV BGR image to fit given bounds while keeping its aspect ratio, and uses linear
 * interpolation for the resampling.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Mars.Common.Tools;
using System;

namespace ImageProcessorModule
{
    /// <summary>
    /// Utility class used for image resizing.
    /// </summary>
    class ImageResizer
    {
        #region Methods

        /// <summary>
        /// Resizes input image considering ratio.
        /// </summary>
        public Image<Bgr, byte> Resize(Image<Bgr, byte> image, Size bounds)
        {
            // The size is worked out first, and the resize then produces a new image at exactly
            // that size.
            var resultSize = CalcResultSize(image.Size, bounds);
            return image.Resize(resultSize.Width, resultSize.Height, INTER.CV_INTER_LINEAR);
        }

        /// <summary>
        /// Calculates result image size keeping the image ratio.
        /// </summary>
        private Size CalcResultSize(Size imageSize, Size bounds)
        {
            var imgRatio = (double)imageSize.Width / imageSize.Height;

            // There are two candidates, one at full bound width and one at full bound height. For
            // example, a 400x200 image (ratio 2) in 300x300 bounds gives 300x150 and 600x300.
            var nonFillResult = new Size(bounds.Width, (int)Math.Round(bounds.Width / imgRatio));
            var fillResult = new Size((int)Math.Round(bounds.Height * imgRatio), bounds.Height);

            // The full-width candidate is kept when FillsIn accepts it against the bounds;
            // otherwise the full-height one is used.
            var result = nonFillResult.FillsIn(bounds) ? nonFillResult : fillResult;

            // Rounding can leave one side a single pixel short of the bounds, and these two checks
            // snap that side to the bound.
            if (result.Width == bounds.Width && result.Height + 1 == bounds.Height)
                result.Height = bounds.Height;

            if (result.Width + 1 == bounds.Width && result.Height == bounds.Height)
                result.Width = bounds.Width;

            // Each side is at least 5 pixels, so even a very thin image never gets a zero-length
            // side.
            result.Width = Math.Max(5, result.Width);
            result.Height = Math.Max(5, result.Height);

            return result;
        }

        #endregion
    }
}
