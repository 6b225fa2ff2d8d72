/*
 * Declares the two WMVCore.dll entry points that create Windows Media metadata objects. Each
 * returns its HRESULT as an int and hands back a COM interface through the out parameter, which
 * WMMetaDataReader checks for null.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using System.Security;

namespace Syromex.Multimedia
{
	internal class NativeMethods
	{
		[ DllImport( "WMVCore.dll", CharSet = CharSet.Unicode, ExactSpelling = true,
                 CallingConvention = CallingConvention.StdCall, SetLastError = true ) ]
        public static extern int WMCreateEditor(
            [ MarshalAs( UnmanagedType.Interface ) ] out Syromex.Multimedia.IWMMetadataEditor ppMetadataEditor );
		
		/// <summary>
		/// WMMetaDataReader calls this with IntPtr.Zero for the certificate and Rights.None.
		/// </summary>
		[ DllImport("WMVCore.dll", EntryPoint="WMCreateSyncReader", ExactSpelling = true, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int WMCreateSyncReader( IntPtr pUnkCert,
		                                   Syromex.Multimedia.Rights dwRights,
		                                   out Syromex.Multimedia.IWMSyncReader ppSyncReader);
	}
}
