namespace System.Windows.WPD {
    using System;
    using System.Runtime.InteropServices;

    // The Windows Portable Devices API (PortableDeviceApi and PortableDeviceTypes) as PortableDeviceHelper,
    // WpdDevice and WpdObject call it: the interfaces up to the last method called (the slots before
    // it fix its place in the table), the classes that create them, the property keys and GUIDs.

    [ComImport, Guid("625e2df8-6392-4cf0-9ad1-3cfa5f17775c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDevice {
        void Open([In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pClientInfo);

        void SendCommand([In] uint dwFlags, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pParameters,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppResults);

        void Content([MarshalAs(UnmanagedType.Interface)] out IPortableDeviceContent ppContent);
    }

    [ComImport, Guid("6a96ed84-7c73-4480-9938-bf5af477d426"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceContent {
        void EnumObjects([In] uint dwFlags, [In, MarshalAs(UnmanagedType.LPWStr)] string pszParentObjectID,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pFilter, [MarshalAs(UnmanagedType.Interface)] out IEnumPortableDeviceObjectIDs ppEnum);

        void Properties([MarshalAs(UnmanagedType.Interface)] out IPortableDeviceProperties ppProperties);

        void Transfer([MarshalAs(UnmanagedType.IUnknown)] out object ppResources);

        /// <summary>
        /// ppszObjectID receives the new object's id.
        /// </summary>
        void CreateObjectWithPropertiesOnly([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues,
            [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string ppszObjectID);

        void CreateObjectWithPropertiesAndData([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppData, [In, Out] ref uint pdwOptimalWriteBufferSize,
            [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string ppszCookie);

        void Delete([In] DELETE_OBJECT_OPTIONS dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pObjectIDs,
            [In, Out, MarshalAs(UnmanagedType.Interface)] ref IPortableDevicePropVariantCollection ppResults);
    }

    [ComImport, Guid("7f6d695c-03df-4439-a809-59266beee3a6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceProperties {
        void GetSupportedProperties([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceKeyCollection ppKeys);

        void GetPropertyAttributes([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In] ref tagpropertykey Key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppAttributes);

        void GetValues([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceKeyCollection pKeys,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppValues);

        void SetValues([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppResults);
    }

    [ComImport, Guid("dada2357-e0ad-492e-98db-dd61c53ba353"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceKeyCollection {
        void GetCount([In, Out] ref uint pcElems);

        void GetAt([In] uint dwIndex, [In, Out] ref tagpropertykey pKey);

        void Add([In] ref tagpropertykey Key);
    }

    [ComImport, Guid("10ece955-cf41-4728-bfa0-41eedf1bbf19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPortableDeviceObjectIDs {
        /// <summary>
        /// pcFetched is 0 once the enumeration has no more ids.
        /// </summary>
        void Next([In] uint cObjects, [MarshalAs(UnmanagedType.LPWStr)] out string pObjIDs, [In, Out] ref uint pcFetched);
    }

    [ComImport, Guid("0af10cec-2ecd-4b92-9581-34f6ae0637f3"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceManager {
    }

    [ComImport, Guid("728a21c5-3d9e-48d7-9810-864848f0f404"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDevice {
    }

    [ComImport, Guid("0c15d503-d017-47ce-9016-7b3f978721cc"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceValues {
    }

    [ComImport, Guid("08a99e2f-6d6d-4b80-af5a-baf2bcbe4cb9"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDevicePropVariantCollection {
    }

    [ComImport, Guid("3882134d-14cf-4220-9cb4-435f86d83f60"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceValuesCollection {
    }

    /// <summary>
    /// Created with new as an IPortableDeviceKeyCollection: the class behind it is
    /// PortableDeviceKeyCollectionClass.
    /// </summary>
    [ComImport, Guid("dada2357-e0ad-492e-98db-dd61c53ba353"), CoClass(typeof(PortableDeviceKeyCollectionClass))]
    public interface PortableDeviceKeyCollection : IPortableDeviceKeyCollection {
    }

    [ComImport, Guid("de2d022d-2480-43be-97f0-d1fa2cf98f4f"), ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceKeyCollectionClass {
    }

    public enum DELETE_OBJECT_OPTIONS {
        NO_RECURSION = 0,
        WITH_RECURSION = 1
    }

    /// <summary>
    /// A PROPVARIANT: the type, three reserved words, and a union two pointers wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PropVariant {
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr p;
        public IntPtr p2;

        private const ushort VT_EMPTY = 0, VT_I4 = 3, VT_BOOL = 11, VT_UI4 = 19, VT_UI8 = 21, VT_LPWSTR = 31, VT_CLSID = 72;

        /// <summary>
        /// A string as VT_LPWSTR (object ids go so); the string is copied to COM task memory.
        /// </summary>
        public static PropVariant FromObject(object value) {
            string text = value as string;
            if (text == null) {
                throw new NotSupportedException("Only strings go into a PropVariant here.");
            }
            PropVariant pv = new PropVariant();
            pv.vt = VT_LPWSTR;
            pv.p = Marshal.StringToCoTaskMemUni(text);
            return pv;
        }

        /// <summary>
        /// The value of the types that WPD properties use; null for an empty or other type.
        /// </summary>
        public object Value {
            get {
                long low = p.ToInt64();
                switch (vt) {
                    case VT_LPWSTR:
                        return Marshal.PtrToStringUni(p);
                    case VT_I4:
                        return (int)low;
                    case VT_UI4:
                        return (uint)low;
                    case VT_UI8:
                        return IntPtr.Size == 8 ? (ulong)low : ((ulong)(uint)p2.ToInt32() << 32) | (uint)low;
                    case VT_BOOL:
                        return (short)low != 0;
                    case VT_CLSID:
                        return (Guid)Marshal.PtrToStructure(p, typeof(Guid));
                    default:
                        return null;
                }
            }
        }
    }

    public static class PortableDeviceKeys {
        private static readonly Guid ClientKeys = new Guid("204d9f0c-2292-4080-9f42-40664e70f859");
        private static readonly Guid ObjectKeys = new Guid("ef6b490d-5cd8-437a-affc-da8b60ee4a3c");
        private static readonly Guid DeviceKeys = new Guid("26d4979a-e643-4626-9e2b-736dc0c92fdc");

        // Fields, not read-only: the API takes them by ref.
        public static tagpropertykey WPD_CLIENT_NAME = Key(ClientKeys, 2);
        public static tagpropertykey WPD_CLIENT_MAJOR_VERSION = Key(ClientKeys, 3);
        public static tagpropertykey WPD_CLIENT_MINOR_VERSION = Key(ClientKeys, 4);
        public static tagpropertykey WPD_CLIENT_REVISION = Key(ClientKeys, 5);
        public static tagpropertykey WPD_CLIENT_SECURITY_QUALITY_OF_SERVICE = Key(ClientKeys, 8);
        public static tagpropertykey WPD_OBJECT_ID = Key(ObjectKeys, 2);
        public static tagpropertykey WPD_OBJECT_PARENT_ID = Key(ObjectKeys, 3);
        public static tagpropertykey WPD_OBJECT_NAME = Key(ObjectKeys, 4);
        public static tagpropertykey WPD_OBJECT_PERSISTENT_UNIQUE_ID = Key(ObjectKeys, 5);
        public static tagpropertykey WPD_OBJECT_FORMAT = Key(ObjectKeys, 6);
        public static tagpropertykey WPD_OBJECT_CONTENT_TYPE = Key(ObjectKeys, 7);
        public static tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key(ObjectKeys, 12);
        public static tagpropertykey WPD_OBJECT_CAN_DELETE = Key(ObjectKeys, 26);
        public static tagpropertykey WPD_DEVICE_FIRMWARE_VERSION = Key(DeviceKeys, 3);
        public static tagpropertykey WPD_DEVICE_MANUFACTURER = Key(DeviceKeys, 7);
        public static tagpropertykey WPD_DEVICE_MODEL = Key(DeviceKeys, 8);
        public static tagpropertykey WPD_DEVICE_SERIAL_NUMBER = Key(DeviceKeys, 9);
        public static tagpropertykey WPD_DEVICE_FRIENDLY_NAME = Key(DeviceKeys, 12);

        private static tagpropertykey Key(Guid fmtid, uint pid) {
            tagpropertykey key = new tagpropertykey();
            key.fmtid = fmtid;
            key.pid = pid;
            return key;
        }
    }

    public static class DeviceGuids {
        public static Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27e2e392-a111-48e0-ab0c-e17705a05f85");
        public static Guid WPD_OBJECT_FORMAT_PROPERTIES_ONLY = new Guid("30010000-ae6c-4804-98ba-c57b46965fe7");
    }
}
