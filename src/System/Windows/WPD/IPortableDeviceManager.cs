/*
 * Declares COM interop bindings for the Windows Portable Devices API. They cover the device
 * manager, which lists connected devices and reads their names, and the property-bag and
 * collection interfaces, which carry typed values keyed by tagpropertykey. Each interface is
 * IUnknown-based, so the runtime calls its methods by vtable slot in declaration order. The
 * CoClass attribute lets code write new on the interface to create the matching coclass. Methods
 * without PreserveSig turn a failing HRESULT into an exception, while the PreserveSig ones return
 * it as an int for the caller to check.
 */
namespace System.Windows.WPD {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text;

    //  Declaration of interfaces
    [ComImport, Guid("a1567595-4c2f-4574-a6fa-ecef917b9a40"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(typeof(PortableDeviceManager))]
    public interface IPortableDeviceManager {
        /// <summary>
        /// Fills the array with pointers to native device-ID strings, not managed strings, so
        /// callers must convert each entry; the ref count carries the array size in and the device
        /// count out.
        /// </summary>
        void GetDevices(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pPnPDeviceIDs, ref int pcPnPDeviceIDs);

        void RefreshDeviceList();

        /// <summary>
        /// The StringBuilder receives the name and the ref count passes its capacity in characters;
        /// the description and manufacturer methods below use the same buffer-and-count pattern.
        /// </summary>
        void GetDeviceFriendlyName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID, StringBuilder pDeviceFriendlyName, [In, Out]ref int pcchDeviceFriendlyName);

        void GetDeviceDescription(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID, StringBuilder pDeviceDescription, [In, Out] ref int pcchDeviceDescription);

        void GetDeviceManufacturer(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID, StringBuilder pDeviceManufacturer, [In, Out] ref int pcchDeviceManufacturer);

        /// <summary>
        /// pData is a ref to a single byte, so callers pass the first element of a buffer and put
        /// its size in bytes in pcbData; pdwType receives the value's type code.
        /// </summary>
        void GetDeviceProperty(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszDevicePropertyName,
            [In, Out] ref byte pData,
            [In, Out] ref uint pcbData,
            [In, Out] ref uint pdwType);

        void GetPrivateDevices(IntPtr[] pPnPDeviceIDs, [In, Out] ref int pcPnPDeviceIDs);
    }

    [ComImport, Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(typeof(PortableDeviceValues)), ComConversionLoss]
    public interface IPortableDeviceValues {
        /// <summary>
        /// Members here must keep this order, since each maps to a fixed vtable slot; inserting or
        /// moving one shifts every later call onto the wrong native method.
        /// </summary>
        void GetCount([In] ref uint pcelt);
        void GetAt(
            [In] uint index,
            [In, Out] ref tagpropertykey pKey,
            [In, Out] ref PropVariant pValue);

        void SetValue(
            [In] ref tagpropertykey key,
            [In] ref PropVariant pValue);

        /// <summary>
        /// Returns the raw HRESULT instead of throwing, so a failed lookup, such as for an absent
        /// key, shows up as a negative result; check it before using pValue.
        /// </summary>
        [PreserveSig]
        int GetValue([In] ref tagpropertykey key, out PropVariant pValue);

        void SetStringValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.LPWStr)] string Value);

        /// <summary>
        /// The LPWStr out parameter is converted to a managed string by the marshaller; as with
        /// GetValue, failure comes back as the returned HRESULT.
        /// </summary>
        [PreserveSig]
        int GetStringValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.LPWStr)] out string pValue);

        void SetUnsignedIntegerValue(
            [In] ref tagpropertykey key,
            [In] uint Value);

        void GetUnsignedIntegerValue(
            [In] ref tagpropertykey key, out uint pValue);

        void SetSignedIntegerValue(
            [In] ref tagpropertykey key,
            [In] int Value);

        void GetSignedIntegerValue(
            [In] ref tagpropertykey key, out int pValue);

        void SetUnsignedLargeIntegerValue(
            [In] ref tagpropertykey key,
            [In] ulong Value);

        void GetUnsignedLargeIntegerValue(
            [In] ref tagpropertykey key, out ulong pValue);

        void SetSignedLargeIntegerValue(
            [In] ref tagpropertykey key,
            [In] long Value);

        void GetSignedLargeIntegerValue(
            [In] ref tagpropertykey key, out long pValue);

        void SetFloatValue(
            [In] ref tagpropertykey key,
            [In] float Value);

        void GetFloatValue(
            [In] ref tagpropertykey key, out float pValue);

        /// <summary>
        /// MarshalAs Error passes the int through as an HRESULT value.
        /// </summary>
        void SetErrorValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Error)] int Value);

        void GetErrorValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Error)] out int pValue);

        void SetKeyValue(
            [In] ref tagpropertykey key,
            [In] ref tagpropertykey Value);

        void GetKeyValue(
            [In] ref tagpropertykey key, out tagpropertykey pValue);

        /// <summary>
        /// The boolean travels as an int, following the Win32 BOOL convention where zero is false
        /// and any other value is true; GetBoolValue below returns its HRESULT rather than
        /// throwing.
        /// </summary>
        void SetBoolValue(
            [In] ref tagpropertykey key,
            [In] int Value);

        [PreserveSig]
        int GetBoolValue(
            [In] ref tagpropertykey key, out int pValue);

        void SetIUnknownValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pValue);

        void GetIUnknownValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppValue);

        void SetGuidValue(
            [In] ref tagpropertykey key,
            [In] ref Guid Value);

        void GetGuidValue(
            [In] ref tagpropertykey key, out Guid pValue);

        /// <summary>
        /// As with GetDeviceProperty, the buffer is passed as a ref to its first byte, with its
        /// length in cbValue.
        /// </summary>
        void SetBufferValue(
            [In] ref tagpropertykey key,
            [In] ref byte pValue,
            [In] uint cbValue);

        /// <summary>
        /// ppValue points to native memory holding pcbValue bytes, which callers copy out, for
        /// example with Marshal.Copy, before using it.
        /// </summary>
        void GetBufferValue(
            [In] ref tagpropertykey key,
            out IntPtr ppValue,
            out uint pcbValue);

        void SetIPortableDeviceValuesValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValue);

        void GetIPortableDeviceValuesValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppValue);

        void SetIPortableDevicePropVariantCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pValue);

        void GetIPortableDevicePropVariantCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDevicePropVariantCollection ppValue);

        void SetIPortableDeviceKeyCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceKeyCollection pValue);

        void GetIPortableDeviceKeyCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceKeyCollection ppValue);

        void SetIPortableDeviceValuesCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValuesCollection pValue);

        void GetIPortableDeviceValuesCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValuesCollection ppValue);

        void RemoveValue([In] ref tagpropertykey key);
        void CopyValuesFromPropertyStore([In, MarshalAs(UnmanagedType.Interface)] object pStore);
        void CopyValuesToPropertyStore([In, MarshalAs(UnmanagedType.Interface)] object pStore);
        void Clear();
    }

    [ComImport, Guid("89B2E422-4F1B-4316-BCEF-A44AFEA83EB3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(typeof(PortableDevicePropVariantCollection))]
    public interface IPortableDevicePropVariantCollection {
        void GetCount([In] ref uint pcElems);
        void GetAt([In] uint dwIndex, [In] ref PropVariant pValue);
        void Add([In] ref PropVariant pValue);
        /// <summary>
        /// The element VARTYPE is exchanged as a ushort, both here and in ChangeType.
        /// </summary>
        void GetType(out ushort pvt);
        void ChangeType([In] ushort vt);
        void Clear();
        void RemoveAt([In] uint dwIndex);
    }

    [ComImport, Guid("6E3F2D79-4E07-48C4-8208-D8C2E5AF4A99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(typeof(PortableDeviceValuesCollection))]
    public interface IPortableDeviceValuesCollection {
        void GetCount([In] ref uint pcElems);
        void GetAt([In] uint dwIndex, [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppValues);
        void Add([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues);
        void Clear();
        void RemoveAt([In] uint dwIndex);
    }

    /// <summary>
    /// Pack = 4 and the field order mirror the native PROPERTYKEY: a 16-byte format GUID followed
    /// by a 4-byte property id, 20 bytes in all, which every keyed call above passes by ref.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagpropertykey {
        public Guid fmtid;
        public uint pid;
    }
}
