/*
 * Releases an object that may wrap a COM object. It first runs the object's own disposal and logs
 * any exception to Trace. Then, whether or not that disposal threw, it drops every
 * runtime-callable-wrapper reference with FinalReleaseComObject when the object is a COM object.
 * Null input does nothing.
 */
using System;
using System.Runtime.InteropServices;
namespace Syromex.COM
{
    public class COMHelper
    {
        public static void DisposeComObject(Object obj)
        {
            if (obj != null)
            {
                try
                {
                    // IComObjectAlive is tested first, so an object implementing both interfaces
                    // is disposed once, through it, and never through plain IDisposable.
                    IComObjectAlive comObj = obj as IComObjectAlive;
                    if (comObj != null)
                    {
                        comObj.Dispose();
                    }
                    else
                    {
                        System.IDisposable ldisp = obj as IDisposable;
                        if (ldisp != null)
                        {
                            ldisp.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception thrown in DisposeComObject!"+ex.ToString());
                }
                finally
                {
                    // Errors from the final release are swallowed, so disposal problems surface
                    // only through Trace.
                    try
                    {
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
