/*
 * Crops and processes a bitmap around an object that the algorithm finds once, in the constructor.
 * The crop frame is derived from the shared Settings.Default, and Process reads that frame and the
 * same settings to build a new bitmap, so a settings change shows on the next Process call.
 * CropRectangle can be set from outside, and SaveCropSettings turns it back into the settings
 * CalcCropRectangle would rebuild it from. The static helpers own a processor for one call:
 * Configure shows the window on the test image, and InstantProcessImage processes at once in Auto
 * mode or after OK in Manual mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Mars.Common.Processing;
using Mars.Common.Tools;
using ImageProcessorModule.Properties;

namespace ImageProcessorModule
{
    /// <summary>
    /// Finds the object in an image, places the crop frame around it from the settings and processes the image.
    /// </summary>
    public class ImageProcessor : IDisposable
    {
        /// <summary>
        /// Pixel copy made once; Process always starts from a copy of it, so repeated previews
        /// never compound effects.
        /// </summary>
        private readonly Image<Bgr, byte> cvImage;

        public ImageProcessor(Bitmap image, IImageProcessingAlgorithm algorithm)
        {
            Image = image;
            Algorithm = algorithm;
            cvImage = new Image<Bgr, byte>(image);
            // FaceRectangle must be set before CalcCropRectangle runs, because that method returns
            // Rectangle.Empty while NotFound is true.
            FaceRectangle = algorithm.GetObjectRectangle(image);
            CropRectangle = CalcCropRectangle();
        }

        public Bitmap Image { get; private set; }

        public IImageProcessingAlgorithm Algorithm { get; private set; }

        public Rectangle FaceRectangle { get; private set; }

        /// <summary>
        /// Written by the processing window when the frame is dragged; Process uses whatever value
        /// is here at call time.
        /// </summary>
        public Rectangle CropRectangle { get; set; }

        public bool NotFound
        {
            get { return FaceRectangle.IsEmpty; }
        }

        public bool NotFit
        {
            // True when the frame reaches past any image edge; always false without an object.
            get { return !NotFound && !new Rectangle(Point.Empty, Image.Size).Contains(CropRectangle); }
        }

        /// <summary>
        /// The crop frame from the ratio, zoom and offsets; Rectangle.Empty when the object is not found.
        /// </summary>
        public Rectangle CalcCropRectangle()
        {
            if (NotFound)
                return Rectangle.Empty;
            var settings = Settings.Default;
            var face = FaceRectangle;
            // The frame height covers the face's binding side at the chosen aspect ratio, then
            // grows by 100/ZoomV2. Example with the defaults (ratio 1:1, zoom 80, offsets 50) and
            // a 100x50 face at (200,100): height = max(50, 100) * 100 / 80 = 125. ZoomV2,
            // WidthRatio and HeightRatio must be non-zero.
            var height = Math.Max(face.Height, (double)face.Width * settings.HeightRatio / settings.WidthRatio) * 100 / settings.ZoomV2;
            var width = height * settings.WidthRatio / settings.HeightRatio;
            // The offsets give the face centre's position inside the frame as a percentage. In the
            // example, x = 250 - 125 * 50 / 100 = 187.5 and y = 125 - 62.5 = 62.5. Rectangle.Round
            // then makes the frame (188, 62, 125, 125), because Math.Round rounds halves to even.
            var x = face.X + face.Width / 2.0 - width * settings.HorizontalOffsetV2 / 100;
            var y = face.Y + face.Height / 2.0 - height * settings.VerticalOffsetV2 / 100;
            return Rectangle.Round(new RectangleF((float)x, (float)y, (float)width, (float)height));
        }

        /// <summary>
        /// The ratio, zoom and offsets that give CropRectangle back.
        /// </summary>
        public void SaveCropSettings()
        {
            var settings = Settings.Default;
            var face = FaceRectangle;
            var crop = CropRectangle;
            // The ratio is stored as the frame's pixel size, unreduced; only the quotient matters
            // in CalcCropRectangle.
            settings.WidthRatio = crop.Width;
            settings.HeightRatio = crop.Height;
            // Inverse of CalcCropRectangle. For the 100x50 face in the frame (188, 62, 125, 125):
            // zoom = 100 * max(0.8, 0.4) = 80, horizontal = 100 * (250 - 188) / 125 = 49.6, which
            // rounds to 50, and vertical = 100 * 63 / 125 = 50.4, which rounds to 50. Integer
            // rounding can move the rebuilt frame by a pixel. A frame with zero width or height
            // divides by zero.
            settings.ZoomV2 = (int)Math.Round(100 * Math.Max((double)face.Width / crop.Width, (double)face.Height / crop.Height));
            settings.HorizontalOffsetV2 = (int)Math.Round(100 * (face.X + face.Width / 2.0 - crop.X) / crop.Width);
            settings.VerticalOffsetV2 = (int)Math.Round(100 * (face.Y + face.Height / 2.0 - crop.Y) / crop.Height);
        }

        /// <summary>
        /// Crops, converts to grayscale, adjusts gamma, contrast and brightness, sharpens, rounds the corners and
        /// resizes, each as the settings say.
        /// </summary>
        public Bitmap Process()
        {
            var settings = Settings.Default;
            var bounds = new Rectangle(Point.Empty, cvImage.Size);
            // The frame is clipped to the image, so a NotFit frame yields a smaller picture; a
            // frame wholly outside gives an empty intersection and a 0x0 image.
            var image = cvImage.Copy(settings.ApplyCropSettings && !NotFound ? Rectangle.Intersect(CropRectangle, bounds) : bounds);
            var data = image.Data;
            int rows = image.Height, columns = image.Width;

            // One lookup table does gamma, then contrast about mid-grey, then brightness, clamped
            // to 0..255. The defaults (gamma 1, contrast 0, brightness 0) give the identity. For
            // Gamma 2 and Brightness 10, the value 64 becomes 0.251^0.5 + 0.1 = 0.601, which is
            // 153. A contrast of -100 flattens every value to 128.
            var table = new byte[256];
            for (var value = 0; value < 256; value++)
            {
                var x = Math.Pow(value / 255.0, 1 / settings.Gamma);
                x = (x - 0.5) * (100 + settings.Contrast) / 100 + 0.5 + settings.Brightness / 100.0;
                table[value] = (byte)Math.Round(Math.Max(0, Math.Min(1, x)) * 255);
            }
            var grayscale = settings.ConvertToGrayscale;
            for (var row = 0; row < rows; row++)
                for (var column = 0; column < columns; column++)
                {
                    // Luma weights for R, G and B, with channel 2 as red and channel 0 as blue.
                    // Grey is set before the table, so all three channels then map alike.
                    if (grayscale)
                        data[row, column, 0] = data[row, column, 1] = data[row, column, 2] =
                            (byte)Math.Round(0.299 * data[row, column, 2] + 0.587 * data[row, column, 1] + 0.114 * data[row, column, 0]);
                    for (var channel = 0; channel < 3; channel++)
                        data[row, column, channel] = table[data[row, column, channel]];
                }

            var sharpness = settings.Sharpness / 100.0;
            if (sharpness > 0)
            {
                // Each inner pixel moves away from the mean of its 3x3 block; the border is kept.
                var source = (byte[,,])data.Clone();
                for (var row = 1; row < rows - 1; row++)
                    for (var column = 1; column < columns - 1; column++)
                        for (var channel = 0; channel < 3; channel++)
                        {
                            var sum = 0;
                            for (var dy = -1; dy <= 1; dy++)
                                for (var dx = -1; dx <= 1; dx++)
                                    sum += source[row + dy, column + dx, channel];
                            var value = source[row, column, channel];
                            var sharpened = value + sharpness * (value - sum / 9.0);
                            data[row, column, channel] = (byte)Math.Round(Math.Max(0, Math.Min(255, sharpened)));
                        }
            }

            if (settings.FrameEffect)
            {
                // A pixel whose centre lies farther than the radius from the nearest corner circle's centre is
                // outside the rounded rectangle.
                var radius = settings.RoundedCornerRad;
                var background = settings.RoundedCornerBackground;
                for (var row = 0; row < rows; row++)
                    for (var column = 0; column < columns; column++)
                    {
                        // The pixel centre is clamped into the band [radius, size - radius], so dx
                        // and dy are zero except near a corner. With radius 20, pixel (0,0) gives
                        // dx = dy = -19.5, and 760.5 > 400 paints it. Pixel (10,10) gives -9.5
                        // each and 180.5, so it is kept. A radius of 0 paints nothing.
                        var dx = column + 0.5 - Math.Max(radius, Math.Min(columns - radius, column + 0.5));
                        var dy = row + 0.5 - Math.Max(radius, Math.Min(rows - radius, row + 0.5));
                        if (dx * dx + dy * dy > radius * radius)
                        {
                            // The data holds B, G, R in channels 0, 1, 2, so the colour is written
                            // in that order.
                            data[row, column, 0] = background.B;
                            data[row, column, 1] = background.G;
                            data[row, column, 2] = background.R;
                        }
                    }
            }

            // Resizing runs only with ResizingEnabled; EnlargeEnabled makes it unconditional, and
            // otherwise FillsIn on the current size against ResultSize decides.
            if (settings.ResizingEnabled && (settings.EnlargeEnabled || !image.Size.FillsIn(settings.ResultSize)))
                image = new ImageResizer().Resize(image, settings.ResultSize);

            // A new bitmap on every call; the caller owns it, which is why the window disposes the
            // previous preview.
            return image.ToBitmap();
        }

        public void Dispose()
        {
            // Only the pixel copy is released; the caller's bitmap in Image stays the caller's to
            // dispose.
            cvImage.Dispose();
        }

        /// <summary>
        /// Opens the processing window on the algorithm's test image.
        /// </summary>
        public static void Configure(IImageProcessingAlgorithm algorithm)
        {
            using (var processor = new ImageProcessor(algorithm.TestImage, algorithm))
            using (var form = new ImageProcessorForm(processor, false))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Processes the image; in Manual mode after the window, and not at all when it is closed with anything but OK.
        /// </summary>
        public static ImageProcessorResult InstantProcessImage(Bitmap image, string sourceFile, ImageProcessorMode mode,
            IImageProcessingAlgorithm algorithm, bool isLockedMode)
        {
            // The processor is disposed on every path, including the cancel return, while the
            // caller keeps its bitmap.
            using (var processor = new ImageProcessor(image, algorithm))
            {
                if (mode == ImageProcessorMode.Manual)
                    using (var form = new ImageProcessorForm(processor, isLockedMode))
                    {
                        form.Text += " - " + sourceFile;
                        // The window may have moved CropRectangle, so Process below uses the frame
                        // the user confirmed.
                        if (form.ShowDialog() != DialogResult.OK)
                            return new ImageProcessorResult();
                    }

                return new ImageProcessorResult { Image = processor.Process() };
            }
        }
    }
}
