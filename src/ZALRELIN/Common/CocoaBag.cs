/*
 * Forwards percent encoding and decoding to an IURLCoder installed through InitializeURLCoder;
 * until then both methods return null.
 */
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;

namespace ZALRELIN.Common
{
	#region CocoaBag
    public static class CocoaBag
    {
        static IURLCoder urlCoder; 
        
        static CocoaBag()
        {
        }

        /// <summary>
        /// Replaces any earlier coder; passing null makes both methods return null again.
        /// </summary>
        public static void InitializeURLCoder(IURLCoder coder)
        {
            urlCoder = coder;
        }

        public static string RemovingPercentEncoding(string txt)
        {
            if (urlCoder != null)
                return urlCoder.RemovingPercentEncoding(txt);
            return null;
        }

        public static string AddingPercentEncoding(string txt)
        {
            if (urlCoder != null)
                return urlCoder.AddingPercentEncoding(txt);
            return null;
        }        
    }	
	#endregion
}
