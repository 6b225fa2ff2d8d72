/*
 * Releases an object that may be managed or a COM wrapper. Objects implementing IComObjectAlive or
 * IDisposable get Dispose, and afterwards, in a finally block, runtime callable wrappers are fully
 * released.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Syromex.COM;

namespace ShellExtLib
{
	/// <summary>
	/// Utilities that make automation easier
	/// </summary>
	public class ComUtils
	{
		public ComUtils() { }

		public static void ReleaseComObject(object obj)
		{
            // A null object does nothing.
            if (obj != null)
            {
                try
                {
                    // IComObjectAlive is checked before IDisposable, so an object implementing
                    // both gets exactly one Dispose call, through this interface.
                    IComObjectAlive comAlive = obj as IComObjectAlive;
                    if (comAlive != null)
                    {
                        comAlive.Dispose();
                        comAlive = null;
                        // The return still runs the finally block, so a COM wrapper that was
                        // disposed is also final-released.
                        return;
                    }
                    else
                    {
                        IDisposable dispose = obj as IDisposable;
                        if (dispose != null)
                        {
                            dispose.Dispose();
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Dispose failures are written to trace output, not rethrown.
                    Trace.WriteLine("Error occurred in ComUtils.ReleaseComObject: " + e.ToString());
                }
                finally
                {
                    try
                    {
                        // Managed objects such as CoClassBase instances are not COM wrappers and
                        // skip this step. FinalReleaseComObject drops the wrapper's reference
                        // count to zero, and any error there is swallowed.
                        if (Marshal.IsComObject(obj))
                        {
                            Marshal.FinalReleaseComObject(obj);
                        }
                    }
                    catch { }
                }
            }
        }
	}
}

#pragma warning restore 1591
