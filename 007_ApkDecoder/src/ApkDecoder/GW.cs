using System;
namespace ApkDecoder
{
    /// <summary>
    /// Subtype of FW thrown by the type lookup in MW.
    /// </summary>
    public class GW : FW
    {
        public GW(string I, Exception Z) : base(I, Z)
        {
        }
        public GW(string I) : base(I)
        {
        }
        public GW()
        {
        }
    }
}
