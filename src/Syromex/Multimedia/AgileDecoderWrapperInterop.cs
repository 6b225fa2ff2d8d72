/*
 * Declares the data layouts, enums and callback type shared with a native decoder. Structs are
 * laid out sequentially with Unicode strings, so each field sits at the offset the native side
 * reads. Inline strings and arrays have fixed sizes, and the delegate type describes the release
 * function pointer carried inside the metadata struct.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using System.Security.Permissions;
using System.Security;

namespace Syromex.Multimedia
{
    #region Struct Define

    /// <summary>
    /// Holds a TEXTITEM followed directly by an ARTTEXTPARAM, in that order, so the native side
    /// sees both blocks back to back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ARTTEXTITEM
    {
        public TEXTITEM txtBase;
        public ARTTEXTPARAM artTxtParam;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ARTTEXTINFO
    {
        public IntPtr hInst;
        /// <summary>
        /// With a Unicode charset, ByValTStr of size 64 reserves 128 bytes inline. The terminator
        /// counts toward the size, so at most 63 characters survive marshalling and longer strings
        /// are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szArtID;
        public uint uBmpID;
        public uint dwReserve;

    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ARTTEXTPARAM
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strArtID;
        public int nParam1;
        public int nParam2;
        public int nParam3;
        public int nParam4;
        public int nParam5;
        public double dParam6;
        public double dParam7;
    }

    /// <summary>
    /// Pack = 1 removes all padding: the seven 260-int arrays take 7 × 1040 = 7280 bytes, and the
    /// pointer fields start right after them without alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack =1)]
    public struct AgileMetaDataInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Artist;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Title;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] TrackNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Album;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Year;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Genre;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public int[] Publisher;
        
        public IntPtr pID3Pic;

        public IntPtr pChapterList;

        public IntPtr pStreamMetaList;

    /// <summary>
    /// Declared without an access modifier, so it is private; the marshaller converts between this
    /// delegate and a native function pointer.
    /// </summary>
    [MarshalAs(UnmanagedType.FunctionPtr)]
        AGILE_METADATA_RELEASE_API ReleaseAPI;
    }

    /// <summary>
    /// Pack = 8 lets the pointer align naturally. In a 64-bit process the three ints fill offsets 0
    /// to 11, pData moves to 16 and the struct is 32 bytes; in a 32-bit process pData sits at 12
    /// and the size is 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack =8)]
    public struct AudioFrame
    {
        public int nSampleRate;
        public int nChannels;
        public int nBitsPerSample;	
        public IntPtr pData;
        public int nBytes;
        public int nBufSize;
    }
    #endregion

    #region Enum Define
    [ComVisible(true)]
    public enum FILE_TYPE
    {
        MEDIA_FILE,
        SUB_PIC,
        FILE_TYPE_UNKNOW,
    };

    public enum FileInfoType
    {
        /// <summary>
        /// ID3 信息
        /// </summary>
        ID3,
    }

    public enum AttrDataType
    {
        DWORD,
        STRING,
        BINARY,
        BOOL,
        QWORD,
        WORD,
        GUID,
    }

    public enum AV_SCAN_TYPE
    {
        PROGRESSIVE,
        INTERLACED,
        UNKNOWN,
        RESERVED
    };


    public enum IMAGE_FORMAT
    {
        RGB,
        YUV,
        COMPRESSED
    };

    public enum AV_STREAM_TYPE
    {
        NONE,
        DVDNAV,
        VIDEO,
        AUDIO,
        SUBPIC_INTERNAL,
        SUBPIC_EXTERNAL,
        IMAGE,
    };

    public enum AV_WORKTASK_TYPE
    {
        NONE,
        CODEC,
        PLAYER,
    };
    #endregion

    #region Delegate
    public delegate void AGILE_METADATA_RELEASE_API(AgileMetaDataInfo metaInfo);
    #endregion

}
