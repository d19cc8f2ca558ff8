// Stand-in for Emgu CV's image: three channels of bytes, B, G, R, indexed [row, column, channel].
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> : IDisposable
    {
        public Image(Bitmap bitmap)
        {
            Data = new byte[bitmap.Height, bitmap.Width, 3];
            var bits = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var pixels = new int[bits.Stride / 4 * bits.Height];
            Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(bits);
            for (var row = 0; row < Height; row++)
                for (var column = 0; column < Width; column++)
                    for (var channel = 0; channel < 3; channel++)
                        Data[row, column, channel] = (byte)(pixels[row * bits.Stride / 4 + column] >> (8 * channel));
        }

        private Image(byte[,,] data)
        {
            Data = data;
        }

        public byte[,,] Data { get; private set; }

        public int Width
        {
            get { return Data.GetLength(1); }
        }

        public int Height
        {
            get { return Data.GetLength(0); }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public Image<TColor, TDepth> Copy(Rectangle rect)
        {
            var data = new byte[rect.Height, rect.Width, 3];
            for (var row = 0; row < rect.Height; row++)
                Buffer.BlockCopy(Data, ((rect.Y + row) * Width + rect.X) * 3, data, row * rect.Width * 3, rect.Width * 3);
            return new Image<TColor, TDepth>(data);
        }

        // Bilinear: each target pixel centre is mapped into the source and blends its four nearest pixels.
        public Image<TColor, TDepth> Resize(int width, int height, INTER interpolation)
        {
            var data = new byte[height, width, 3];
            for (var row = 0; row < height; row++)
            {
                var y = Math.Min(Math.Max((row + 0.5) * Height / height - 0.5, 0), Height - 1);
                var y0 = (int)y;
                var y1 = Math.Min(y0 + 1, Height - 1);
                for (var column = 0; column < width; column++)
                {
                    var x = Math.Min(Math.Max((column + 0.5) * Width / width - 0.5, 0), Width - 1);
                    var x0 = (int)x;
                    var x1 = Math.Min(x0 + 1, Width - 1);
                    for (var channel = 0; channel < 3; channel++)
                    {
                        var top = Data[y0, x0, channel] + (Data[y0, x1, channel] - Data[y0, x0, channel]) * (x - x0);
                        var bottom = Data[y1, x0, channel] + (Data[y1, x1, channel] - Data[y1, x0, channel]) * (x - x0);
                        data[row, column, channel] = (byte)Math.Round(top + (bottom - top) * (y - y0));
                    }
                }
            }
            return new Image<TColor, TDepth>(data);
        }

        public Bitmap ToBitmap()
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            var bits = bitmap.LockBits(new Rectangle(Point.Empty, Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            var pixels = new int[bits.Stride / 4 * Height];
            for (var row = 0; row < Height; row++)
                for (var column = 0; column < Width; column++)
                    pixels[row * bits.Stride / 4 + column] = unchecked((int)0xFF000000)
                        | Data[row, column, 2] << 16 | Data[row, column, 1] << 8 | Data[row, column, 0];
            Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Emgu CV's Image releases the pixel memory it
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
