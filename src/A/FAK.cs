/*
 * Holds one shared static Stream field, null until something assigns it.
 */
namespace A
{
    using System.IO;

    internal sealed class FAK
    {
        internal static Stream I;
    }
}
