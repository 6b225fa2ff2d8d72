/*
 * Declares plain data structs shaped for marshalling to and from native code, a progress callback
 * delegate that takes a percent, and a connection-state enum with fixed integer values. None of
 * these types has behaviour. Because C# structs default to sequential layout, the field order of
 * each struct is its native layout. Fields marked LPWStr marshal as pointers to null-terminated
 * UTF-16 strings. Most structs begin with a StructSize field, but NativeFindInfo and
 * NativeDriveInfo do not.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Contacts
{
    internal delegate void ProgressChangedHandler(int percent);

    /// <summary>
    /// The values are explicit and consecutive, from 272 to 274, so renumbering them changes the
    /// integer that any marshalled ConnectionState carries.
    /// </summary>
    internal enum ConnectionState : int
    {
        Connected = 272,
        Disconnected = 273,
        Pending = 274,
    }

    /// <summary>
    /// Reordering, adding or removing fields shifts the offset of every later field in the native
    /// layout.
    /// </summary>
    internal struct NativeBufferHeader
    {
        public int StructSize;
        public int Flags;
        public DeviceVersion Head;
        public DeviceVersion Tail;
        public int ItemCount;
        public DeviceVersion Cursor;
        public int Capacity;
        public DeviceVersion Anchor;
        /// <summary>
        /// These flags are declared as byte rather than bool, so each one takes a single byte; a
        /// bool field would marshal by default as a four-byte Win32 BOOL.
        /// </summary>
        public byte IsLocked;
        public IntPtr Handle;
        public byte IsReadOnly;
        public IntPtr Token;
    }

    internal struct NativeItemInfo
    {
        public int StructSize;
        public int Index;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        public int Attributes;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path;
    }

    /// <summary>
    /// Holds four slots, and each slot is a one-byte active flag followed by its handle, in the
    /// same order for every slot.
    /// </summary>
    internal struct NativeSlotTable
    {
        public int StructSize;
        public byte IsFirstActive;
        public IntPtr FirstHandle;
        public byte IsSecondActive;
        public IntPtr SecondHandle;
        public byte IsThirdActive;
        public IntPtr ThirdHandle;
        public byte IsFourthActive;
        public IntPtr FourthHandle;
    }

    internal struct NativeVolumeInfo
    {
        public int StructSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string VolumeName;
        public int SerialNumber;
        public IntPtr Reserved;
    }

    internal struct NativeFindInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileName;
        public int Attributes;
        /// <summary>
        /// FILETIME holds a count of 100-nanosecond intervals split into low and high 32-bit
        /// halves, so it has to be combined before it can become a DateTime.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string AlternateName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ShortName;
    }

    internal struct NativeDriveInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Label;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Vendor;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Product;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Revision;
        public int Flags;
        public IntPtr Handle;
    }

    internal struct NativeNameRecord
    {
        public int StructSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
    }

    internal struct NativeDimensions
    {
        public int StructSize;
        public int Left;
        public int Top;
        public int Right;
        public IntPtr Extra;
    }
}
