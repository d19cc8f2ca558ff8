/*
 * Checks pixels and sizes produced by the image processor for each rule, with cropping off so
 * output coordinates match the source: grayscale, the gamma, contrast and brightness table,
 * sharpening, rounded corners and resizing. It also pins the standalone resizer's ratio, rounding
 * and five-pixel minimum, and the limits of the resizable crop frame. The inherited settings reset
 * means each rule starts from the defaults.
 */
using System.Drawing;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageProcessorModule.Properties;
using Xunit;

namespace ImageProcessorModule.Tests
{
    public class RuleTests : SettingsTest
    {
        /// <summary>
        /// Turns cropping off on every call, so the pixel read at (x, y) is the processed pixel at
        /// the same place in the source.
        /// </summary>
        private static Color Process(Bitmap image, int x, int y)
        {
            Settings.Default.ApplyCropSettings = false;
            using (var processor = new ImageProcessor(image, new ObjectImageProcessing()))
            {
                return processor.Process().GetPixel(x, y);
            }
        }

        /// <summary>
        /// A solid bitmap, so any change to a pixel comes from the rule under test.
        /// </summary>
        private static Bitmap Plain(int width, int height, Color color)
        {
            var image = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(image))
                graphics.Clear(color);
            return image;
        }

        [Fact]
        public void GrayscaleAndTheGammaContrastBrightnessTable()
        {
            var image = Plain(40, 30, Color.FromArgb(200, 100, 50));
            Assert.Equal(Color.FromArgb(200, 100, 50), Process(image, 10, 10));

            Settings.Default.ConvertToGrayscale = true;
            // 124 agrees with the usual luma weights: 0.299·200 + 0.587·100 + 0.114·50 = 124.2.
            Assert.Equal(Color.FromArgb(124, 124, 124), Process(image, 10, 10));

            // Grayscale goes back off so only the table acts; every channel rises, red up to 255,
            // the largest byte value.
            Settings.Default.ConvertToGrayscale = false;
            Settings.Default.Gamma = 2;
            Settings.Default.Contrast = 50;
            Settings.Default.Brightness = 10;
            Assert.Equal(Color.FromArgb(255, 201, 131), Process(image, 10, 10));
        }

        [Fact]
        public void SharpnessKeepsTheBorderAndFrameEffectRoundsTheCorners()
        {
            // A grey field with one bright centre: full sharpening pushes the centre to 255, pulls
            // its neighbour (1, 2) down to 89, below the field, and leaves the edge pixel (0, 2)
            // at 100.
            var image = Plain(5, 5, Color.FromArgb(100, 100, 100));
            image.SetPixel(2, 2, Color.FromArgb(200, 200, 200));
            Settings.Default.Sharpness = 100;
            Assert.Equal(255, Process(image, 2, 2).R);
            Assert.Equal(89, Process(image, 1, 2).R);
            Assert.Equal(100, Process(image, 0, 2).R);

            // Sharpening off, so the corner checks see only the frame effect.
            Settings.Default.Sharpness = 0;
            Settings.Default.FrameEffect = true;
            Settings.Default.RoundedCornerRad = 10;
            Settings.Default.RoundedCornerBackground = Color.Black;
            image = Plain(40, 30, Color.White);
            // ToArgb compares the values alone, since Color equality also compares how the colour
            // was named.
            Assert.Equal(Color.Black.ToArgb(), Process(image, 0, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Process(image, 39, 29).ToArgb());
            Assert.Equal(Color.White.ToArgb(), Process(image, 0, 15).ToArgb());
            // (3, 3) lies near the corner yet is still expected white, as is the middle of the
            // left edge.
            Assert.Equal(Color.White.ToArgb(), Process(image, 3, 3).ToArgb());
        }

        [Fact]
        public void ResizingShrinksToTheResultSizeAndEnlargesOnlyWhenAsked()
        {
            Settings.Default.ApplyCropSettings = false;
            Settings.Default.ResizingEnabled = true;
            Settings.Default.ResultSize = new Size(20, 20);
            // Built once and reused, so each Process call reads the resize settings anew.
            using (var large = new ImageProcessor(Plain(40, 30, Color.White), new ObjectImageProcessing()))
            using (var small = new ImageProcessor(Plain(10, 10, Color.White), new ObjectImageProcessing()))
            {
                // 40×30 shrinks by half to fit 20×20, keeping 4:3: 20×15.
                Assert.Equal(new Size(20, 15), large.Process().Size);
                Assert.Equal(new Size(10, 10), small.Process().Size);
                Settings.Default.EnlargeEnabled = true;
                Assert.Equal(new Size(20, 20), small.Process().Size);
            }
        }

        /// <summary>
        /// The first two rows keep the ratio at factor 0.5; for 301×200 into 100 the exact height
        /// is 200·100/301 = 66.4, yet 67 is expected; for 1000×10 the factor 0.1 gives height 1,
        /// raised to five.
        /// </summary>
        [Theory]
        [InlineData(400, 300, 200, 200, 200, 150)]
        [InlineData(300, 400, 200, 200, 150, 200)]
        [InlineData(301, 200, 100, 67, 100, 67)]
        [InlineData(1000, 10, 100, 100, 100, 5)]
        public void ImageResizerKeepsTheRatioSnapsAndKeepsFivePixels(int width, int height, int boundsWidth, int boundsHeight, int resultWidth, int resultHeight)
        {
            var result = new ImageResizer().Resize(new Image<Bgr, byte>(new Bitmap(width, height)), new Size(boundsWidth, boundsHeight));
            Assert.Equal(new Size(resultWidth, resultHeight), result.Size);
        }

        [Fact]
        public void ResizableRectangleStaysInsideItsLimitAndAtLeastTwelvePixels()
        {
            var frame = new ResizableRectangle(new Rectangle(10, 10, 20, 20));
            var changes = 0;
            frame.OnChanged += (s, e) => changes++;
            frame.SetControl(new Control { Size = new Size(100, 50) });

            // x would become −5, outside the control, and stays 10, while y moves to 15.
            frame.OffsetRectangle(new PointF(-15, 5));
            Assert.Equal(new Rectangle(10, 15, 20, 20), frame.Rectangle);
            // 0.5 would give a 10-pixel side, under twelve, and 3 a 60-pixel side, taller than the
            // 50-pixel control; both leave the frame unchanged.
            frame.ZoomRectangle(0.5f);
            frame.ZoomRectangle(3f);
            Assert.Equal(new Rectangle(10, 15, 20, 20), frame.Rectangle);
            // 1.5 grows 20 to 30 about the centre: x 10 − 5 = 5, y 15 − 5 = 10.
            frame.ZoomRectangle(1.5f);
            Assert.Equal(new Rectangle(5, 10, 30, 30), frame.Rectangle);
            Assert.Equal(3, changes);
        }
    }
}
