/*
 * Keeps a GDI+ bitmap locked as 24-bit RGB for the wrapper's lifetime and exposes raw pointers
 * into its pixel buffer. Dispose unlocks it, so no pointer may be used after that, and the caller
 * must run in an unsafe context.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Мозайкер
{
    #region Сервисные классы

    public unsafe class RawBitmap : IDisposable
    {
        private System.Drawing.Bitmap _originBitmap;
        private BitmapData _bitmapData;
        private byte* _begin;

        public RawBitmap(System.Drawing.Bitmap originBitmap)
        {
            this._originBitmap = originBitmap;
            // The pixel format is fixed at 24bpp, so every pixel is 3 bytes whatever the bitmap's
            // own format.
            this._bitmapData = this._originBitmap.LockBits(new Rectangle(0, 0, this._originBitmap.Width, this._originBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            this._begin = (byte*)this._bitmapData.Scan0;
        }

        public void Dispose()
        {
            this._originBitmap.UnlockBits(_bitmapData);
        }

        public byte* Begin
        {
            get
            {
                return this._begin;
            }
        }

        public byte* this[int x, int y]
        {
            get
            {
                // Address of pixel (x, y): with Stride 12, pixel (2, 1) is at Begin + 12 + 6 =
                // Begin + 18.
                return _begin + y * _bitmapData.Stride + x * 3;
            }
        }

        public byte* this[int x, int y, int offset]
        {
            get { return _begin + y * _bitmapData.Stride + x * 3 + offset; }
        }

        public int Stride
        {
            get
            {
                return _bitmapData.Stride;
            }
        }

        public int Width
        {
            get
            {
                return this._bitmapData.Width;
            }
        }

        public int Height
        {
            get
            {
                return this._bitmapData.Height;
            }
        }

        public int GetOffset()
        {
            // Padding bytes at each row's end: a 3-pixel-wide row holds 9 bytes but Stride is 12,
            // giving 3.
            return (this._bitmapData.Stride - (this._bitmapData.Width * 3));
        }

        public System.Drawing.Bitmap OriginBitmap
        {
            get
            {
                return _originBitmap;
            }
        }
    }
    #endregion Сервисные классы
}
