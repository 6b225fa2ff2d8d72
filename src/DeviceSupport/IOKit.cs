/*
 * Declares the native entry points this code calls in macOS IOKit and the system library, together
 * with the table, record and enum layouts those calls exchange, and a custom marshaler for IOKit
 * strings. Every native signature sits in the static IoKitNative class. Its static constructor
 * fills the three CFUUID fields before any member of the class is first used. The interface table
 * classes mirror native function tables, so a pointer read from native memory can be turned into
 * callable delegates. IOStringTMarshaler converts native ANSI string pointers to managed strings
 * and frees the native buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ZALRELIN.Apple.CoreFoundation;
using ZALRELIN.Device.Interop.Mac;
using ZALRELIN.Serialization;

namespace DeviceSupport {
    // see https://developer.apple.com/reference/kernel/iokit

    #region PInvokes

    internal static class IoKitNative {

        #region Class Members

        /// <summary>
        /// "/System/Library/Frameworks/IOKit.framework/IOKit"
        /// </summary>
        private const string IOKitLibraryPath = "/System/Library/Frameworks/IOKit.framework/IOKit";

        /// <summary>
        /// "/usr/lib/libSystem.dylib"
        /// </summary>
        private const string SystemLibraryPath = "/usr/lib/libSystem.dylib";

        /// <summary>
        /// Set only in the static constructor. The first two are passed as the type and interface
        /// arguments when creating plug-in interfaces; the third is the USB device interface asked
        /// of the plug-in through QueryInterface.
        /// </summary>
        public static readonly CFUUID PlugInTypeId;
        public static readonly CFUUID PlugInInterfaceId;
        public static readonly CFUUID DeviceInterfaceId;

        #endregion Class Members

        #region IOKit Functions

        /// <summary>
        /// The out value is a raw port pointer rather than a safe handle, so the caller must return
        /// it with MachPortDeallocate and MachTaskSelf.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOMasterPort")]
        public static extern kern_return_t IOMasterPort(int masterPort, out IntPtr ioKit);

        /// <summary>
        /// The name is passed as a null-terminated ANSI string, and the returned matching
        /// dictionary comes back as a raw pointer.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceMatching")]
        public static extern IntPtr IOServiceMatching([MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceRequestProbe")]
        public static extern kern_return_t IOServiceRequestProbe(SafeIoObjectHandle service,
                                                                 SwitchState options);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceWaitQuiet")]
        public static extern kern_return_t IOServiceWaitQuiet(SafeIoObjectHandle service,
                                                              ref TimeSpec waitTime);

        /// <summary>
        /// Only the notification port is wrapped in a safe handle; the run loop source below comes
        /// back as a raw pointer.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IONotificationPortCreate")]
        public static extern SafeIoObjectHandle IONotificationPortCreate(IntPtr ioKit);

        [DllImport(IOKitLibraryPath, EntryPoint = "IONotificationPortDestroy")]
        public static extern void IONotificationPortDestroy(SafeIoObjectHandle notify);

        [DllImport(IOKitLibraryPath, EntryPoint = "IONotificationPortGetRunLoopSource")]
        public static extern IntPtr IONotificationPortGetRunLoopSource(SafeIoObjectHandle notify);

        /// <summary>
        /// The delegate passed as callback must stay reachable for as long as native code can call
        /// it, or the runtime may collect it while the notification is still registered.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceAddMatchingNotification")]
        public static extern kern_return_t IOServiceAddMatchingNotification(SafeIoObjectHandle notifyPort,
                                         string type, IntPtr match, DeviceIteratorCallback callback,
                                         IntPtr refCon, out IntPtr notification);

        /// <summary>
        /// These three take raw pointers, so they fit values obtained as IntPtr, such as the child
        /// iterator below.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOObjectRelease")]
        public static extern kern_return_t IOObjectRelease(IntPtr obj);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOObjectRetain")]
        public static extern kern_return_t IOObjectRetain(IntPtr obj);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOObjectGetRetainCount")]
        public static extern int IOObjectGetRetainCount(IntPtr obj);

        /// <summary>
        /// IOKit returns a zero object when the iterator is exhausted, so callers should stop at an
        /// invalid handle.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOIteratorNext")]
        public static extern SafeIoObjectHandle IOIteratorNext(SafeIoIteratorHandle iterator);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOIteratorReset")]
        public static extern void IOIteratorReset(SafeIoIteratorHandle iterator);

        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryCreateCFProperties")]
        public static extern kern_return_t IORegistryEntryCreateCFProperties(SafeIoObjectHandle entry,
                                out NSDictionary properties, IntPtr allocator, uint options);

        /// <summary>
        /// Unlike IOServiceGetMatchingServices, the child iterator comes back as a raw IntPtr,
        /// which the caller must release itself.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryGetChildIterator")]
        public static extern kern_return_t IORegistryEntryGetChildIterator(SafeIoObjectHandle entry,
                                            string plane, out IntPtr iterator);

        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryFromPath")]
        public static extern SafeIoObjectHandle IORegistryEntryFromPath(IntPtr mainPort,
                                                                [MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// Native code writes into the builder's buffer, so the builder must be created with enough
        /// capacity for the longest name or path first; the same applies to IOObjectGetClass and
        /// IORegistryEntryGetPath.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryGetName")]
        public static extern kern_return_t IORegistryEntryGetName(SafeIoObjectHandle entry,
                                                                  [Out] StringBuilder name);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOObjectGetClass")]
        public static extern kern_return_t IOObjectGetClass(SafeIoObjectHandle obj,
                                                            [Out] StringBuilder className);

        /// <summary>
        /// The flags are read as a 64-bit value, matching the ulong base type of ServiceStateFlags.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceGetState")]
        public static extern kern_return_t IOServiceGetState(SafeIoObjectHandle service,
                        out ServiceStateFlags state);

        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryGetParentEntry")]
        public static extern kern_return_t IORegistryEntryGetParentEntry(SafeIoObjectHandle entry,
                                         string plane, out SafeIoObjectHandle parent);

        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryGetRootEntry")]
        public static extern SafeIoObjectHandle IORegistryGetRootEntry(IntPtr mainPort);

        [DllImport(IOKitLibraryPath, EntryPoint = "IORegistryEntryGetPath")]
        public static extern kern_return_t IORegistryEntryGetPath(SafeIoObjectHandle entry,
                                                                string plane,
                                                                [Out] StringBuilder path);

        /// <summary>
        /// The bool result is marshalled with the default four-byte Boolean conversion, so any
        /// nonzero native value reads as true.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOObjectConformsTo")]
        public static extern bool IOObjectConformsTo(SafeIoObjectHandle entry, string className);

        [DllImport(IOKitLibraryPath, EntryPoint = "IOServiceGetMatchingServices")]
        public static extern kern_return_t IOServiceGetMatchingServices(IntPtr ioKit,
                                           IntPtr matchPropertyList, out SafeIoIteratorHandle iterator);

        /// <summary>
        /// The two type pointers are meant to be the native pointers of CFUUID values, such as the
        /// static fields set below; the plug-in comes back through value, and order receives the
        /// score.
        /// </summary>
        [DllImport(IOKitLibraryPath, EntryPoint = "IOCreatePlugInInterfaceForService")]
        public static extern kern_return_t IOCreatePlugInInterfaceForService(SafeIoObjectHandle service,
                                       IntPtr pluginType, IntPtr interfaceType, out IntPtr value, out int order);

        [DllImport(IOKitLibraryPath, EntryPoint = "IODestroyPlugInInterface")]
        public static extern kern_return_t IODestroyPlugInInterface(IntPtr value);

        /// <summary>
        /// Pairs with MachTaskSelf to give back a port right, such as the one IOMasterPort returns.
        /// </summary>
        [DllImport(SystemLibraryPath, EntryPoint = "mach_port_deallocate")]
        public static extern kern_return_t MachPortDeallocate(IntPtr task,
                                                              IntPtr name);

        [DllImport(SystemLibraryPath, EntryPoint = "mach_task_self")]
        public static extern IntPtr MachTaskSelf();

        #endregion IOKit Functions

        /// <summary>
        /// Builds each identifier from its sixteen constant bytes, so the fields are set before any
        /// member of IoKitNative is first used.
        /// </summary>
        static IoKitNative()
        {
            PlugInTypeId = CFUUID.GetConstantUUID(0x9D, 0xC7, 0xB7, 0x80, 0x9E, 0xC0, 0x11, 0xD4,
                                                  0xA5, 0x4F, 0x00, 0x0A, 0x27, 0x05, 0x28, 0x61);
            PlugInInterfaceId = CFUUID.GetConstantUUID(0xC2, 0x44, 0xE8, 0x58, 0x10, 0x9C, 0x11, 0xD4,
                                                 0x91, 0xD4, 0x00, 0x50, 0xE4, 0xC6, 0x42, 0x6F);
            DeviceInterfaceId = CFUUID.GetConstantUUID(0x5C, 0x81, 0x87, 0xD0, 0x9E, 0xF3, 0x11, 0xD4,
                                               0x8B, 0x45, 0x00, 0x0A, 0x27, 0x05, 0x28, 0x61);
        }

        #region Interface Tables

        /// <summary>
        /// Read from native memory, each function pointer slot becomes a delegate of the matching
        /// type; Reserved keeps the first slot so QueryInterface lands on the second.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class IUnknownVtbl {
            public IntPtr Reserved;
            public QueryInterfaceFn QueryInterface;
            public AddRefFn AddRef;
            public ReleaseFn Release;

            /// <summary>
            /// The interface id is passed by value as raw bytes, not as a CFUUID reference; the
            /// result is an HRESULT-style int and the new interface pointer comes back through ppv.
            /// </summary>
            public delegate int QueryInterfaceFn(IntPtr thisPointer, CFUUIDBytes iid, out IntPtr ppv);

            public delegate int ReleaseFn(IntPtr thisPointer);

            public delegate int AddRefFn(IntPtr thisPointer);
        }

        /// <summary>
        /// Version and Revision sit between the IUnknown entries and Probe. With default packing
        /// the next pointer is aligned to its natural size, matching the native table layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class PlugInVtbl : IUnknownVtbl {
            public ushort Version;
            public ushort Revision;
            public ProbeFn Probe;
            public StartFn Start;
            public StopFn Stop;

            public delegate kern_return_t StopFn(IntPtr thisPointer);

            /// <summary>
            /// Probe fills order with a score, in the same way IOCreatePlugInInterfaceForService
            /// does.
            /// </summary>
            public delegate kern_return_t ProbeFn(IntPtr thisPointer, IntPtr propertyTable,
                                                  SafeIoObjectHandle service, out int order);

            public delegate kern_return_t StartFn(IntPtr thisPointer, IntPtr propertyTable, SafeIoObjectHandle service);
        }

        /// <summary>
        /// Holds a single pointer-sized field, so reading one from an address yields the pointer
        /// stored there, such as the table pointer at the start of an interface object.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class NativePointerBox {
            public IntPtr Handle;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DeviceInterfaceVtbl : IUnknownVtbl {
            /// <summary>
            /// These private slots only hold the table offsets so that Open, Close, ResetDevice and
            /// DeviceRequest land on the right entries; the count and order must match the native
            /// interface table exactly, or calls go to the wrong function.
            /// </summary>
            private IntPtr _unusedSlot1;
            private IntPtr _unusedSlot2;
            private IntPtr _unusedSlot3;
            private IntPtr _unusedSlot4;
            /// <summary>
            /// With four IUnknown slots and four private slots before it, Open sits at slot 8,
            /// which is 64 bytes in on a 64-bit process; Close follows at 72.
            /// </summary>
            public SimpleCommandFn Open;
            public SimpleCommandFn Close;
            private IntPtr _unusedSlot5;
            private IntPtr _unusedSlot6;
            private IntPtr _unusedSlot7;
            private IntPtr _unusedSlot8;
            private IntPtr _unusedSlot9;
            private IntPtr _unusedSlot10;
            private IntPtr _unusedSlot11;
            private IntPtr _unusedSlot12;
            private IntPtr _unusedSlot13;
            private IntPtr _unusedSlot14;
            private IntPtr _unusedSlot15;
            private IntPtr _unusedSlot16;
            private IntPtr _unusedSlot17;
            private IntPtr _unusedSlot18;
            private IntPtr _unusedSlot19;
            /// <summary>
            /// After the thirteen private slots, ResetDevice is slot 23 and DeviceRequest slot 24,
            /// which is 184 and 192 bytes in on a 64-bit process.
            /// </summary>
            public SimpleCommandFn ResetDevice;
            public RequestCommandFn DeviceRequest;
            /// <summary>
            /// The trailing slots do not move any callable entry, but they bring the table to 27
            /// pointers, which sets how many bytes a structure read covers.
            /// </summary>
            private IntPtr _unusedSlot20;
            private IntPtr _unusedSlot21;

            /// <summary>
            /// Open, Close and ResetDevice share this shape: a single call on the interface pointer
            /// that returns a kernel status.
            /// </summary>
            public delegate kern_return_t SimpleCommandFn(IntPtr thisPointer);

            /// <summary>
            /// Passing by ref hands native code a pointer to the caller's struct, so values written
            /// back, such as LengthDone, show up in the caller's copy.
            /// </summary>
            public delegate kern_return_t RequestCommandFn(IntPtr thisPointer, ref IOUSBDevRequest req);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class NativeRefBox {
            public IntPtr Handle;
        }

        /// <summary>
        /// With Pack = 1 the record takes nine bytes: two bytes, a two-byte word at offset 2, then
        /// five bytes from offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DeviceInfoRecord {
            public byte FirstByte;
            public byte SecondByte;
            public ushort Word;
            public byte ThirdByte;
            public byte FourthByte;
            public byte FifthByte;
            public byte SixthByte;
            public byte SeventhByte;
        }

        #endregion Interface Tables

        #region Data Types

        /// <summary>
        /// Carries the caller's refcon back with the completion status and one argument pointer.
        /// </summary>
        public delegate void IoAsyncCallback(IntPtr refcon, kern_return_t result, IntPtr arg0);

        /// <summary>
        /// Pack = 1 keeps the fields with no padding, so Data starts eight bytes in; changing a
        /// field width shifts every later field the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IOUSBDevRequest {
            public byte RequestType;
            public byte Request;
            public ushort Value;
            public ushort Index;
            public ushort Length;
            /// <summary>
            /// Data points to a caller-owned buffer of at least Length bytes, and that buffer must
            /// stay in place until the request returns; LengthDone follows at 8 plus the pointer
            /// size, which is 16 on 64-bit.
            /// </summary>
            public IntPtr Data;
            public uint LengthDone;
        }

        /// <summary>
        /// Four unpadded two-byte fields make eight bytes in this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceIdentity {
            public ushort VendorId;
            public ushort ProductId;
            public ushort VersionNumber;
            public ushort ReleaseNumber;
        }

        /// <summary>
        /// Passed by ref to IOServiceWaitQuiet; a wait of 1.5 seconds is Seconds = 1 and
        /// Nanoseconds = 500000000.
        /// </summary>
        public struct TimeSpec {
            public int Seconds;
            public int Nanoseconds;
        }

        /// <summary>
        /// The uint base type makes the value match the options argument of IOServiceRequestProbe.
        /// </summary>
        public enum SwitchState : uint {
            Off = 0,
            On = 1
        }

        [Flags]
        public enum ServiceStateFlags : ulong {
            None = 0,
            Active = 1,
            Opened = 2,
            Busy = 4,
            Inactive = 8,
            Terminated = 16
        }

        #endregion Data Types
    }

    #endregion PInvokes
}

namespace ZALRELIN.Device.Interop.Mac {
    #region Marshaling

    public sealed partial class IOStringTMarshaler : ICustomMarshaler {
        /// <summary>
        /// Reported as the native data size, so the runtime treats each native string as a 512-byte
        /// buffer.
        /// </summary>
        const int IO_OBJECT_NAME_MAX_LENGTH = 512;

        private static IOStringTMarshaler _marshaler;

        /// <summary>
        /// The cookie is accepted but not stored, so every instance behaves the same.
        /// </summary>
        public IOStringTMarshaler(string cookie)
        {
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // A zero pointer maps to null instead of an empty string; otherwise the bytes are read
            // as ANSI up to the first null.
            if (pNativeData != System.IntPtr.Zero) {
                return Marshal.PtrToStringAnsi(pNativeData);
            }
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != System.IntPtr.Zero) {
                // The buffer must come from the COM task allocator, for example
                // Marshal.AllocCoTaskMem, or freeing it here is invalid.
                Marshal.FreeCoTaskMem(pNativeData);
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
            // Nothing to do since all data can be garbage collected.
        }

        public int GetNativeDataSize()
        {
            return IO_OBJECT_NAME_MAX_LENGTH;
        }


        /// <summary>
        /// The first call creates the instance and later calls return that same object whatever
        /// cookie they pass.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_marshaler == null) {
                _marshaler = new IOStringTMarshaler(cookie);
            }

            return _marshaler;
        }
    }

    #endregion Marshaling
}
