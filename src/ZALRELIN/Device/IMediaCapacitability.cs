/*
 * Declares what a media store supports: file extensions, encoding parameters and a capability
 * value.
 */
namespace ZALRELIN.Device
{
    public interface IMediaCapacitability
    {
        string[] SupportFileExtensions { get; }
        IEncodeParams EncodeParams { get; }
        MediaCapacitability Capacitabilities { get; }
    }
}
