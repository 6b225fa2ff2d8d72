using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.MtpPlatform
{
    /// <summary>
    /// The P/Invoke binding of libmtp 1.1 (Debian's libmtp9; the program's config maps "libmtp" to
    /// the system's library) that MethodAdape calls.
    /// MethodAdape keeps a managed copy of each opened device's struct and passes it by ref; the
    /// binding hands the library the device it opened (found by the copy's params pointer) and
    /// reads the copy back afterwards, so the library's changes (storage list, error stack) show in
    /// it and LIBMTP_Release_Device frees the library's own struct.
    /// </summary>
    public static class LibMtpApi
    {
        private const string LibraryName = "libmtp";

        private static readonly Dictionary<IntPtr, IntPtr> openedDevices = new Dictionary<IntPtr, IntPtr>();

        [DllImport(LibraryName, EntryPoint = "LIBMTP_Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LIBMTP_Init();

        [DllImport(LibraryName, EntryPoint = "LIBMTP_Detect_Raw_Devices", CallingConvention = CallingConvention.Cdecl)]
        public static extern LIBMTP_error_number_t LIBMTP_Detect_Raw_Devices(ref IntPtr devices, ref int numdevs);

        public static IntPtr LIBMTP_Open_Raw_Device(ref LIBMTP_raw_device_struct rawdevice)
        {
            return Opened(NativeMethods.LIBMTP_Open_Raw_Device(ref rawdevice));
        }

        public static IntPtr LIBMTP_Open_Raw_Device_Uncached(ref LIBMTP_raw_device_struct rawdevice)
        {
            return Opened(NativeMethods.LIBMTP_Open_Raw_Device_Uncached(ref rawdevice));
        }

        public static void LIBMTP_Release_Device(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            lock (openedDevices)
            {
                openedDevices.Remove(device.pParams);
            }
            NativeMethods.LIBMTP_Release_Device(native);
        }

        public static IntPtr LIBMTP_Get_Serialnumber(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Serialnumber(native);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Manufacturername(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Manufacturername(native);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Modelname(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Modelname(native);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Friendlyname(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Friendlyname(native);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Deviceversion(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Deviceversion(native);
            Refresh(native, ref device);
            return result;
        }

        public static int LIBMTP_Get_Storage(ref LIBMTP_mtpdevice_struct device, int sortby)
        {
            IntPtr native = NativeDevice(device);
            int result = NativeMethods.LIBMTP_Get_Storage(native, sortby);
            Refresh(native, ref device);
            return result;
        }

        public static void LIBMTP_Clear_Errorstack(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            NativeMethods.LIBMTP_Clear_Errorstack(native);
            Refresh(native, ref device);
        }

        public static IntPtr LIBMTP_Get_Folder_List_For_Storage(ref LIBMTP_mtpdevice_struct device, uint storage)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Folder_List_For_Storage(native, storage);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Filelisting_With_Callback(ref LIBMTP_mtpdevice_struct device, LIBMTP_progressfunc_t callback, IntPtr data)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Filelisting_With_Callback(native, callback, data);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Playlist_List(ref LIBMTP_mtpdevice_struct device)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Playlist_List(native);
            Refresh(native, ref device);
            return result;
        }

        public static IntPtr LIBMTP_Get_Playlist(ref LIBMTP_mtpdevice_struct device, uint playlistId)
        {
            IntPtr native = NativeDevice(device);
            IntPtr result = NativeMethods.LIBMTP_Get_Playlist(native, playlistId);
            Refresh(native, ref device);
            return result;
        }

        public static int LIBMTP_Create_New_Playlist(ref LIBMTP_mtpdevice_struct device, ref LIBMTP_playlist_struct playlist)
        {
            IntPtr native = NativeDevice(device);
            int result = NativeMethods.LIBMTP_Create_New_Playlist(native, ref playlist);
            Refresh(native, ref device);
            return result;
        }

        public static int LIBMTP_Update_Playlist(ref LIBMTP_mtpdevice_struct device, ref LIBMTP_playlist_struct playlist)
        {
            IntPtr native = NativeDevice(device);
            int result = NativeMethods.LIBMTP_Update_Playlist(native, ref playlist);
            Refresh(native, ref device);
            return result;
        }

        public static uint LIBMTP_Create_Folder(ref LIBMTP_mtpdevice_struct device, string name, uint parentId, uint storageId)
        {
            IntPtr native = NativeDevice(device);
            uint result = NativeMethods.LIBMTP_Create_Folder(native, name, parentId, storageId);
            Refresh(native, ref device);
            return result;
        }

        public static int LIBMTP_Get_File_To_File(ref LIBMTP_mtpdevice_struct device, uint id, string path, LIBMTP_progressfunc_t callback, IntPtr data)
        {
            IntPtr native = NativeDevice(device);
            int result = NativeMethods.LIBMTP_Get_File_To_File(native, id, path, callback, data);
            Refresh(native, ref device);
            return result;
        }

        public static int LIBMTP_Send_File_From_Handler(ref LIBMTP_mtpdevice_struct device, LIBMTP_DataGetFunc getFunc, IntPtr priv,
            ref LIBMTP_file_struct filedata, LIBMTP_progressfunc_t callback, IntPtr data)
        {
            IntPtr native = NativeDevice(device);
            int result = NativeMethods.LIBMTP_Send_File_From_Handler(native, getFunc, priv, ref filedata, callback, data);
            Refresh(native, ref device);
            return result;
        }

        private static IntPtr Opened(IntPtr native)
        {
            if (native != IntPtr.Zero)
            {
                LIBMTP_mtpdevice_struct device = (LIBMTP_mtpdevice_struct)Marshal.PtrToStructure(native, typeof(LIBMTP_mtpdevice_struct));
                lock (openedDevices)
                {
                    openedDevices[device.pParams] = native;
                }
            }
            return native;
        }

        private static IntPtr NativeDevice(LIBMTP_mtpdevice_struct device)
        {
            lock (openedDevices)
            {
                IntPtr native;
                if (openedDevices.TryGetValue(device.pParams, out native))
                {
                    return native;
                }
            }
            throw new InvalidOperationException("The MTP device was not opened through LibMtpApi, or it has been released.");
        }

        private static void Refresh(IntPtr native, ref LIBMTP_mtpdevice_struct device)
        {
            device = (LIBMTP_mtpdevice_struct)Marshal.PtrToStructure(native, typeof(LIBMTP_mtpdevice_struct));
        }

        private static class NativeMethods
        {
            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Open_Raw_Device(ref LIBMTP_raw_device_struct rawdevice);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Open_Raw_Device_Uncached(ref LIBMTP_raw_device_struct rawdevice);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void LIBMTP_Release_Device(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Serialnumber(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Manufacturername(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Modelname(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Friendlyname(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Deviceversion(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LIBMTP_Get_Storage(IntPtr device, int sortby);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void LIBMTP_Clear_Errorstack(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Folder_List_For_Storage(IntPtr device, uint storage);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Filelisting_With_Callback(IntPtr device, LIBMTP_progressfunc_t callback, IntPtr data);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Playlist_List(IntPtr device);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr LIBMTP_Get_Playlist(IntPtr device, uint playlistId);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LIBMTP_Create_New_Playlist(IntPtr device, ref LIBMTP_playlist_struct playlist);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LIBMTP_Update_Playlist(IntPtr device, ref LIBMTP_playlist_struct playlist);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint LIBMTP_Create_Folder(IntPtr device, [MarshalAs(UnmanagedType.LPStr)] string name, uint parentId, uint storageId);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LIBMTP_Get_File_To_File(IntPtr device, uint id, [MarshalAs(UnmanagedType.LPStr)] string path, LIBMTP_progressfunc_t callback, IntPtr data);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LIBMTP_Send_File_From_Handler(IntPtr device, LIBMTP_DataGetFunc getFunc, IntPtr priv,
                ref LIBMTP_file_struct filedata, LIBMTP_progressfunc_t callback, IntPtr data);
        }
    }

    /// <summary>
    /// Progress of a transfer: bytes sent so far, bytes in all, the caller's data. Any answer but 0
    /// cancels the transfer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LIBMTP_progressfunc_t(long sent, long total, IntPtr data);

    /// <summary>
    /// Asks for up to wantlen bytes of the file being sent, to be written at data; gotlen receives
    /// the count written. 0 is OK, 1 an error, 2 cancels.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate short LIBMTP_DataGetFunc(IntPtr parameters, IntPtr priv, int wantlen, IntPtr data, out int gotlen);

    public enum LIBMTP_error_number_t
    {
        LIBMTP_ERROR_NONE,
        LIBMTP_ERROR_GENERAL,
        LIBMTP_ERROR_PTP_LAYER,
        LIBMTP_ERROR_USB_LAYER,
        LIBMTP_ERROR_MEMORY_ALLOCATION,
        LIBMTP_ERROR_NO_DEVICE_ATTACHED,
        LIBMTP_ERROR_STORAGE_FULL,
        LIBMTP_ERROR_CONNECTING,
        LIBMTP_ERROR_CANCELLED
    }

    public enum LIBMTP_filetype_t
    {
        LIBMTP_FILETYPE_FOLDER,
        LIBMTP_FILETYPE_WAV,
        LIBMTP_FILETYPE_MP3,
        LIBMTP_FILETYPE_WMA,
        LIBMTP_FILETYPE_OGG,
        LIBMTP_FILETYPE_AUDIBLE,
        LIBMTP_FILETYPE_MP4,
        LIBMTP_FILETYPE_UNDEF_AUDIO,
        LIBMTP_FILETYPE_WMV,
        LIBMTP_FILETYPE_AVI,
        LIBMTP_FILETYPE_MPEG,
        LIBMTP_FILETYPE_ASF,
        LIBMTP_FILETYPE_QT,
        LIBMTP_FILETYPE_UNDEF_VIDEO,
        LIBMTP_FILETYPE_JPEG,
        LIBMTP_FILETYPE_JFIF,
        LIBMTP_FILETYPE_TIFF,
        LIBMTP_FILETYPE_BMP,
        LIBMTP_FILETYPE_GIF,
        LIBMTP_FILETYPE_PICT,
        LIBMTP_FILETYPE_PNG,
        LIBMTP_FILETYPE_VCALENDAR1,
        LIBMTP_FILETYPE_VCALENDAR2,
        LIBMTP_FILETYPE_VCARD2,
        LIBMTP_FILETYPE_VCARD3,
        LIBMTP_FILETYPE_WINDOWSIMAGEFORMAT,
        LIBMTP_FILETYPE_WINEXEC,
        LIBMTP_FILETYPE_TEXT,
        LIBMTP_FILETYPE_HTML,
        LIBMTP_FILETYPE_FIRMWARE,
        LIBMTP_FILETYPE_AAC,
        LIBMTP_FILETYPE_MEDIACARD,
        LIBMTP_FILETYPE_FLAC,
        LIBMTP_FILETYPE_MP2,
        LIBMTP_FILETYPE_M4A,
        LIBMTP_FILETYPE_DOC,
        LIBMTP_FILETYPE_XML,
        LIBMTP_FILETYPE_XLS,
        LIBMTP_FILETYPE_PPT,
        LIBMTP_FILETYPE_MHT,
        LIBMTP_FILETYPE_JP2,
        LIBMTP_FILETYPE_JPX,
        LIBMTP_FILETYPE_ALBUM,
        LIBMTP_FILETYPE_PLAYLIST,
        LIBMTP_FILETYPE_UNKNOWN
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_device_entry_struct
    {
        public IntPtr pvendor;
        public ushort vendor_id;
        public IntPtr pproduct;
        public ushort product_id;
        public uint device_flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_raw_device_struct
    {
        public LIBMTP_device_entry_struct device_entry;
        public uint bus_location;
        public byte devnum;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_mtpdevice_struct
    {
        public byte object_bitsize;
        public IntPtr pParams;
        public IntPtr pUsbinfo;
        public IntPtr pStorage;
        public IntPtr pErrorstack;
        public byte maximum_battery_level;
        public uint default_music_folder;
        public uint default_playlist_folder;
        public uint default_picture_folder;
        public uint default_video_folder;
        public uint default_organizer_folder;
        public uint default_zencast_folder;
        public uint default_album_folder;
        public uint default_text_folder;
        public IntPtr pCd;
        public IntPtr pExtensions;
        public int cached;
        public IntPtr pNext;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_devicestorage_struct
    {
        public uint id;
        public ushort StorageType;
        public ushort FilesystemType;
        public ushort AccessCapability;
        public ulong MaxCapacity;
        public ulong FreeSpaceInBytes;
        public ulong FreeSpaceInObjects;
        public IntPtr pStorageDescription;
        public IntPtr pVolumeIdentifier;
        public IntPtr pNext;
        public IntPtr pPrev;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_file_struct
    {
        public uint item_id;
        public uint parent_id;
        public uint storage_id;
        public IntPtr pfilename;
        public ulong filesize;
        /// <summary>time_t: as wide as a pointer on the systems libmtp runs on.</summary>
        public nint modificationdate;
        public LIBMTP_filetype_t filetype;
        public IntPtr pNext;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_folder_struct
    {
        public uint folder_id;
        public uint parent_id;
        public uint storage_id;
        public IntPtr pname;
        public IntPtr pSibling;
        public IntPtr pChild;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_playlist_struct
    {
        public uint playlist_id;
        public uint parent_id;
        public uint storage_id;
        public IntPtr pname;
        public IntPtr pTracks;
        public uint no_tracks;
        public IntPtr pNext;
    }

    /// <summary>
    /// An opened device's struct, kept in a field so that MethodAdape can pass it by ref.
    /// </summary>
    public class MtpDeviceHolder
    {
        public LIBMTP_mtpdevice_struct Device;

        public MtpDeviceHolder(LIBMTP_mtpdevice_struct device)
        {
            Device = device;
        }
    }
}
