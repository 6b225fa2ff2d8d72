namespace MobileSync
{
    /// <summary>
    /// A stream that stores a zip archive in numbered volume files (SegmentedZipStream): whether it
    /// splits at all, and the volume that the current position falls in.
    /// </summary>
    interface IZipSegmentStream
    {
        bool IsSegmented { get; }

        int SegmentIndex { get; }
    }
}
