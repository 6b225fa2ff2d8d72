/*
 * Base class for managed coclasses that ties each instance's lifetime to the server lock count:
 * the constructor takes a lock and Dispose(bool) releases it, whether called from Dispose or from
 * the finalizer. It also offers RegisterCOM, which creates a CoClassRegistrar that records itself
 * in ClassFactory.COMServerRegistry, and the hooks that .NET COM registration calls.
 */
#pragma warning disable 1591

using System;
using System.Runtime;
using System.Runtime.InteropServices;
using Syromex.COM;

namespace ShellExtLib
{
	/// <summary>
	/// The base CoClass for C#
	/// </summary>
	public class CoClassBase : CCWUnknownBase, IComObjectAlive, ICoClass
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CoClassBase()
			: base()
		{
			ClassFactory.LockServer(true);
		}

		/// <summary>
		/// Each run decrements the count once. The count stays balanced only when an instance is
		/// released exactly once, either by Dispose, which suppresses the finalizer, or by the
		/// finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Unlock the server
			ClassFactory.LockServer(false);
		}

		#region Private Helper Functions

		/// <summary>
		/// Registers the COM component
		/// </summary>
		public static bool RegisterCOM(Type type, RegistrationConnectionType connectionType)
		{
			if (null != type)
			{
				if (type.GUID != Guid.Empty)
				{
					// The registrar is not kept here; its constructor adds it to the shared
					// registry, which holds the reference.
					CoClassRegistrar clsReg = new CoClassRegistrar(type,
						type.GUID,
						type.Name,
						connectionType);
					return true;
				}
				else
					throw new NotSupportedException(
						String.Format("Class {0} is no GUID provided in GuidAttribute. This is required for COM registration.",
						type.Name));

			}
			return false;
		}

		/// <summary>
		/// Called by .NET COM registration (RegistrationServices, as used by regasm) for each
		/// registered type; it writes the CLSID keys from the type's GUID.
		/// </summary>
		[ComRegisterFunction]
		private static void ComRegisterFunction(Type t)
		{
			ClassFactory.RegisterClassID(t);
		}

		[ComUnregisterFunction]
		private static void ComUnregisterFunction(Type t)
		{
			// Removes the type's entire CLSID key.
			ClassFactory.UnRegisterClassID(t);
		}
		#endregion

	}
}

#pragma warning restore 1591
