using System;
namespace ApkDecoder
{
    /// <summary>
    /// Base error for resource table decoding; IW wraps any read failure in it.
    /// </summary>
    public class FW : Exception
    {
        public FW()
        {
        }
        public FW(string I) : base(I)
        {
        }
        public FW(string I, Exception Z) : base(I, Z)
        {
        }
    }
}
