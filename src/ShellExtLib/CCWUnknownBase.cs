/*
 * Base class for COM-callable objects using the dispose pattern: Dispose and the finalizer both
 * route to a virtual Dispose(bool) that subclasses override, and IsAlive always reports 0.
 */
#pragma warning disable 1591

using System;
using Syromex.COM;

namespace ShellExtLib
{
	/// <summary>
	/// Disposable base for COM callable objects
	/// </summary>
	public class CCWUnknownBase : IDisposable, IComObjectAlive, ICoClass
	{
		public CCWUnknownBase()
		{
		}

		~CCWUnknownBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public int IsAlive()
		{
			return 0;
		}
	}
}

#pragma warning restore 1591
