using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Wrapper over the native slide decoder, which plays clips one after another; each clip hands
    /// out its streams through a SlideClipCallback when it starts and takes them back when it ends.
    /// </summary>
    public class MediaSlideDecoder
    {
        private ISlideDecoder intf;

        public MediaSlideDecoder()
        {
            object o;
            int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CSlideDecode, null, 0, mmids.IID_ISlideDecoder, out o);
            if (hr != 0)
            {
                throw new CreateInterfaceException("Create Interface Object CLSID_CSlideDecode Failed!", hr);
            }
            intf = (ISlideDecoder)o;
        }

        public void AddClip(double length, CLIP_TIME clipTime, SlideClipCallback callback)
        {
            intf.AddClip(length, clipTime, callback);
        }
    }
}
