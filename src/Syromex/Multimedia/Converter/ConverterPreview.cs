/*
 * Gives a converter preview frames from a video source, but only while reads are allowed. Init
 * wraps the source in a VideoPreview that this object owns and disposes, and GetImage reads one
 * frame and converts it to bitmap data. EnterSafe opens a window for reads; LeaveSafe closes it
 * and spins until any read in progress has ended, with m_Lock and two volatile flags coordinating
 * the threads.
 */
using System;
using System.Threading;
using Syromex.Multimedia.Interfaces;
using Syromex.Multimedia;

namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// ConverterPreview class
    /// </summary>
    /// 
    public class ConverterPreview : DisposableObject, IConverterPreview
    {
        private VideoPreview m_VideoPreview;
        /// <summary>
        /// Set between EnterSafe and LeaveSafe; GetImage starts a frame read only while it is set.
        /// </summary>
        private volatile bool m_Save;
        /// <summary>
        /// Set while GetImage is inside a frame read; LeaveSafe polls it.
        /// </summary>
        private volatile bool m_bGetting;
        private readonly object m_Lock = new object();

        public ConverterPreview()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (null != m_VideoPreview)
            {
                m_VideoPreview.Dispose();
                m_VideoPreview = null;
            }
            base.Dispose(disposing);
        }

        public void EnterSafe()
        {
            m_Save = true;
        }

        /// <summary>
        /// Blocks further reads and waits until any GetImage that is still reading a frame has
        /// finished. Once this returns, no new frame read will start.
        /// </summary>
        public void LeaveSafe()
        {
            // The flag is cleared under the same lock GetImage uses to test it, so a reader either
            // sees false and skips the read, or has already set m_bGetting, which the loop below
            // then waits out.
            lock (m_Lock)
            {
                m_Save = false;
            }
            while (m_bGetting)
            {
                Thread.Sleep(1);
            }
        }

        public void Init(IVideoSource videoSource)
        {
            
            // A second Init releases the previous preview before replacing it.
            if (null != m_VideoPreview)
            {
                m_VideoPreview.Dispose();
            }
            m_VideoPreview = new VideoPreview(videoSource);
            
        }

        public void PrepareFirstImage()
        {
            // Does nothing before Init; the frame that is read is discarded.
            if (null != m_VideoPreview)
            {
                //Get first image
                m_VideoPreview.GetFrame();
            }
        }

        public IMarshalBitmapData GetImage(int width, int height)
        {
            IMarshalBitmapData rlt = null;
            if (null == m_VideoPreview)
                return rlt;
            int curTime = System.Environment.TickCount;
            // Polls for EnterSafe in 1 ms steps; if the flag stays false for more than 100 ms, for
            // example starting at tick 5000 and still false at 5101, the method returns null.
            while (!m_Save)
            {
                Thread.Sleep(1);
                int curTime2 = System.Environment.TickCount;
                if(curTime2 - curTime > 100)
                    return rlt;
            }
            bool getting;
            lock (m_Lock)
            {
                getting = m_Save;
                if (getting)
                    m_bGetting = true;
            }
            if (getting)
            {
                try
                {
                    //Get preview image
                    IDibImage dib = m_VideoPreview.GetFrame();
                    // A null frame, or one with zero width or height, yields null.
                    if (null != dib && dib.GetWidth() > 0 && dib.GetHeight() > 0)
                    {
                        if (width > 0 && height > 0)
                        {
                            rlt = GetScaledImage(dib, width, height);
                        }
                        else
                        {
                            rlt = MarshalBitmapData.FromDibImage(dib);
                        }
                    }
                }
                finally
                {
                    // Runs even if GetFrame throws, so a failed read cannot leave LeaveSafe
                    // spinning forever.
                    m_bGetting = false;
                }
            }
            return rlt;
        }

        private IMarshalBitmapData GetScaledImage(IDibImage dib, int width, int height)
        {
            MarshalBitmapData image = null;
            image = MarshalBitmapData.FromDibImage(dib);
            return image;
        }

        public IVideoSource Source
        {
            get { return m_VideoPreview; }
        }
    }
}
