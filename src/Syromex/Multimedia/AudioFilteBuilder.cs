using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Thin wrapper over the native audio filter builder, the audio side of VideoFilteBuilder.
    /// </summary>
    public class AudioFilteBuilder
    {
        private IAudioFilterBuilder mFilterBuilder;

        public AudioFilteBuilder()
        {
            object obj;
            int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CMAudioPFilterBuilder, null, (int)CLSCTX.INPROC_SERVER,
                                                       mmids.IID_IAudioFilterBuilder, out obj);
            if (hr == 0)
            {
                mFilterBuilder = (IAudioFilterBuilder)obj;
            }
            else
            {
                throw new CreateInterfaceException(CommonRes.CreateFilterBuilderFail, hr);
            }
        }

        public void SetInputAudioStream(IMediaStream pMediaStream)
        {
            mFilterBuilder.SetInputAudioStream(pMediaStream);
        }

        public IMediaStream GetOutPutAudioStream()
        {
            return mFilterBuilder.GetOutPutAudioStream();
        }

        public IAudioProcess GetAudioProcess()
        {
            return mFilterBuilder.GetAudioProcess();
        }
    }
}
