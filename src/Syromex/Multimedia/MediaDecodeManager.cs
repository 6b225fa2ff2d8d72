/*
 * Wraps one shared native decode manager behind static helpers that open decoders, read media
 * information and grab thumbnails for a file path or for a stream source. The manager's interface
 * pointer is cached in a static field on the first request. Each helper then gets a managed
 * wrapper for it. DisposeCurrentThreadedDecMgr drops the cached pointer, and the next request
 * creates a new manager. When a managed source object is passed in, each helper holds an extra
 * IUnknown reference to it for the length of the native call and releases that reference
 * afterwards.
 */
using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;
using Syromex.COM;

namespace Syromex.Multimedia
{
    public static class MediaDecodeManager
    {
        /// <summary>
        /// Owned raw interface pointer to the decode manager; IntPtr.Zero means none has been
        /// created yet or it was released.
        /// </summary>
        static private IntPtr DecMgr = IntPtr.Zero;

        /// <summary>
        /// Releases the cached manager and resets the field, so a second call does nothing and the
        /// next getPlayDecMgr call creates a new instance.
        /// </summary>
        public static void DisposeCurrentThreadedDecMgr()
        { 
            if(DecMgr != IntPtr.Zero)
            {
                Marshal.Release(MediaDecodeManager.DecMgr);
                MediaDecodeManager.DecMgr = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Creates the in-process manager only while the field is zero; a nonzero HRESULT is turned
        /// into a managed exception. Each call returns a wrapper over the same cached pointer.
        /// </summary>
        static private IPlayDecMgr getPlayDecMgr()
        {
            if (MediaDecodeManager.DecMgr == IntPtr.Zero)
            {
                int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CPlayDecMgr, null, (int)CLSCTX.INPROC_SERVER, mmids.IID_IPlayDecMgr, out MediaDecodeManager.DecMgr);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            return (IPlayDecMgr)Marshal.GetObjectForIUnknown(MediaDecodeManager.DecMgr);
        }

        public static IPlayMediaDecoder CreateMediaDecoder(string mediaPath, FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            return CreateMediaDecoder(mediaPath, null, fileType, videoDecParam, audioDecParam, mode);
        }
        /// <summary>
        /// Fills in whichever decode parameter the caller left null by probing the media, then
        /// hands both parameters to the native manager to build the decoder. A parameter the caller
        /// supplied is kept unchanged.
        /// </summary>
        public static IPlayMediaDecoder CreateMediaDecoder(string mediaPath, IComStreamSource pSource, FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            IPlayDecMgr decMgr = getPlayDecMgr();
            IntPtr unkSource = IntPtr.Zero;
            try
            {
                if (pSource != null)
                {
                    // GetIUnknownForObject adds a reference that keeps the source alive during the
                    // native calls; the finally block gives it back.
                    unkSource = Marshal.GetIUnknownForObject(pSource);
                }
               
                if (videoDecParam == null || audioDecParam == null)
                {
                    // If the probe returns null, nothing is filled in and the decoder is created
                    // with the null parameters as they are.
                    IMediaInfo mediaInfo = decMgr.FastGetMediaInfo(mediaPath, pSource, mode);
                    if (mediaInfo != null)
                    {
                        MediaFileInfo vinfo = new MediaFileInfo(mediaInfo);
                        vinfo.GetDecodeParam(ref videoDecParam, ref audioDecParam);
                        // The probe's COM object is released at once because GetDecodeParam only
                        // reads values MediaFileInfo has already copied out of it.
                        Marshal.FinalReleaseComObject(mediaInfo);
                    }
                }
                return decMgr.CreateMediaDecoder(mediaPath, pSource, videoDecParam, audioDecParam, mode);
            }
            finally
            {
                if (unkSource != IntPtr.Zero)
                {
                    // Release returns the remaining count; if nothing else holds the source, it is
                    // disposed through COMHelper.
                    if (Marshal.Release(unkSource) <= 0)
                    {
                        COMHelper.DisposeComObject(pSource);
                    }
                }
            }
        }
        public static IMediaInfo GetMediaInfo(string mediaPath, FILE_TYPE fileType, DEC_MODEL decModel)
        {
            return GetMediaInfo(mediaPath, null, fileType, decModel);
        }
        public static IMediaInfo GetMediaInfo(System.Runtime.InteropServices.ComTypes.IStream stream, string mediaPath, FILE_TYPE fileType, DEC_MODEL decModel)
        {
            // The IStream is wrapped in an IIStreamSource together with the path so it can go
            // through the source-based overload.
            return GetMediaInfo(mediaPath, new IIStreamSource(stream, mediaPath, true), fileType, decModel);
        }
        public static IMediaInfo GetMediaInfo(string mediaPath, IComStreamSource pSource, FILE_TYPE fileType, DEC_MODEL decModel)
        {
            IPlayDecMgr decMgr = getPlayDecMgr();
            IntPtr unkSource = IntPtr.Zero;
            // Only a managed source gets an extra IUnknown reference here; a source that is
            // already a COM object is passed as it is and is not released in finally.
            if (pSource != null && !Marshal.IsComObject(pSource))
            {
                unkSource = Marshal.GetIUnknownForObject(pSource);
            }

            try
            {
                IMediaInfo mediaInfo = decMgr.GetMediaInfo(mediaPath, pSource, decModel);
                return mediaInfo;
            }
            finally
            {
                if (unkSource != IntPtr.Zero)
                {
                    if (Marshal.Release(unkSource) <= 0)
                    {
                        COMHelper.DisposeComObject(pSource);
                    }
                }
            }
        }
        public static IMarshalBitmapData GetThumbnail(string mediaPath, DecParam videoDecParam, DEC_MODEL mode, double pickTime, bool removeBlackPicture)
        {
            return GetThumbnail(mediaPath, null, videoDecParam, mode, pickTime, removeBlackPicture);
        }
        /// <summary>
        /// Works like CreateMediaDecoder, except only the video parameter is derived. A throwaway
        /// audio parameter is passed so GetDecodeParam leaves audio alone.
        /// </summary>
        public static IMarshalBitmapData GetThumbnail(string mediaPath, IComStreamSource pSource, DecParam videoDecParam, DEC_MODEL mode, double pickTime, bool removeBlackPicture)
        {
            IPlayDecMgr decMgr = getPlayDecMgr();
            IntPtr unkSource = IntPtr.Zero;
            try
            {
                if (pSource != null)
                {
                    unkSource = Marshal.GetIUnknownForObject(pSource);
                }

                if (videoDecParam == null)
                {
                    IMediaInfo mediaInfo = decMgr.FastGetMediaInfo(mediaPath, pSource, mode);
                    if (mediaInfo != null)
                    {
                        MediaFileInfo vinfo = new MediaFileInfo(mediaInfo);
                        DecParam audioDecParam = new DecParam();
                        vinfo.GetDecodeParam(ref videoDecParam, ref audioDecParam);
                        Marshal.FinalReleaseComObject(mediaInfo);
                        // A file whose first program has no video stream returns null, and no
                        // thumbnail is requested from the manager.
                        if (vinfo.DefaultVideoStream == null)
                        {
                            return null;
                        }
                    }
                }

                IDibImage gdiObj = decMgr.GetThumbnail(mediaPath, pSource, videoDecParam, mode, pickTime, removeBlackPicture);
                // The native DIB image is converted into managed bitmap data for the caller.
                return MarshalBitmapData.FromDibImage(gdiObj);
            }
            finally
            {
                if (unkSource != IntPtr.Zero)
                {
                    if (Marshal.Release(unkSource) <= 0)
                    {
                        COMHelper.DisposeComObject(pSource);
                    }
                }
            }
        }
    }
}
