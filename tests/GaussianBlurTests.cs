/*
 * Checks GaussianBlur.ProcessImage on small generated bitmaps. A corner picture must have its
 * edges turned into the same smooth ramp along both axes. A single-colour picture must come back
 * unchanged, and radius 0 must leave the edges sharp. The first test also checks that the source
 * bitmap is left as it was.
 */
using System.Drawing;
using Xunit;

namespace Мозайкер.Tests
{
    public class GaussianBlurTests
    {
        // Black, with the bottom-right quarter white: an edge across each axis.
        private static Bitmap Corner(int size)
        {
            var bmp = new Bitmap(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    bmp.SetPixel(x, y, x < size / 2 || y < size / 2 ? Color.Black : Color.White);
            return bmp;
        }

        // The red channel of eight pixels in a line.
        private static byte[] Ramp(System.Func<int, Color> pixel)
        {
            var ramp = new byte[8];
            for (int i = 0; i < 8; i++)
                ramp[i] = pixel(i).R;
            return ramp;
        }

        [Fact]
        public void SharpEdgesBecomeRampsAlongBothAxesAndTheSourceStaysAsItWas()
        {
            using (var source = Corner(20))
            using (var blurred = new GaussianBlur(3).ProcessImage(source))
            {
                Assert.Equal(source.Size, blurred.Size);
                // The last row crosses the edge along x, the last column along y.
                Assert.Equal(new byte[] { 0, 9, 38, 93, 162, 217, 246, 255 }, Ramp(i => blurred.GetPixel(6 + i, 19)));
                Assert.Equal(new byte[] { 0, 9, 38, 93, 162, 217, 246, 255 }, Ramp(i => blurred.GetPixel(19, 6 + i)));

                Assert.Equal(Color.Black.ToArgb(), source.GetPixel(9, 19).ToArgb());
                Assert.Equal(Color.White.ToArgb(), source.GetPixel(10, 19).ToArgb());
            }
        }

        [Fact]
        public void UniformPictureStaysAsItWas()
        {
            using (var source = new Bitmap(7, 6))
            {
                for (int y = 0; y < 6; y++)
                    for (int x = 0; x < 7; x++)
                        source.SetPixel(x, y, Color.FromArgb(200, 100, 50));

                // The kernel weights sum to 1, so a uniform colour comes back unchanged, even at
                // the borders where edge pixels are repeated.
                using (var blurred = new GaussianBlur(4).ProcessImage(source))
                    for (int y = 0; y < 6; y++)
                        for (int x = 0; x < 7; x++)
                            Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), blurred.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void RadiusZeroLeavesTheEdgesSharp()
        {
            using (var source = Corner(8))
            using (var blurred = new GaussianBlur(0).ProcessImage(source))
                for (int i = 0; i < 8; i++)
                {
                    Assert.Equal(source.GetPixel(i, 7).ToArgb(), blurred.GetPixel(i, 7).ToArgb());
                    Assert.Equal(source.GetPixel(7, i).ToArgb(), blurred.GetPixel(7, i).ToArgb());
                }
        }
    }
}
