/*
 * Exception raised for invalid node data, such as a bad header length.
 */
using System;
namespace Syromex.iTunes
{
    public class ItlException : Exception
    {
        public ItlException(string msg) : base(msg) { }
        public ItlException(string msg, Exception e) : base(msg, e) { }
    }
}
