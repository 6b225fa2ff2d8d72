/*
 * Creates a native video filter builder through WSInterfaceFactory and exposes it to managed code.
 * Only the constructor obtains the interface. Every other method forwards straight to it, passing
 * in the input video stream, reading back the output stream, or handing out the filter and seek
 * interfaces the builder owns.
 */
using Syromex.Multimedia.Interfaces;
using Syromex.Multimedia;
namespace Syromex.Multimedia
{
    public class VideoFilteBuilder
    {
        /// <summary>
        /// Set only in the constructor. Because a failed creation throws rather than leaving it
        /// unset, the forwarding methods never check it for null.
        /// </summary>
        private IVideoFilterBuilder mFilterBuilder;

        public VideoFilteBuilder()
        {
            object obj;
            int hr = Syromex.Multimedia.Interfaces.WSInterfaceFactory.CreateInstance(mmids.CLSID_CMPVideoFilterBuilder,
                                                            null,
                                                            (int)CLSCTX.INPROC_SERVER,
                                                            mmids.IID_IVideoFilterBuilder,
                                                            out obj);
            // Only an HRESULT of exactly 0 counts as success. Any other value, including a
            // positive COM success code, raises CreateInterfaceException carrying that code.
            if (hr == 0)
            {
                mFilterBuilder = (IVideoFilterBuilder)obj;
            }
            else
            {
                throw new CreateInterfaceException(CommonRes.CreateFilterBuilderFail, hr);
            }
        }

        #region VideoOutPutInterface

        public void SetInputVideoStream(IMediaStream pMediaStream)
        {
            mFilterBuilder.SetInputVideoStream(pMediaStream);
        }
        public IMediaStream GetOutPutVideoStream()
        {
            return mFilterBuilder.GetOutPutVideoStream();
        }

        public IVideoCrop GetVideoCrop()
        {
            return mFilterBuilder.GetVideoCrop();
        }

        public IVideoEffect GetVideoEffect()
        {
            return mFilterBuilder.GetVideoEffect();
        }
        public IVideoRotation GetVideoRotation()
        {
            return mFilterBuilder.GetVideoRotation();
            
        }

        public IVideoFlip GetVideoFlip()
        {
            return mFilterBuilder.GetVideoFlip();
        }

        public IVideoResizer GetVideoResizer()
        {
            return mFilterBuilder.GetVideoResizer();
        }

        public IVideoCompositor GetVideoCompositor()
        {
            return mFilterBuilder.GetVideoCompositor();
        }
        public I2Dto3D GetVideo2Dto3D()
        {
            return mFilterBuilder.GetVideo2Dto3D();
        }
        public IVideoSeek GetVideoSeek()
        {
            return mFilterBuilder.GetVideoSeek();
        }
        public void OptimizationConnection()
        {
            mFilterBuilder.OptimizationConnection();
        }

        #endregion
    }
}
