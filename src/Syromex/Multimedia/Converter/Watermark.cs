/*
 * Describes a watermark image with alignment, bounds, opacity and a time window, and passes it to
 * unmanaged code through a WatermarkParam. AssignTo first frees earlier buffers. When CheckValid
 * passes, it writes a BITMAPINFOHEADER and a copy of the pixel bytes into CoTaskMem blocks owned
 * by this object and points the param at them. Those pointers stay usable only until the next
 * AssignTo or Dispose, since both free the blocks. When the watermark is not valid, the param is
 * zeroed instead.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// Watermark
    /// </summary>
    public class Watermark : DisposableObject, IWatermark
    {
        public Watermark()
        {
            Bounds = new RECTF();
        }

        /// <summary>
        /// Frees the unmanaged blocks whatever the value of disposing, because the garbage
        /// collector does not reclaim them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            FreeBuffers();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each pointer is reset to zero after it is freed, so repeated calls from AssignTo and
        /// Dispose never free the same block twice.
        /// </summary>
        private void FreeBuffers()
        {
            if (m_lpbi != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_lpbi);
                m_lpbi = IntPtr.Zero;
            }
            if (m_lpBits != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_lpBits);
                m_lpBits = IntPtr.Zero;
            }
        }

        public void AssignTo(ref WatermarkParam param)
        {
            // Releases the blocks from the previous call first, so a param filled earlier no
            // longer points at live memory once this runs.
            FreeBuffers();
            if (CheckValid())
            {
                // Module is set to zero and ID to empty; the image data travels only through the
                // lpbi and lpBits pointers set below.
                param.Module = IntPtr.Zero;
                param.ID = string.Empty;
                param.Align = this.Align;
                param.Opacity = (int)this.Opacity;
                int bitCount = 0;
                System.Drawing.Imaging.PixelFormat pxFormat
                    = (System.Drawing.Imaging.PixelFormat)this.Image.PixelFormat;
                // Maps the image's pixel format to the header's bit count, for example
                // Format24bppRgb gives 24 and Format16bppRgb565 gives 16; any format not listed
                // leaves the count at 0.
                switch (pxFormat)
                {
                    case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                        bitCount = 32;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                        bitCount = 24;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                    case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                    case System.Drawing.Imaging.PixelFormat.Format16bppArgb1555:
                    case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
                        bitCount = 16;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                        bitCount = 8;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format4bppIndexed:
                        bitCount = 4;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
                        bitCount = 1;
                        break;
                }
                BITMAPINFOHEADER header = new BITMAPINFOHEADER(this.Image.Width, this.Image.Height, bitCount);
                
                if (m_lpbi == IntPtr.Zero)
                {
                    // The block is sized to the marshaled header; the header is copied into it and
                    // its address is passed as lpbi.
                    m_lpbi = Marshal.AllocCoTaskMem(Marshal.SizeOf(header) );
                }
                Marshal.StructureToPtr(header, m_lpbi, true);
                param.lpbi = m_lpbi;

                // If the image has no pixel bytes, lpBits in param is left as zero.
                param.lpBits = IntPtr.Zero;
                if (null != this.Image.Bits)
                {
                    if (this.Image.Bits.Length > 0)
                    {
                        // The block is sized by Bits.Length and then filled with the whole Bits
                        // array, starting at index 0.
                        if (m_lpBits == IntPtr.Zero)
                        {
                            m_lpBits = Marshal.AllocCoTaskMem(this.Image.Bits.Length);
                        }
                        Marshal.Copy(this.Image.Bits, 0, m_lpBits, this.Image.Bits.Length);
                        param.lpBits = m_lpBits;
                    }
                }
            }
            else
            {
                // When CheckValid fails, the pointers, opacity, rectangle and alignment are all
                // cleared, so a null Image or an Opacity of 0 gives an empty param.
                param.lpbi = IntPtr.Zero;
                param.lpBits = IntPtr.Zero;
                param.Opacity = 0;
                param.Rect = new tagRECT();
                param.Align = default(WatermarkAlign);
            }

        }

        /// <summary>
        /// check watermark's parameters valid
        /// </summary>
        public bool CheckValid()
        {
            // Opacity must be strictly positive, so 0 or a negative value marks the watermark
            // invalid even when the image itself is usable.
            return (null != this.Image && this.Image.Width > 0 && this.Image.Height > 0 
                && Opacity > 0);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IMarshalBitmapData m_Image;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WatermarkAlign m_Align;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RECTF m_Bounds;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Opacity;

        /// <summary>
        /// Unmanaged CoTaskMem blocks for the header and the pixel bytes, owned by this object;
        /// zero means no block is allocated.
        /// </summary>
        private IntPtr m_lpbi = IntPtr.Zero;
        private IntPtr m_lpBits = IntPtr.Zero;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 m_StartTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 m_Duration;
        /// <summary>
        /// watermark image
        /// </summary>
        public IMarshalBitmapData Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }
        /// <summary>
        /// watermark align
        /// </summary>
        public WatermarkAlign Align
        {
            get { return m_Align; }
            set { m_Align = value; }
        }
        /// <summary>
        /// watermark bounds
        /// </summary>
        public RECTF Bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }
        /// <summary>
        /// watermark opacity
        /// </summary>
        public Int32 Opacity
        {
            get { return m_Opacity; }
            set { m_Opacity = value; }
        }
        public Int64 StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }
        public Int64 Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }
    }
}
