// Stand-in for the Windows Media Format SDK (WMVCore.dll) behind Syromex.Multimedia's WMMetaDataReader: its
// interfaces, enums and attribute names as far as the reader calls them. The SDK is Windows-only;
// here WMCreateEditor and WMCreateSyncReader fail to load, so the reader is never opened.
// The interfaces carry no GUIDs or vtable order.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.Multimedia
{
    public interface IWMMetadataEditor
    {
        int Open(string fileName);
        void Close();
        int Flush();
    }

    public interface IWMSyncReader
    {
        int OpenStream(IStream stream);
        void Close();
    }

    public interface IWMHeaderInfo3
    {
        int GetAttributeByName(ref ushort streamNumber, string name, out WMT_ATTR_DATATYPE type, byte[] value, ref ushort length);
        int SetAttribute(ushort streamNumber, string name, WMT_ATTR_DATATYPE type, byte[] value, ushort length);
    }

    public enum WMT_ATTR_DATATYPE
    {
        WMT_TYPE_DWORD,
        WMT_TYPE_STRING,
        WMT_TYPE_BINARY,
        WMT_TYPE_BOOL,
        WMT_TYPE_QWORD,
        WMT_TYPE_WORD,
        WMT_TYPE_GUID,
    }

    [Flags]
    public enum Rights
    {
        None = 0,
    }

    /// <summary>
    /// The SDK's attribute names.
    /// </summary>
    public static class Ws
    {
        public const string STR_WM_Title = "Title";
        public const string STR_WM_AlbumArtist = "WM/AlbumArtist";
        public const string STR_WM_AlbumTitle = "WM/AlbumTitle";
        public const string STR_WM_TrackNumber = "WM/TrackNumber";
        public const string STR_WM_Genre = "WM/Genre";
        public const string STR_WM_Producer = "WM/Producer";
        public const string STR_WM_Year = "WM/Year";
        public const string STR_WM_Picture = "WM/Picture";
    }
}
