/*
 * Holds one shared static byte array field, null until something assigns it.
 */
namespace A
{
    internal sealed class KAK
    {
        internal static byte[] I;
    }
}
