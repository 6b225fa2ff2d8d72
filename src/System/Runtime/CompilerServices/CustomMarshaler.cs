/*
 * Provides custom marshalers that move strings between managed code and native wide-character
 * buffers whose width depends on the platform. BSTRMarshaler and WSTRMarshaler choose once at
 * construction: UTF-32 implementations on Unix and MacOSX, UTF-16 ones elsewhere. Every
 * ICustomMarshaler call is then forwarded to the chosen implementation. Each marshaler hands out
 * one lazily created static instance from GetInstance, and the first call's cookie is the one
 * kept. UCS2Marshaler, UCS4Marshaler and UCS4BSTRMarshaler also refresh a StringBuilder registered
 * for the decoded pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler marks extension methods with this attribute; declaring it here lets them
    /// compile against a framework that lacks the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        {
        }
    }
}

namespace System.Runtime.InteropServices
{
    public sealed class BSTRMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// The shared UCS2BSTRMarshaler or UCS4BSTRMarshaler instance chosen in the constructor;
        /// every interface call forwards to it.
        /// </summary>
        private ICustomMarshaler _instance;
        private static ICustomMarshaler _globalInstance;

        public BSTRMarshaler(string cookie)
        {
            // MacOSX and Unix get the UTF-32 BSTR form, and every other platform gets the UTF-16
            // one.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.MacOSX:
                case PlatformID.Unix:
                    _instance = UCS4BSTRMarshaler.GetInstance(cookie);
                    break;
                default:
                    _instance = UCS2BSTRMarshaler.GetInstance(cookie);
                    break;
            }

        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return _instance.MarshalManagedToNative(managedObj);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return _instance.MarshalNativeToManaged(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            _instance.CleanUpNativeData(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
            _instance.CleanUpManagedData(managedObj);
        }

        public int GetNativeDataSize()
        {
            return _instance.GetNativeDataSize();
        }

        /// <summary>
        /// Returns one shared instance for the process; whichever cookie arrives first builds it,
        /// and later cookies have no effect.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_globalInstance == null)
                _globalInstance = new BSTRMarshaler(cookie);
            return _globalInstance;

        }

    }
    internal sealed class UCS2BSTRMarshaler : ICustomMarshaler
    {
        private static ICustomMarshaler _globalInstance;

        public UCS2BSTRMarshaler(string cookie)
        {
        }

        /// <summary>
        /// Accepts a string, or a StringBuilder whose current text is used; null or any other type
        /// yields IntPtr.Zero. The result comes from Marshal.StringToBSTR and is freed by
        /// CleanUpNativeData with FreeBSTR.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;

            String data = managedObj as String;
            StringBuilder sb = managedObj as StringBuilder;
            if (sb != null)
                data = sb.ToString();
            if (data != null)
                return Marshal.StringToBSTR(data);
            return IntPtr.Zero;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // A null pointer maps back to null rather than an empty string.
            if (pNativeData != IntPtr.Zero)
                return Marshal.PtrToStringBSTR(pNativeData);
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Only non-null pointers are freed, so a null string that was marshaled to zero needs
            // no cleanup.
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeBSTR(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_globalInstance == null)
                _globalInstance = new UCS2BSTRMarshaler(cookie);
            return _globalInstance;

        }
    }
    internal sealed partial class UCS2Marshaler : ICustomMarshaler
    {
        /// <summary>
        /// One instance per process, created on first use and shared by every WSTRMarshaler on
        /// platforms other than Unix and MacOSX.
        /// </summary>
        private static ICustomMarshaler _globalInstance;

        public UCS2Marshaler(string cookie)
        {
        }

        /// <summary>
        /// Keyed by native pointer; when a decoded pointer's entry is a StringBuilder, its text is
        /// replaced by the result, and CleanUpNativeData frees only pointers that have an entry.
        /// </summary>
        private static Dictionary<IntPtr, object> g_HGlobal_SB = new Dictionary<IntPtr, object>();

        public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                unsafe
                {
                    char* right;
                    // Scans 2-byte units up to the terminating zero; the pointer difference is in
                    // bytes, which the sbyte-based string constructor expects. For "ab" the scan
                    // stops 4 bytes in, so len is 4 and Encoding.Unicode yields two characters.
                    for (right = (char*)((void*)pNativeData); *right != '\0'; right++)
                    {
                    }
                    int len = ((int)(((long)right)) - ((int)(((long)((void*)pNativeData)))));
                    string strRet = new string(((sbyte*)((void*)pNativeData)), 0, len, Encoding.Unicode);
                    object oldStrOrSb = null;
                    if (g_HGlobal_SB.TryGetValue(pNativeData, out oldStrOrSb))
                    {
                        if (oldStrOrSb is StringBuilder)
                        {
                            StringBuilder sb = (StringBuilder)oldStrOrSb;
                            // Clearing and then appending updates the same builder object, so
                            // every holder of that reference sees the new text.
                            sb.Length = 0;
                            sb.Append(strRet);

                        }
                    }
                    return strRet;
                }
            }
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            unsafe
            {
                if (pNativeData != IntPtr.Zero)
                {
                    // Pointers without an entry are left alone; a registered one is removed from
                    // the map before its memory is released.
                    if (g_HGlobal_SB.ContainsKey(pNativeData))
                    {
                        g_HGlobal_SB.Remove(pNativeData);
                        Marshal.FreeCoTaskMem(pNativeData);
                        return;
                    }

                }
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_globalInstance == null)
                _globalInstance = new UCS2Marshaler(cookie);
            return _globalInstance;

        }
    }
    internal sealed partial class UCS4BSTRMarshaler : ICustomMarshaler
    {
        private static ICustomMarshaler _globalInstance;

        public UCS4BSTRMarshaler(string cookie)
        {
        }


        private static Dictionary<IntPtr, object> g_HGlobal_SB = new Dictionary<IntPtr, object>();

        public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                unsafe
                {

                    char* right = (char*)((void*)pNativeData);
                    // The 4 bytes before the text hold the length in bytes, and that count goes
                    // straight to the decoder; a prefix of 8 decodes as two UTF-32 characters.
                    // Zero or a negative value yields null, so an empty string comes back as null.
                    int len = *((int*)right - 1);
                    if (len > 0)
                    {
                        string strRet = new string(((sbyte*)((void*)pNativeData)), 0, len, Encoding.UTF32);
                        object oldStrOrSb = null;
                        if (g_HGlobal_SB.TryGetValue(pNativeData, out oldStrOrSb))
                        {
                            if (oldStrOrSb is StringBuilder)
                            {
                                StringBuilder sb = (StringBuilder)oldStrOrSb;
                                sb.Length = 0;
                                sb.Append(strRet);

                            }
                        }
                        return strRet;
                    }
                }
            }
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            unsafe
            {
                if (pNativeData != IntPtr.Zero)
                {

                    // Unlike the zero-terminated marshalers, this frees every non-null pointer,
                    // registered or not. It frees from 4 bytes earlier so the block that includes
                    // the length prefix is released.
                    g_HGlobal_SB.Remove(pNativeData);
                    byte* p = (byte*)pNativeData;
                    p -= 4;
                    Marshal.FreeCoTaskMem((IntPtr)((void*)p));

                }
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_globalInstance == null)
                _globalInstance = new UCS4BSTRMarshaler(cookie);
            return _globalInstance;

        }
    }
    internal sealed partial class UCS4Marshaler : ICustomMarshaler
    {
        private static ICustomMarshaler _globalInstance;

        public UCS4Marshaler(string cookie)
        {
        }

        private static Dictionary<IntPtr, object> g_HGlobal_SB = new Dictionary<IntPtr, object>();

        public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                unsafe
                {
                    uint* right;
                    // Steps in 4-byte units to a zero unit, so len counts bytes; for "ab" the scan
                    // stops after 8 bytes, and UTF-32 decoding of 8 bytes gives two characters.
                    for (right = (uint*)((void*)pNativeData); *right != 0; right++)
                    {
                    }
                    int len = ((int)(((long)right)) - ((int)(((long)((void*)pNativeData)))));
                    string strRet = new string(((sbyte*)((void*)pNativeData)), 0, len, Encoding.UTF32);
                    object oldStrOrSb = null;
                    if (g_HGlobal_SB.TryGetValue(pNativeData, out oldStrOrSb))
                    {
                        if (oldStrOrSb is StringBuilder)
                        {
                            StringBuilder sb = (StringBuilder)oldStrOrSb;
                            sb.Length = 0;
                            sb.Append(strRet);

                        }
                    }
                    return strRet;
                }
            }
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            unsafe
            {
                if (pNativeData != IntPtr.Zero)
                {
                    // As in UCS2Marshaler, only registered pointers are removed and freed with
                    // FreeCoTaskMem; others are not touched.
                    if (g_HGlobal_SB.ContainsKey(pNativeData))
                    {
                        g_HGlobal_SB.Remove(pNativeData);
                        Marshal.FreeCoTaskMem(pNativeData);
                        return;
                    }

                }
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_globalInstance == null)
                _globalInstance = new UCS4Marshaler(cookie);
            return _globalInstance;

        }
    }
    public sealed class WSTRMarshaler : ICustomMarshaler
    {
        private ICustomMarshaler _instance;
        private static ICustomMarshaler _globalInstance;

        public WSTRMarshaler(string cookie)
        {
            // Same platform choice as BSTRMarshaler, but with the zero-terminated forms, reusing
            // the shared UCS4Marshaler or UCS2Marshaler instance.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.MacOSX:
                case PlatformID.Unix:
                    _instance = UCS4Marshaler.GetInstance(cookie);
                    break;
                default:
                    _instance = UCS2Marshaler.GetInstance(cookie);
                    break;
            }
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return _instance.MarshalManagedToNative(managedObj);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return _instance.MarshalNativeToManaged(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            _instance.CleanUpNativeData(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
            _instance.CleanUpManagedData(managedObj);
        }

        public int GetNativeDataSize()
        {
            return _instance.GetNativeDataSize();
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            // As with BSTRMarshaler.GetInstance, the first cookie decides and later ones are
            // ignored.
            if (_globalInstance == null)
                _globalInstance = new WSTRMarshaler(cookie);
            return _globalInstance;
        }
    }


}
