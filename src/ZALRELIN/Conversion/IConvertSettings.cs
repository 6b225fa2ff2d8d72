namespace ZALRELIN.Conversion
{
    /// <summary>
    /// The options of one conversion: the encoding parameters, where the output goes and what is
    /// done when it completes (ConvertSettings holds them).
    /// </summary>
    public interface IConvertSettings
    {
        ZALRELIN.Device.IEncodeParams EncodeParams { get; }
        string OutputLocation { get; set; }
        bool OpenFolderOnComplete { get; }
        bool DeleteOriginalFile { get; }
        bool AddToITunes { get; }
        bool Merge { get; }
        string MergedFilename { get; }
    }

    /// <summary>
    /// Why a conversion task failed, where the task knows more than its status.
    /// </summary>
    public enum ConversionTaskErrorReason
    {
        None,
        NoEnoughSpace,
    }
}
