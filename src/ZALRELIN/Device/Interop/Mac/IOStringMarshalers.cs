using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN.Device.Interop.Mac
{
    /// <summary>
    /// The managed-to-native halves of the io_name_t and io_string_t marshalers: the string goes
    /// into a fixed-size, NUL-terminated ANSI buffer from the COM task allocator (which
    /// CleanUpNativeData frees), cut to fit. A null string gives a null pointer.
    /// </summary>
    public sealed partial class IONameTMarshaler
    {
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return IOStringBuffer.Allocate(managedObj as string, NativeDataSize);
        }
    }

    public sealed partial class IOStringTMarshaler
    {
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return IOStringBuffer.Allocate(managedObj as string, IO_OBJECT_NAME_MAX_LENGTH);
        }
    }

    internal static class IOStringBuffer
    {
        internal static IntPtr Allocate(string value, int size)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.Default.GetBytes(value);
            int length = Math.Min(bytes.Length, size - 1);
            IntPtr buffer = Marshal.AllocCoTaskMem(size);
            Marshal.Copy(bytes, 0, buffer, length);
            Marshal.WriteByte(buffer, length, 0);
            return buffer;
        }
    }
}
