/*
 * Reduces a photo to one average colour. CalculateColorIndexOfCroppedPhoto scales the source so it
 * fully covers the target size, centre-crops it into a new bitmap and passes that bitmap to
 * CalculateColorIndexOfRectInPhoto. That method locks the pixels, copies them into a byte array
 * and averages the red, green and blue bytes over a rectangle.
 */
using System;
using System.Drawing;
using System.Windows;

namespace Мозайкер
{
    public static class ImageService
    {

        public static System.Windows.Media.Color CalculateColorIndexOfCroppedPhoto(Bitmap srcBmp, System.Windows.Size proportionalSize)
        {
            Bitmap srcPict = new Bitmap((int)proportionalSize.Width, (int)proportionalSize.Height);
            Graphics g = Graphics.FromImage(srcPict);

            // Taking the smaller ratio makes the scaled image cover the target on both axes;
            // 400x200 into 100x100 gives ratios 4 and 2, so scaling is 2 and the image becomes
            // 200x100.
            float scaling = (float)Math.Min((srcBmp.Width + 0f) / (proportionalSize.Width + 0d), (srcBmp.Height + 0f) / (proportionalSize.Height + 0d));

            int newWidth = (int)Math.Round(srcBmp.Width / scaling);
            int newHeight = (int)Math.Round(srcBmp.Height / scaling);

            // Half the overflow on each axis, 50 and 0 in that example, is drawn off-canvas to the
            // left and top, which centres the crop.
            int x_s = (int)Math.Round((newWidth - srcPict.Width) / 2f);
            int y_s = (int)Math.Round((newHeight - srcPict.Height) / 2f);

            g.DrawImage(srcBmp
                        , new Rectangle(-x_s, -y_s
                            , newWidth
                            , newHeight));
            g.Dispose();

            System.Windows.Media.Color clr = CalculateColorIndexOfRectInPhoto(srcPict, new Rect(0, 0, (int)proportionalSize.Width, (int)proportionalSize.Height));
            srcPict.Dispose();
            return clr;
        }

        public static System.Windows.Media.Color CalculateColorIndexOfRectInPhoto(Bitmap srcPict, Rect rct)
            {
            System.Drawing.Imaging.BitmapData bitmapData = srcPict.LockBits(new Rectangle(0, 0, srcPict.Width, srcPict.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, srcPict.PixelFormat);
            
            // True when the pixel format has the Alpha flag, which selects four bytes per pixel
            // instead of three.
            bool isAlpha = srcPict.PixelFormat == (srcPict.PixelFormat | System.Drawing.Imaging.PixelFormat.Alpha);

            int cChannels = 3;
            if (isAlpha) cChannels = 4;  
 
            int height = srcPict.Height;
            int numBytes = Math.Abs(bitmapData.Stride) * height; 
            byte[] argbValues = new byte[numBytes];
            
            IntPtr srcScan0 = bitmapData.Scan0;

            // Copy the RGB values into the array. 
            System.Runtime.InteropServices.Marshal.Copy(srcScan0, argbValues, 0, argbValues.Length); 
            int i, x, sumR = 0, sumG = 0, sumB = 0;
            
            for (i = (int)rct.Y; i < rct.Bottom; i++)
            {
                for (x = (int)rct.X; x < rct.Right; x++)
                {
                    try
                    {
                    // Rows are addressed by Stride, which includes any row padding, so offsets
                    // stay correct for any width.
                    int pt = i * bitmapData.Stride + x * cChannels;

                    // Bytes are read in memory order B, G, R.
                    sumB += argbValues[pt];
                    sumG += argbValues[pt + 1];
                    sumR += argbValues[pt + 2];
                    }
                    catch { }
                }
            }

            // The divisor is the full rectangle area, including any pixels skipped by the catch
            // above.
            int count = (int)(rct.Width * rct.Height);

            byte avgR = (byte)Math.Round((sumR + 0f) / (count + 0f));
            byte avgG = (byte)Math.Round((sumG + 0f) / (count + 0f));
            byte avgB = (byte)Math.Round((sumB + 0f) / (count + 0f));

            System.Runtime.InteropServices.Marshal.Copy(argbValues, 0, srcScan0, argbValues.Length);

            srcPict.UnlockBits(bitmapData);

            return new System.Windows.Media.Color { R = avgR, G = avgG, B = avgB };
        }
        }
}
