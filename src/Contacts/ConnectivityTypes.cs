/*
 * Declares the structs, enums, callback delegates and one interface used to exchange data with a
 * native library imported as "ConnAPI", plus three P/Invoke entry points into it: Initialize,
 * Terminate and GetApiVersion. Data crosses the boundary as sequentially laid-out structs whose
 * text fields are mostly pointers to UTF-16 strings. Native code calls back through the delegate
 * types, either passed directly or stored as raw pointers such as DeviceInfo2.Callback. Several
 * enums start at scattered base values and count upward.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Contacts
{
	/// <summary>
	/// No struct here carries a StructLayout attribute, so each marshals sequentially: fields sit
	/// in declared order, and reordering them changes the native layout. Name has no MarshalAs, so
	/// it marshals under the default ANSI character set, while MimeType is always a UTF-16 pointer.
	/// </summary>
	internal struct ContentMetadata
	{
		public string Name;

		public int Attributes;

		/// <summary>
		/// FILETIME is a 64-bit count of 100-nanosecond intervals since 1601 UTC, split into low
		/// and high 32-bit halves.
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;

		public uint Length;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string MimeType;
	}

	/// <summary>
	/// With default packing, Size sits at offset 0, Build at 4, and the five bytes at 6 through 10.
	/// PlatformId is aligned up to 12 and Reserved sits at 16, for 20 bytes in all.
	/// </summary>
	internal struct DeviceVersion
	{
		public int Size;

		public ushort Build;

		public byte Major;

		public byte Minor;

		public byte Patch;

		public byte Revision;

		public byte Flags;

		public int PlatformId;

		public int Reserved;
	}

	/// <summary>
	/// A delegate handed to native code as a function pointer must stay referenced from managed
	/// code for as long as native code may call it; otherwise the garbage collector can reclaim it.
	/// </summary>
	internal delegate int MediaStatusCallback(int iStatus, IntPtr pMedia);

	internal delegate void OperationEventHandler(object sender, MessageEventArgs e);

	/// <summary>
	/// Members after Download count up by one, so Upload is 3, Delete 4, Rename 5 and Create 6.
	/// </summary>
	internal enum TransferAction
	{
		Download = 2,
		Upload,
		Delete,
		Rename,
		Create
	}

	/// <summary>
	/// Implicit members count up from the explicit member before them: Started is 34, Resumed 37,
	/// Failed 66, Retrying 81, Skipped 82, Info 97, Debug 98, Aborted 113 and Unknown 114. No two
	/// members share a value, but inserting a member without an explicit value would shift the ones
	/// after it.
	/// </summary>
	internal enum NotifyCode
	{
		Pending = 33,
		Started,
		Idle = 64,
		Initial = 32,
		Paused = 36,
		Resumed,
		Active = 35,
		Cancelled = 48,
		Completed = 65,
		Failed,
		Queued = 80,
		Retrying,
		Skipped,
		Warning = 96,
		Info,
		Debug,
		Timeout = 112,
		Aborted,
		Unknown
	}

	/// <summary>
	/// Callback and UserData are raw pointers, so a delegate must be converted to a function
	/// pointer before it is stored here.
	/// </summary>
	internal struct DeviceInfo2
	{
		public int Size;

		public IntPtr Handle;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		public int Flags;

		public IntPtr Context;

		public int Status;

		public IntPtr Callback;

		public IntPtr UserData;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;
	}

	internal delegate int TransferProgressCallback(int iOperation, int iStatus, int iTransferredBytes, int iAllBytes);

	/// <summary>
	/// iState and iFileDataBlockLenght are passed by reference, so any value the callback assigns
	/// is written back into the caller's memory. pFileDataBlock is untyped, so the callback reads
	/// or writes that memory itself.
	/// </summary>
	internal delegate int FileSystemCallback(int iFSFunction, ref int iState, int iSizeOfFileDataBlockBuffer, ref int iFileDataBlockLenght, IntPtr pFileDataBlock);

	internal delegate int FolderCallback(IntPtr pFolderInfo);

	/// <summary>
	/// pItemID arrives as a pointer to an ItemIdentifier, and any change made to it is visible to
	/// the native caller.
	/// </summary>
	internal delegate int ConnectionEventCallback(IntPtr hCAHandle, int iReason, int iParam, ref ItemIdentifier pItemID);

	internal delegate int OperationCallback(IntPtr hOperHandle, int iOperation, int iCurrent, int iTotalAmount, int iStatus, IntPtr pItemID);

	internal delegate void ItemActionCallback(TransferAction action, ItemIdentifier itemId);

	/// <summary>
	/// PreserveSig, whether given through MethodImpl or the attribute, keeps each signature exactly
	/// as declared, so no HRESULT return is mapped to an exception.
	/// </summary>
	internal interface ISyncSession
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		void Begin();

		[PreserveSig]
		void SendItem([MarshalAs(UnmanagedType.LPWStr)] string itemName, int itemIndex);

		[PreserveSig]
		void ReceiveItem([MarshalAs(UnmanagedType.LPWStr)] string itemName, int itemIndex);

		[PreserveSig]
		void DeleteItem([MarshalAs(UnmanagedType.LPWStr)] string itemName, int itemIndex);
	}

	internal struct PathInfo
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;
	}

	/// <summary>
	/// ObjectDescriptor has the same field types in a different order, so the two layouts are not
	/// interchangeable in memory.
	/// </summary>
	internal struct ObjectHeader
	{
		public int Size;

		public int Version;

		public int Kind;

		public IntPtr Handle;

		public byte IsValid;

		public IntPtr Data;

		/// <summary>
		/// Flags embeds a whole DeviceVersion by value, so its 20 bytes lie inline after Data
		/// rather than behind a pointer.
		/// </summary>
		public DeviceVersion Flags;
	}

	internal struct ItemIdentifier
	{
		public int Size;

		public int Flags;

		public int Category;

		public int Revision;

		public IntPtr Handle;

		public int Reserved;
	}

	/// <summary>
	/// Each import uses the stdcall convention. ExactSpelling binds to the named entry point
	/// without trying A or W suffixes, and SetLastError lets Marshal.GetLastWin32Error read the
	/// error code after each call.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CFAPI_Initialize", ExactSpelling = true, SetLastError = true)]
		public static extern int Initialize(int version, IntPtr handle);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CFAPI_Terminate", ExactSpelling = true, SetLastError = true)]
		public static extern int Terminate(IntPtr handle);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CFAPI_GetAPIVersion", ExactSpelling = true, SetLastError = true)]
		public static extern int GetApiVersion();

		public const int ProtocolVersion = 10;
	}

	internal delegate int ConnectionCallback(int iState, IntPtr pConnInfoStructure);

	internal delegate int SerialNumberCallback(int iStatus, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber);

	internal struct ItemRef
	{
		public int Size;

		public int Index;

		public IntPtr Handle;
	}

	/// <summary>
	/// Each long field is aligned to 8 bytes, so padding can appear before FileSize and Timestamp
	/// depending on the fields before them.
	/// </summary>
	internal struct RemoteFileInfo
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string AlternateName;

		public int Attributes;

		public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Owner;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Group;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Comment;

		public long FileSize;

		public long CompressedSize;

		public long ValidSize;

		public int Reserved0;

		public int Reserved1;

		public long Timestamp;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;
	}

	internal struct ObjectDescriptor
	{
		public int Size;

		public int Version;

		public byte IsValid;

		public IntPtr Data;

		public DeviceVersion Flags;

		public int Kind;

		public IntPtr Handle;
	}

	internal struct ItemProperties
	{
		public int Mask;

		public int Type;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Title;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		public int Length;
	}

	internal struct HandleInfo
	{
		public int Size;

		public int Kind;

		public IntPtr Handle;
	}

	internal struct ItemCallbackInfo
	{
		public int Size;

		public int Reason;

		public IntPtr Handle;
	}

	internal struct ItemDetails
	{
		public int Size;

		public int Type;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		public int Length;

		public int Status;

		public int Priority;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Comment;
	}

	/// <summary>
	/// Values are 256, 257 and 258.
	/// </summary>
	internal enum ConnectionFlags
	{
		None = 256,
		Shared,
		Exclusive
	}

	/// <summary>
	/// Values are 259, 260 and 261, continuing directly after ConnectionFlags.
	/// </summary>
	internal enum ResultCode
	{
		Success = 259,
		Warning,
		Error
	}

	internal struct DeviceDescriptor
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Manufacturer;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Model;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Revision;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string FirmwareVersion;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string ProductName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Imei;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Imsi;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Operator;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Language;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Locale;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Platform;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string OsVersion;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Build;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Vendor;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Carrier;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Country;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		public int Capabilities;

		public int Flags;

		public int Reserved;

		public IntPtr Handle;
	}

	/// <summary>
	/// Extended is 289, one after Normal, while Final is set explicitly to 304.
	/// </summary>
	internal enum CallbackFlags
	{
		Normal = 288,
		Extended,
		Final = 304
	}

	/// <summary>
	/// The count and order of fields, including the 37 FlagsNN integers, fix this struct's native
	/// size, so none can be dropped or reordered without changing it.
	/// </summary>
	internal struct FullFileInfo
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Title;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Artist;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Album;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Genre;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Comment;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Composer;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Publisher;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Copyright;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Url;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Encoder;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Keywords;

		public IntPtr Handle;

		public long FileSize;

		public int Width;

		public int Height;

		public int BitRate;

		public int Duration;

		public int Track;

		public int Year;

		public int Rating;

		public int Channels;

		public int SampleRate;

		public int Codec;

		public int Format;

		public int Flags01;

		public int Flags02;

		public int Flags03;

		public int Flags04;

		public int Flags05;

		public int Flags06;

		public int Flags07;

		public int Flags08;

		public int Flags09;

		public int Flags10;

		public int Flags11;

		public int Flags12;

		public int Flags13;

		public int Flags14;

		public int Flags15;

		public int Flags16;

		public int Flags17;

		public int Flags18;

		public int Flags19;

		public int Flags20;

		public int Flags21;

		public int Flags22;

		public int Flags23;

		public int Flags24;

		public int Flags25;

		public int Flags26;

		public int Flags27;

		public int Flags28;

		public int Flags29;

		public int Flags30;

		public int Flags31;

		public int Flags32;

		public int Flags33;

		public int Flags34;

		public int Flags35;

		public int Flags36;

		public int Flags37;
	}

	internal enum DeviceKind
	{
		Phone = 9,
		Pda = 19
	}

	internal struct ConnectionContext
	{
		public int Size;

		public int Version;

		public int Kind;

		public IntPtr Handle;
	}

	internal struct StorageInfo
	{
		public int Size;

		public int Version;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Label;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		public int TotalBytes;

		public int FreeBytes;
	}

	internal struct VolumeInfo
	{
		public int Size;

		public int Version;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Label;

		public int Kind;

		public IntPtr Handle;
	}

	internal struct TransferRequestInfo
	{
		public int Size;

		public int Flags;

		public int Status;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		public int Options;

		public IntPtr Context;

		public IntPtr Handle;
	}

	/// <summary>
	/// This struct has the same shape as TransferRequestInfo, but Name and Path are raw pointers,
	/// so the caller must allocate or read those strings itself instead of relying on automatic
	/// marshaling.
	/// </summary>
	internal struct NativeFileInfo
	{
		public int Size;

		public int Flags;

		public int Status;

		public IntPtr Name;

		public IntPtr Path;

		public int Options;

		public IntPtr Context;

		public IntPtr Handle;
	}

	internal struct ProductInfo
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Manufacturer;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Model;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Revision;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string SerialNumber;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string ProductName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Vendor;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;
	}

	internal struct ModelInfo
	{
		public int Size;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Platform;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Model;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Vendor;
	}
}
