/*
 * Produces a preview bitmap for a media file by decoding video frames through a MediaDecoder that
 * it owns and disposes. FindThumbnail seeks through the stream, scores each decoded frame by how
 * many luma levels its Y plane uses, and rejects low-variety frames. Among up to three accepted
 * candidates it keeps the richest one, then shrinks it to the requested size. Frame conversion
 * runs the Y, U and V planes through ThumbnailExtractor.Convert into a 24-bit bitmap. Decoder
 * creation failures are only traced, so later calls return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using Syromex.COM;


namespace Syromex.Multimedia
{
    public class VideoThumbnail : DisposableObject
    {

        /// <summary>
        /// Stays null if the MediaDecoder constructor threw. Every public extraction method checks
        /// for this and returns null.
        /// </summary>
        MediaDecoder m_mediaDecoder;
        /// <summary>
        /// Upper bound for returned bitmaps. Smaller frames are returned at their own size and are
        /// never enlarged.
        /// </summary>
        Size m_thumbSize;

        /// <summary>
        /// construct a video thumbnail using video and audio media decoder.
        /// </summary>
        public VideoThumbnail(String fileName, Size thumbSize, DEC_MODEL decModel, DecParam videoDecParam, DecParam audioDecParam)
        {
           
            m_thumbSize = thumbSize;
            // Errors are written to Trace and swallowed, so a bad file still yields an object
            // whose thumbnail calls return null.
            try
            {
                m_mediaDecoder = new MediaDecoder(fileName, FILE_TYPE.MEDIA_FILE, videoDecParam, audioDecParam, decModel);
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
        }
        /// <summary>
        /// construct a video thumbnail using video and audio media decoder.
        /// </summary>
        public VideoThumbnail(String fileName, IComStreamSource source, Size thumbSize, DEC_MODEL decModel, DecParam videoDecParam, DecParam audioDecParam)
        {
            m_thumbSize = thumbSize;
            try
            {
                m_mediaDecoder = new MediaDecoder(fileName, source, FILE_TYPE.MEDIA_FILE, videoDecParam, audioDecParam, decModel);
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
        }
        /// <summary>
        /// construct a video thumbnail using video decoder only.
        /// </summary>
        public VideoThumbnail(String fileName, Size thumbSize, DEC_MODEL decModel)
            : this(fileName, thumbSize, decModel, null, null)
        {

        }

        /// <summary>
        /// Only a managed dispose releases the decoder. Nulling the field makes later thumbnail
        /// calls return null rather than touching a disposed decoder.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_mediaDecoder != null)
            {
                m_mediaDecoder.Dispose();
                m_mediaDecoder = null;
            }

            base.Dispose(disposing);
        }



        public MediaDecoder Decoder
        {
            get { return m_mediaDecoder; }
        }

        /// <summary>
        /// Starts the search at time 0 and discards the position that the search ends on.
        /// </summary>
        public Bitmap FindThumbnail()
        {
            double time = 0;
            return FindThumbnail(ref time);
        }

        /// <summary>
        /// On return, time holds the last position the scan decoded from. That is not necessarily
        /// the position of the returned frame, because the best of the collected candidates is
        /// chosen afterwards.
        /// </summary>
        public Bitmap FindThumbnail(ref double time)
        {
            if (m_mediaDecoder == null) return null;
            Bitmap bitmap = null;
            // Candidates are keyed by their luma level count, so the last entry is always the
            // frame with the most levels. A frame whose count is already present is not added.
            SortedList<int, Bitmap> bitmapLst = new SortedList<int, Bitmap>(3);
            try
            {
                IMediaStream vs = m_mediaDecoder.VideoStream;
                if (vs != null)
                {
                    // The initial seek is made with false as the second argument, and later seeks
                    // pass true. The returned value replaces time as the actual position reached.
                    time = vs.Seek(time, false);

                    while (true)//is there sample in the video stream 
                    {
                        IWSSample sample = (IWSSample)Marshal.GetTypedObjectForIUnknown(vs.GetSampleEx(), typeof(IWSSample));
                        IntPtr ptrMediaframe = sample.GetMediaFrame();
                        MEDIA_FRAME frame = (MEDIA_FRAME)Marshal.PtrToStructure(ptrMediaframe, typeof(MEDIA_FRAME));
                        if (frame != null)
                        {
                            int nlevsCount;
                            bitmap = ExtractThumbnailFromVideoFrame(frame, out nlevsCount);

                            // A null bitmap means the frame used fewer than 60 luma levels, so the
                            // scan moves 2 seconds ahead and tries again. For example, 0.0 gives
                            // 2.0, then 4.0.
                            if (bitmap == null)
                            {
                                //move forward clip's content then extrac thumbnail 
                                double d = time + 2.0; //to find a bitmap avoid the video is gray 
                                double t2 = vs.Seek(d, true);

                                //can not move forward 




                                if (Math.Abs(t2 - time) <= 0.1)
                                {
                                    // The seek landed within 0.1 seconds of the current position,
                                    // which is treated as the end of the stream. Any candidates
                                    // already collected are still used.
                                    break;
                                }
                                else
                                {
                                    time = t2;
                                    continue;
                                }
                            }
                            else
                            {

                                if (!bitmapLst.ContainsKey(nlevsCount))
                                {
                                    bitmapLst.Add(nlevsCount, bitmap);
                                }
                                // The scan stops after three distinct candidates. Otherwise it
                                // jumps 10 seconds ahead. For example, frames at 2, 12 and 22 with
                                // level counts 70, 140 and 95 end with the 140-level frame chosen.
                                if (bitmapLst.Count >= 3)
                                {
                                    break;
                                }
                                else
                                {
                                    double newTimePoint = time + (10.0); //take a frame by 10 second

                                    double t2 = vs.Seek(newTimePoint, true);  //decode forward clip contents
                                    // This check uses a strict comparison (less than 0.1), whereas
                                    // the rejected-frame branch uses 0.1 or less.
                                    if (Math.Abs(t2 - time) < 0.1)
                                    {
                                        //can not move forward
                                        break;
                                    }
                                    else
                                    {
                                        time = t2;
                                        continue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    Marshal.ReleaseComObject(vs);
                }

                if (bitmapLst.Count > 0)
                {
                    // SortedList orders keys ascending, so the final index holds the highest level
                    // count.
                    bitmap = bitmapLst.Values[bitmapLst.Count - 1];
                }

                if (bitmap != null)
                {
                    return SizeihBitmapByThumbSize(bitmap);
                }
                else
                {
                    return null;
                }


            }
            catch (Exception e)
            {
                // Any exception during decoding or conversion is traced and reported to the caller
                // as a null result.
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Scales the bitmap by the smaller of the two width and height ratios, which keeps its
        /// aspect ratio. For example, 1920x1080 into 160x120 uses min(0.083, 0.111), giving 160x90.
        /// The source bitmap is disposed when a new one is made.
        /// </summary>
        private Bitmap SizeihBitmapByThumbSize(Bitmap bitmap)
        {
            // The bitmap is resized only if it exceeds the bound in at least one dimension.
            // Otherwise the same instance is returned unchanged.
            if (bitmap.Width > this.m_thumbSize.Width || bitmap.Height > this.m_thumbSize.Height)
            {
                Size bitmapSize = bitmap.Size;
                Rectangle drawRect = Rectangle.Empty;
                float scale = Math.Min((float)this.m_thumbSize.Width / (float)bitmapSize.Width, (float)this.m_thumbSize.Height / (float)bitmapSize.Height);
                drawRect.Width = (int)(bitmapSize.Width * scale);
                drawRect.Height = (int)(bitmapSize.Height * scale);
                drawRect.X = 0;
                drawRect.Y = 0;

                Bitmap newbmp = new Bitmap(drawRect.Width, drawRect.Height);
                Graphics newgpx = Graphics.FromImage(newbmp);
                newgpx.Clear(Color.Black);
                newgpx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                newgpx.DrawImage(bitmap, drawRect);
                newgpx.Dispose();
                bitmap.Dispose();
                return newbmp;
            }
            return bitmap;
        }

        /// <summary>
        /// Decodes the single frame at time, with no retries or search. It returns null either when
        /// the frame has fewer than 60 luma levels or when there is no decoder. nlevsCount reports
        /// the frame's level count whenever a frame was scored, even if the bitmap came back null.
        /// </summary>
        public Bitmap ExtractThumbnail(double time, out int nlevsCount)
        {
            nlevsCount = 0;
            if (m_mediaDecoder == null) return null;
            Bitmap bitmap = null;
            IMediaStream vs = m_mediaDecoder.VideoStream;
            if (vs != null)
            {
                vs.Seek(time, true);
                IWSSample sample = (IWSSample)Marshal.GetTypedObjectForIUnknown(vs.GetSampleEx(), typeof(IWSSample));
                IntPtr ptrMediaframe = sample.GetMediaFrame();
                MEDIA_FRAME frame = (MEDIA_FRAME)Marshal.PtrToStructure(ptrMediaframe, typeof(MEDIA_FRAME));
                if (frame != null)
                {
                    bitmap = ExtractThumbnailFromVideoFrame(frame, out nlevsCount);
                }

                Marshal.ReleaseComObject(vs);
            }
            return bitmap;
        }

        /// <summary>
        /// Builds a 256-bin histogram of the Y plane, counts the levels holding more than 10
        /// samples, and converts the frame only when at least 60 levels qualify. A uniformly black
        /// or gray frame therefore yields null.
        /// </summary>
        private unsafe Bitmap ExtractThumbnailFromVideoFrame(MEDIA_FRAME frame, out int nlevsCount)
        {
            int[] histogram = new int[256];

            byte* pY = (byte*)frame.data.VideoFrame.yuvimage.y;

            // The inner loop walks y_pitch bytes per row, not width, so any bytes past the visible
            // width are included in the histogram.
            for (int i = 0; i < frame.data.VideoFrame.yuvimage.height; i++)
            {
                for (int j = 0; j < frame.data.VideoFrame.yuvimage.y_pitch; j++)
                {
                    int v = *pY;
                    pY++;
                    histogram[v]++;
                }
            }

            nlevsCount = 0;
            int pixelCount = 0;
            int m_minLevelCount = 10;

            for (int i = 0; i < 256; i++)
            {
                if (histogram[i] > m_minLevelCount)
                {
                    nlevsCount = nlevsCount + 1;
                    pixelCount += histogram[i];
                }
            }
            if (nlevsCount >= 60)
            {
                return ExtractVideoThumbnail(frame);
            }
            else
            {
                return null;
            }
        }

        private Bitmap ExtractVideoThumbnail(MEDIA_FRAME frame)
        {
            return ExtractVideoThumbnail(frame.data.VideoFrame.yuvimage);
        }

        /// <summary>
        /// Converts the planar YUV image into a new 24bpp bitmap. The U and V planes share one
        /// pitch, u_pitch.
        /// </summary>
        private unsafe Bitmap ExtractVideoThumbnail(YUVImage yuvimage)
        {
            int width = yuvimage.width;
            int height = yuvimage.height;

            Bitmap outBmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);


            // Locking gives Convert2Rgb a raw pointer to the pixel rows, with dataOut.Stride as
            // the row step.
            BitmapData dataOut = outBmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            bool success = false;
            try
            {
                ThumbnailExtractor.Convert.Convert2Rgb((byte*)(IntPtr)yuvimage.y, yuvimage.y_pitch,
                                                                    (byte*)(IntPtr)yuvimage.u, (byte*)(IntPtr)yuvimage.v, yuvimage.u_pitch,
                                                                    (byte*)(IntPtr)dataOut.Scan0, width, height, dataOut.Stride);
                success = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
            }
            finally
            {
                // The unlock runs in finally so the bitmap is unlocked even if conversion throws.
                // It must happen before the bitmap is disposed or returned.
                outBmp.UnlockBits(dataOut);
            }

            // A failed conversion disposes the partially filled bitmap and returns null instead of
            // a garbage image.
            if (!success)
            {
                outBmp.Dispose();
                outBmp = null;
            }

            return outBmp;
        }
        
        
    }
}
