using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Static wrapper over the native WS_Log library. The library is located by name when the first
    /// of these functions is called, not when the class loads, so a missing DLL only shows up as
    /// DllNotFoundException on that first call. Strings cross the boundary with the default
    /// marshaling, because no CharSet is given in any of the declarations.
    /// </summary>
    public static class WSLogFile
    {
        /// <summary>
        /// Library name without an extension, so the loader appends .dll. Every import in this
        /// class refers to this constant, so renaming the native library needs only this one edit.
        /// </summary>
        const string WS_LOG = "WS_Log";

        /// <summary>
        /// ExactSpelling stops the runtime from also trying names with an A or W suffix, so the
        /// exported symbol must be named exactly WSLogInit. The two bool parameters go through the
        /// default bool marshaling, which is a four-byte Win32 BOOL.
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
		private static extern void WSLogInit( String pFileName, bool isThreadSafe, bool isWriteFix, int maxLogSzie ); 


		/// <summary>
		/// The value goes to the native side as a marshaled string for the length of the call only.
		/// Nothing here checks whether Init has been called first, so how WSLog behaves before
		/// initialisation is up to the native library.
		/// </summary>
		[DllImport(WS_LOG, ExactSpelling = true)]
		private static extern void WSLog( String value );


        /// <summary>
        /// Sets the default location of the log file
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
        public static extern void SetLogPath(string path);


        /// <summary>
        /// Sets the current path of the application, include the graph and font
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
        public static extern void SetAppPath(string path);

        /// <summary>
        /// app tmp path
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
        public static extern void SetAppTmpPath(string path, int len = 1024);

        /// <summary>
        /// app font Cache path.
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
        public static extern void SetFontCachePath(string path);


        /// <summary>
        /// Set application resource path for ink resource.
        /// </summary>
        [DllImport(WS_LOG, ExactSpelling = true)]
        public static extern void SetAppResourcePath(string path,int len = 1024);

        /// <summary>
        /// Starts the native log with thread safety off, the write-fix option off and a maximum
        /// size of 0, and only the file name can be chosen by the caller. Calling Init again simply
        /// calls WSLogInit again, because nothing guards against repeats.
        /// </summary>
        public static void Init( string fileName )
		{	
			// Because false is passed for isThreadSafe, logging from more than one thread can need
			// its own locking on the managed side.
			WSLogInit( fileName, false, false, 0 );
			// This flag is set only after the native call returns. If WSLogInit throws, for
			// example because the DLL is missing, Inited stays false.
			mInit = true;
		}

		/// <summary>
		/// Passes the text straight to the native log. It does not check Inited, so calling it
		/// before Init gives whatever the native library does when it has not been set up.
		/// </summary>
		public static void Write( string value )
		{
			WSLog( value );	
		}

		/// <summary>
		/// This flag is set only by Init and is never reset, because there is no shutdown method in
		/// this class.
		/// </summary>
		private static bool mInit = false;

		/// <summary>
		/// Reports only that Init has run in this process. It says nothing about whether the native
		/// side actually opened the log file.
		/// </summary>
		public static bool Inited
		{
			get
			{
				return mInit;
			}
		}

	}
}
