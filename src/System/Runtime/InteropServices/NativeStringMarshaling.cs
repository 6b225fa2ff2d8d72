using System.Collections.Generic;
using System.Text;

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Copies a string or StringBuilder into CoTaskMem with a zero terminator and records the
    /// pointer, so CleanUpNativeData frees it and MarshalNativeToManaged copies text written there
    /// back into the StringBuilder. A StringBuilder gets room for its whole capacity.
    /// </summary>
    internal static class NativeStringBuffer
    {
        internal static IntPtr Allocate(object managedObj, Encoding encoding, int charSize, bool lengthPrefix, Dictionary<IntPtr, object> registry)
        {
            StringBuilder sb = managedObj as StringBuilder;
            string data = sb != null ? sb.ToString() : managedObj as string;
            if (data == null)
                return IntPtr.Zero;

            byte[] bytes = encoding.GetBytes(data);
            int capacity = Math.Max(bytes.Length, sb != null ? sb.Capacity * charSize : 0);
            int prefix = lengthPrefix ? 4 : 0;
            IntPtr block = Marshal.AllocCoTaskMem(prefix + capacity + charSize);
            if (lengthPrefix)
                Marshal.WriteInt32(block, bytes.Length);
            IntPtr text = block + prefix;
            Marshal.Copy(bytes, 0, text, bytes.Length);
            for (int i = 0; i < charSize; i++)
                Marshal.WriteByte(text, bytes.Length + i, 0);
            registry[text] = managedObj;
            return text;
        }
    }

    internal sealed partial class UCS2Marshaler
    {
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return NativeStringBuffer.Allocate(managedObj, Encoding.Unicode, 2, false, g_HGlobal_SB);
        }
    }

    /// <summary>
    /// A UTF-32 BSTR: a 4-byte byte count, then the text; the pointer handed out is past the count.
    /// </summary>
    internal sealed partial class UCS4BSTRMarshaler
    {
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return NativeStringBuffer.Allocate(managedObj, Encoding.UTF32, 4, true, g_HGlobal_SB);
        }
    }

    internal sealed partial class UCS4Marshaler
    {
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return NativeStringBuffer.Allocate(managedObj, Encoding.UTF32, 4, false, g_HGlobal_SB);
        }
    }
}
