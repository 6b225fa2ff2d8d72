using System;
using System.Runtime.InteropServices;

namespace ShellExtLib
{
	/// <summary>
	/// Describes a coclass known to the COM server and creates descriptors for it
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class CoClassRegistrar : ICCW, IDisposable
	{
		private Type _clsType;
		private Guid _clsID;
		private int _registrationCookie;

		public CoClassRegistrar(Type clsType,
			Guid clsID,
			string progID,
			System.Runtime.InteropServices.RegistrationConnectionType connectionFlags)
		{
			// progID and connectionFlags are not stored.
			_clsType = clsType;
			_clsID = clsID;
			// -1 means no registration cookie is held.
			_registrationCookie = -1;
            // The global list keeps a reference, so the finalizer does not run while the instance
            // is listed.
            ClassFactory.COMServerRegistry.AddRegistry(this);
        }

		~CoClassRegistrar()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the registration
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Called to perform cleanup of managed and, optionally, unmanaged resources
		/// </summary>
		/// <param name="disposing">if true, cleanup of all managed and unmanaged resouces should be performed</param>
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup happens only on explicit Dispose. The finalizer path does nothing.
			if (disposing)
			{
				cleanupUnmanaged();
			}
		}

		private void cleanupUnmanaged()
		{
			if (_registrationCookie != -1)
			{
				_registrationCookie = -1;
			}
		}

        public void Process()
        {

        }

        #region ICCW Members

        /// <summary>
        /// true takes a server lock and false releases one. The return value is always 0, not the
        /// count.
        /// </summary>
        public int IsReferenced(bool fLock)
        {
            int rCount = 0;
            ClassFactory.LockServer(fLock);
            return rCount;
        }

        /// <summary>
        /// Aggregation is refused. The IID must be this class's CLSID, IUnknown or IDispatch.
        /// Failures throw via ThrowExceptionForHR, so 0 is returned only on success.
        /// </summary>
        public int CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, Guid vIID, [MarshalAs(UnmanagedType.Interface)] out object ppv)
        {
            System.Diagnostics.Trace.WriteLine("GetComObjectData");
            ppv = null;
            if (pUnkOuter != null)
                Marshal.ThrowExceptionForHR(Constants.CLASS_E_NOAGGREGATION);

            if (vIID == _clsID ||
              vIID == new Guid(Constants.IID_IUnknown) ||
              vIID == new Guid(Constants.IID_IDispatch)
              )
            {
                // This finds a public parameterless constructor only. ppv gets an instance
                // of the class made with it.
                var ctor = _clsType.GetConstructor(new Type[0]);
                if (ctor != null)
                    ppv = ctor.Invoke(new object[] { });
                else
                    Marshal.ThrowExceptionForHR(Constants.E_NOINTERFACE);
            }
            else
                Marshal.ThrowExceptionForHR(Constants.E_NOINTERFACE);

            return 0;
        }
        #endregion
	}
}
