using System.Runtime.InteropServices;

namespace System.Windows.WIA
{
    // The Windows Image Acquisition items that the WIA enumerators hand out. Nothing calls their
    // members, so they are declared by their interface ids alone.

    [ComImport, Guid("4db1ad10-3391-11d2-9a33-00c04fa36145"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWiaItem
    {
    }

    [ComImport, Guid("6cba0075-1287-407d-9b77-cf0e030435cc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWiaItem2
    {
    }

    [ComImport, Guid("98b5e8a0-29cc-491a-aac0-e6db4fdcceb6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWiaPropertyStorage
    {
    }
}
