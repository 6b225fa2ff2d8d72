using System;
using System.IO;

namespace AdbConnections
{
    /// <summary>
    /// The connections' step labels.
    /// </summary>
    internal static class Resources
    {
        internal const string Label_WaitDeviceSystemIdle = "Waiting for the device's system to be ready";
    }

    /// <summary>
    /// Decodes the encoded resource that StringResources (AdbConnections' hidden string table) reads. That resource
    /// and its decoding are not part of this source, so nothing can be decoded.
    /// </summary>
    internal static class StreamDecoder
    {
        internal static byte[] Decode(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (StringResources).");
        }
    }
}
