using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace ImageProcessorModule
{
    /// <summary>
    /// Finds an object that stands out from a plain background.
    /// </summary>
    public static class BoundingBox
    {
        /// <summary>
        /// The background is the mean colour of the outermost rows and columns. Returns the smallest rectangle
        /// holding every pixel that differs from it by more than 32 in some channel, Rectangle.Empty when
        /// there is none.
        /// </summary>
        public static Rectangle FindObject(Image<Bgr, byte> image)
        {
            var data = image.Data;
            var background = new double[3];
            var count = 0;
            for (var row = 0; row < image.Height; row++)
                for (var column = 0; column < image.Width; column++)
                    if (row == 0 || column == 0 || row == image.Height - 1 || column == image.Width - 1)
                    {
                        count++;
                        for (var channel = 0; channel < 3; channel++)
                            background[channel] += data[row, column, channel];
                    }

            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (var row = 0; row < image.Height; row++)
                for (var column = 0; column < image.Width; column++)
                    for (var channel = 0; channel < 3; channel++)
                        if (Math.Abs(data[row, column, channel] - background[channel] / count) > 32)
                        {
                            left = Math.Min(left, column);
                            top = Math.Min(top, row);
                            right = Math.Max(right, column);
                            bottom = Math.Max(bottom, row);
                        }

            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }
    }
}
