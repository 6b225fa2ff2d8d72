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
    }
}
