namespace Syromex.Multimedia
{
    /// <summary>
    /// The steps of a conversion. MediaConverter reports them under the first names, and the
    /// converter server (Syromex.Converter) reads the same steps under its mes* names.
    /// </summary>
    public enum MediaEncodingStep
    {
        Unknown,
        Encoding,
        Finished,
        Error,
        FileCreated,
        FileStarted,
        FileFinished,
        mesAnalysing,
        mesFlushing,
        mesWriteClosed,
        mesWriteed,
        mesConverting = Encoding,
        mesFinished = Finished,
    }

    public delegate void MediaEncodeProgressEventHandler(object sender, MediaEncodeProgressEventArgs e);

    public delegate void MediaPlayerStatusChangedEventHandler(object sender, MediaPlayerStatusChangedEventArgs e);

    /// <summary>
    /// A source of both a video and an audio stream, such as a decoder.
    /// </summary>
    public interface IMediaSource : IVideoSource, IAudioSource
    {
    }
}
