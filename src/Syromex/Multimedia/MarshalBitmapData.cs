using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// A bitmap's pixels and layout in managed memory, so it can cross a COM boundary by value.
    /// </summary>
    public class MarshalBitmapData : IMarshalBitmapData
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Stride { get; set; }
        /// <summary>
        /// A System.Drawing.Imaging.PixelFormat value.
        /// </summary>
        public int PixelFormat { get; set; }
        public int Reserved { get; set; }
        public byte[] Bits { get; set; }

        /// <summary>
        /// Copies a native device-independent bitmap: rows padded to 4 bytes, 32 or 24 bits a pixel.
        /// Returns null for a null image.
        /// </summary>
        public static MarshalBitmapData FromDibImage(IDibImage dib)
        {
            if (dib == null)
                return null;
            MarshalBitmapData data = new MarshalBitmapData();
            data.Width = dib.GetWidth();
            data.Height = dib.GetHeight();
            int bitCount = dib.GetBitCount();
            data.PixelFormat = (int)(bitCount == 32 ? System.Drawing.Imaging.PixelFormat.Format32bppRgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            data.Stride = (data.Width * bitCount + 31) / 32 * 4;
            data.Bits = new byte[data.Stride * data.Height];
            Marshal.Copy(dib.GetBits(), data.Bits, 0, data.Bits.Length);
            return data;
        }

        /// <summary>
        /// A bitmap holding a copy of the data's pixels. Returns null for null data.
        /// </summary>
        public static System.Drawing.Bitmap ToBitmap(IMarshalBitmapData data)
        {
            if (data == null)
                return null;
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(data.Width, data.Height, (System.Drawing.Imaging.PixelFormat)data.PixelFormat);
            BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, data.Width, data.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                int rowBytes = Math.Min(data.Stride, Math.Abs(locked.Stride));
                for (int y = 0; y < data.Height; y++)
                    Marshal.Copy(data.Bits, y * data.Stride, locked.Scan0 + y * locked.Stride, rowBytes);
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return bitmap;
        }
    }
}
