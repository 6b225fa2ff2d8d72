using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.MediaInfo
{
    /// <summary>
    /// Reads a media file's information (its programs and streams) from a named source, through
    /// the engine's decode manager (MediaDecodeManager).
    /// </summary>
    public interface IRemoteMediaInfo
    {
        IMediaFileInfo GetMediaInfo(string fileName, IComStreamSource source, FILE_TYPE fileType = FILE_TYPE.FILE_TYPE_UNKNOW, DEC_MODEL decodeModel = DEC_MODEL.AUTO);

        /// <summary>
        /// A frame of the video at pickTime seconds, fitted within width x height; null when the
        /// source has no video.
        /// </summary>
        IMarshalBitmapData GetThumbnail(string fileName, IComStreamSource source, int width, int height, DEC_MODEL decodeModel, ref double pickTime);
    }

    public static class RemoteMediaInfoHelper
    {
        public static IRemoteMediaInfo CreateInstance()
        {
            return new RemoteMediaInfo();
        }

        private class RemoteMediaInfo : IRemoteMediaInfo
        {
            /// <summary>
            /// Null when the decode manager finds no media in the source.
            /// </summary>
            public IMediaFileInfo GetMediaInfo(string fileName, IComStreamSource source, FILE_TYPE fileType, DEC_MODEL decodeModel)
            {
                IMediaInfo mediaInfo = MediaDecodeManager.GetMediaInfo(fileName, source, fileType, decodeModel);
                return mediaInfo != null ? new MediaFileInfo(mediaInfo, fileName) : null;
            }

            public IMarshalBitmapData GetThumbnail(string fileName, IComStreamSource source, int width, int height, DEC_MODEL decodeModel, ref double pickTime)
            {
                IMarshalBitmapData frame = MediaDecodeManager.GetThumbnail(fileName, source, null, decodeModel, pickTime, true);
                if (frame == null || (frame.Width <= width && frame.Height <= height))
                    return frame;
                double scale = Math.Min((double)width / frame.Width, (double)height / frame.Height);
                using (Bitmap image = MarshalBitmapData.ToBitmap(frame))
                using (Bitmap fitted = new Bitmap(image, Math.Max(1, (int)(frame.Width * scale)), Math.Max(1, (int)(frame.Height * scale))))
                {
                    BitmapData locked = fitted.LockBits(new Rectangle(0, 0, fitted.Width, fitted.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    try
                    {
                        MarshalBitmapData data = new MarshalBitmapData();
                        data.Width = fitted.Width;
                        data.Height = fitted.Height;
                        data.Stride = Math.Abs(locked.Stride);
                        data.PixelFormat = (int)PixelFormat.Format32bppRgb;
                        data.Bits = new byte[data.Stride * data.Height];
                        Marshal.Copy(locked.Scan0, data.Bits, 0, data.Bits.Length);
                        return data;
                    }
                    finally
                    {
                        fitted.UnlockBits(locked);
                    }
                }
            }
        }
    }
}
