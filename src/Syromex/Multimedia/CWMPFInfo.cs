/*
 * Declares COM interfaces: an imported buffer interface that calls an existing native object, a
 * managed bitmap-data interface exposed to COM, and two plain interfaces that each expose one
 * media stream.
 */
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using System.Security;
using System.Security.Permissions;
using System;

namespace Syromex.Multimedia
{
    #region  For NetSource
    /// <summary>
    /// Methods must stay in native vtable order after IUnknown. Because they return void, a failing
    /// HRESULT surfaces as an exception, and the attribute skips the security stack walk on each
    /// call.
    /// </summary>
    [ComImport]
    [Guid("E1CD3524-03D7-11D2-9EED-006097D2D7CF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface INSSBuffer
    {
        void GetLength(out int pdwLength);
        void SetLength([In] int dwLength);
        void GetMaxLength(out int pdwLength);
        void GetBuffer(out IntPtr ppdwBuffer);
        void GetBufferAndLength(out IntPtr ppdwBuffer, out int pdwLength);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BAEFC441-CD79-48b8-9275-ADCCBA0D6392")]
    [ComVisible(true)]
    public interface IMarshalBitmapData
    {
        int Width { get; set; }
        int Height { get; set; }
        int Stride { get; set; }
        int PixelFormat { get; set; }
        int Reserved { get; set; }
        byte[] Bits { get; set; }
    }

    public interface IVideoSource
    {
        IMediaStream VideoStream { get; }
    }

    public interface IAudioSource
    {
        IMediaStream AudioStream { get; }
    }
    #endregion

}
