using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Мозайкер
{
    /// <summary>
    /// Blurs a bitmap with a normalised Gaussian kernel of the given radius, applied as a
    /// horizontal pass and then a vertical pass. Pixels beyond the edges repeat the edge pixel.
    /// </summary>
    public class GaussianBlur
    {
        private readonly int _radius;
        private readonly double[] _kernel;

        public GaussianBlur(int radius)
        {
            _radius = radius;
            // Sigma is half the radius, so the outermost weight is e^-2 of the central one. A
            // radius of 0 gives the kernel { 1 }, which leaves the picture as it was.
            double sigma = Math.Max(radius, 1) / 2.0;
            _kernel = new double[2 * radius + 1];
            double sum = 0;
            for (int i = -radius; i <= radius; i++)
            {
                _kernel[i + radius] = Math.Exp(-i * i / (2 * sigma * sigma));
                sum += _kernel[i + radius];
            }
            for (int i = 0; i < _kernel.Length; i++)
                _kernel[i] /= sum;
        }

        /// <summary>
        /// Returns a new blurred bitmap of the same size; the source is only read.
        /// </summary>
        public unsafe Bitmap ProcessImage(Bitmap sourceImage)
        {
            Bitmap result = new Bitmap(sourceImage);
            using (RawBitmap raw = new RawBitmap(result))
            {
                int width = raw.Width;
                int height = raw.Height;
                double[] pixels = new double[width * height * 3];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        for (int c = 0; c < 3; c++)
                            pixels[(y * width + x) * 3 + c] = *raw[x, y, c];

                double[] blurred = Convolve(Convolve(pixels, width, height, 1, 0), width, height, 0, 1);

                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        for (int c = 0; c < 3; c++)
                            *raw[x, y, c] = (byte)Math.Round(blurred[(y * width + x) * 3 + c]);
            }
            return result;
        }

        /// <summary>
        /// One pass of the kernel along (dx, dy): (1, 0) is horizontal, (0, 1) vertical.
        /// </summary>
        private double[] Convolve(double[] pixels, int width, int height, int dx, int dy)
        {
            double[] output = new double[pixels.Length];
            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    for (int k = -_radius; k <= _radius; k++)
                    {
                        int sx = Math.Min(Math.Max(x + k * dx, 0), width - 1);
                        int sy = Math.Min(Math.Max(y + k * dy, 0), height - 1);
                        double weight = _kernel[k + _radius];
                        for (int c = 0; c < 3; c++)
                            output[(y * width + x) * 3 + c] += weight * pixels[(sy * width + sx) * 3 + c];
                    }
                }
            });
            return output;
        }
    }
}
