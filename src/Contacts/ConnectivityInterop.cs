using System;
using System.Runtime.InteropServices;

namespace Contacts
{
	// The Symbian phone is reached through Nokia's PC connectivity library (ConnAPI), a host that is
	// not part of this source and not installed on this machine. These are its calls as the Contacts
	// namespace makes them: device management (RapiNative), the phone's file system (NativeFileApi) and its
	// contacts and messages (ComNative). Where the library is absent, the first call throws
	// DllNotFoundException; RapiSession.Initialize catches it, so no phone is found.

	/// <summary>
	/// The device management layer: the device manager, its device list and notifications.
	/// </summary>
	internal static class RapiNative
	{
		/// <summary>Binds the library and answers the layer's version.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "DMAPI_GetAPIVersion", ExactSpelling = true)]
		public static extern int Load();

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "DMAPI_Initialize", ExactSpelling = true)]
		public static extern int Initialize(int version, int reserved);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "DMAPI_Terminate", ExactSpelling = true)]
		public static extern int Uninitialize(int reserved);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAOpenDM", ExactSpelling = true)]
		public static extern int CreateDeviceManager(ref IntPtr deviceManager);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONACloseDM", ExactSpelling = true)]
		public static extern int ReleaseDeviceManager(IntPtr deviceManager);

		/// <summary>State 0x10 registers the callback, 0x20 unregisters it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONARegisterNotifyCallback", ExactSpelling = true)]
		public static extern int SetCallback(IntPtr deviceManager, int state, SerialNumberCallback callback);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONARefreshDeviceList", ExactSpelling = true)]
		public static extern int RefreshDevices(IntPtr deviceManager, int options);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAGetDeviceCount", ExactSpelling = true)]
		public static extern int GetDeviceCount(IntPtr deviceManager, out int count);

		/// <summary>Fills devices with count device records; FreeDevices releases them.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAGetDevices", ExactSpelling = true)]
		public static extern int GetDevices(IntPtr deviceManager, ref int count, IntPtr devices);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeDeviceStructure", ExactSpelling = true)]
		public static extern int FreeDevices(int count, IntPtr devices);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetDevice", ExactSpelling = true)]
		public static extern int GetDeviceInfo(IntPtr deviceManager, string serialNumber, out NativeDriveInfo device);

		/// <summary>The phone's information of the given kind (0x10000: the general information).</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetDeviceInfo", ExactSpelling = true)]
		public static extern int GetStorageInfo(IntPtr deviceManager, string serialNumber, int kind, out StorageInfo info);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONARenameFriendlyName", ExactSpelling = true)]
		public static extern int SetDeviceName(IntPtr deviceManager, string serialNumber, string name);
	}

	/// <summary>
	/// The phone's file system: a connection to it (Claim/Release), folder and file listings, file
	/// information, copies, moves and reads.
	/// </summary>
	internal static class NativeFileApi
	{
		/// <summary>Binds the library and answers the layer's version.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "FSAPI_GetAPIVersion", ExactSpelling = true)]
		public static extern int Load();

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "FSAPI_Initialize", ExactSpelling = true)]
		public static extern int Initialize(int version, IntPtr reserved);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "FSAPI_Terminate", ExactSpelling = true)]
		public static extern int Uninitialize(IntPtr reserved);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAOpenFS", ExactSpelling = true)]
		public static extern int Claim(string serialNumber, ref int media, out IntPtr connection, ref int deviceId);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONACloseFS", ExactSpelling = true)]
		public static extern int Release(IntPtr connection);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONARefreshDeviceMemoryValues", ExactSpelling = true)]
		public static extern int GetConnectionId(IntPtr connection);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetMemoryValues", ExactSpelling = true)]
		public static extern int GetStorageSpace(IntPtr connection, string memory, out long available, out long total, out long used);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONADeleteFile", ExactSpelling = true)]
		public static extern int DeleteFile(IntPtr connection, string fileName, string directory);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONARenameFile", ExactSpelling = true)]
		public static extern int RenameFile(IntPtr connection, string fileName, string newName, string directory);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONACopyFile", ExactSpelling = true)]
		public static extern int CopyEx(IntPtr connection, int options, string fileName, string sourceDirectory, string target);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAMoveFile", ExactSpelling = true)]
		public static extern int MoveEx(IntPtr connection, int options, string fileName, string sourceDirectory, string target);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONACreateFolder", ExactSpelling = true)]
		public static extern int MakeDir(IntPtr connection, string name, string parentPath);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONADeleteFolder", ExactSpelling = true)]
		public static extern int DeleteDir(IntPtr connection, string name, int options, string parentPath);

		/// <summary>A folder's information; TerminateInfo releases it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetFolderInfo", ExactSpelling = true)]
		public static extern int GetFileInfoEx(IntPtr connection, int options, string name, string path, ref DeviceInfo2 info, FolderCallback callback);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetFolderInfo", ExactSpelling = true)]
		public static extern int GetFileInfoEx(IntPtr connection, int options, string name, string path, IntPtr info, FolderCallback callback);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeFolderInfo2Structure", ExactSpelling = true)]
		public static extern int TerminateInfo(ref DeviceInfo2 info);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeFolderInfo2Structure", ExactSpelling = true)]
		public static extern int TerminateInfo(IntPtr info);

		/// <summary>A file's information (a ContentMetadata at info); FreePtr releases it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAGetFileInfo", ExactSpelling = true)]
		public static extern int GetFileStats(IntPtr connection, string fileName, IntPtr info, string directory);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeFileInfoStructure", ExactSpelling = true)]
		public static extern int FreePtr(IntPtr info);

		/// <summary>Starts a listing of path (options 128: the phone's own names).</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAFindBegin", ExactSpelling = true)]
		public static extern int OpenFind(IntPtr connection, int options, ref IntPtr find, string path);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFindNextFile", ExactSpelling = true)]
		public static extern int GetNextFind(int find, IntPtr info);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFindNextFolder", ExactSpelling = true)]
		public static extern int GetNextDirFind(IntPtr find, IntPtr info);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeFolderInfoStructure", ExactSpelling = true)]
		public static extern int FreeFindInfo(IntPtr info);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFindEnd", ExactSpelling = true)]
		public static extern int CloseFind(IntPtr find);

		/// <summary>Reads the whole file into memory at data; UnmapView releases it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAReadFileInMemory", ExactSpelling = true)]
		public static extern int MapView(IntPtr connection, ref ContentMetadata file, out IntPtr data, int options, string directory);

		/// <summary>Writes length bytes at data as the file's content.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAWriteFileFromMemory", ExactSpelling = true)]
		public static extern int WriteView(IntPtr connection, ref ContentMetadata file, IntPtr data, int options, string directory);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CONAFreeFileData", ExactSpelling = true)]
		public static extern int UnmapView(IntPtr data);

		/// <summary>Reads the file in blocks of blockSize bytes, each handed to the callback.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CONAReadFileInBlocks", ExactSpelling = true)]
		public static extern int GetRange(IntPtr connection, ref ContentMetadata file, int options, FileSystemCallback callback, int blockSize, string directory);
	}

	/// <summary>
	/// The phone's contacts and messages: a database of one kind (1 contacts, 4 messages, 5
	/// multimedia messages), its folders and item ids, and an operation in which items are read,
	/// written and deleted.
	/// </summary>
	internal static class ComNative
	{
		/// <summary>Binds the library and answers the layer's version.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAAPI_GetAPIVersion", ExactSpelling = true)]
		public static extern int Load();

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAAPI_Initialize", ExactSpelling = true)]
		public static extern int Initialize(int version, int reserved);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAAPI_Terminate", ExactSpelling = true)]
		public static extern int Uninitialize(int reserved);

		/// <summary>Opens the database of the given kind on the phone with that serial number.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CAOpenCA", ExactSpelling = true)]
		public static extern int OpenDatabase(string serialNumber, ref int media, int kind, out IntPtr database);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CACloseCA", ExactSpelling = true)]
		public static extern int CloseDatabase(IntPtr database);

		/// <summary>State 0x10 registers the callback, 0x20 unregisters it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CARegisterNotifyCallback", ExactSpelling = true)]
		public static extern int SetCallback(IntPtr database, int state, ConnectionEventCallback callback);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAGetFolderInfo", ExactSpelling = true)]
		public static extern int GetFolderInfo(IntPtr database, ref NativeFileInfo folders);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAFreeFolderInfoStructure", ExactSpelling = true)]
		public static extern int FreeFolderInfo(ref NativeFileInfo folders);

		/// <summary>The ids of the items of a folder.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAGetIDList", ExactSpelling = true)]
		public static extern int GetIdList(IntPtr database, int folderId, int options, ref HandleInfo ids);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAFreeIdListStructure", ExactSpelling = true)]
		public static extern int FreeIdList(ref HandleInfo ids);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CABeginOperation", ExactSpelling = true)]
		public static extern int BeginOperation(IntPtr database, int options, out IntPtr operation);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CACommitOperations", ExactSpelling = true)]
		public static extern int CommitOperations(IntPtr operation, IntPtr callback);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAEndOperation", ExactSpelling = true)]
		public static extern int EndOperation(IntPtr operation);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CARenameFolder", ExactSpelling = true)]
		public static extern int RenameFolder(IntPtr operation, ref ItemIdentifier folder, string name);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CACreateFolder", ExactSpelling = true)]
		public static extern int CreateFolder(IntPtr operation, ref ItemIdentifier folder, string name);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CADeleteFolder", ExactSpelling = true)]
		public static extern int DeleteFolder(IntPtr operation, ref ItemIdentifier folder);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CADeleteItem", ExactSpelling = true)]
		public static extern int DeleteItem(IntPtr operation, ref ItemIdentifier item, int options);

		/// <summary>Writes an item's data of the given type (1: the item's own structure).</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAWriteItem", ExactSpelling = true)]
		public static extern int WriteItem(IntPtr operation, ref ItemIdentifier item, int options, int type, ref NativeSlotTable data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAWriteItem", ExactSpelling = true)]
		public static extern int WriteItem(IntPtr operation, ref ItemIdentifier item, int options, int type, IntPtr data);

		/// <summary>Reads an item's data of the given type into data; FreePimData releases it.</summary>
		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAReadItem", ExactSpelling = true)]
		public static extern int GetPimData(IntPtr operation, ref ItemIdentifier item, int options, int type, ref NativeSlotTable data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAReadItem", ExactSpelling = true)]
		public static extern int GetPimData(IntPtr operation, ref ItemIdentifier item, int options, int type, ref ObjectHeader data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAReadItem", ExactSpelling = true)]
		public static extern int GetPimData(IntPtr operation, ref ItemIdentifier item, int options, int type, ref ObjectDescriptor data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAFreeItemData", ExactSpelling = true)]
		public static extern int FreePimData(IntPtr database, int type, ref NativeSlotTable data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAFreeItemData", ExactSpelling = true)]
		public static extern int FreePimData(IntPtr database, int type, ref ObjectHeader data);

		[DllImport("ConnAPI", CallingConvention = CallingConvention.StdCall, EntryPoint = "CAFreeItemData", ExactSpelling = true)]
		public static extern int FreePimData(IntPtr database, int type, ref ObjectDescriptor data);
	}
}
