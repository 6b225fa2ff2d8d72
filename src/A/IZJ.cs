/*
 * Holds one shared static COM IStream field, null until something assigns it.
 */
namespace A
{
    using System.Runtime.InteropServices.ComTypes;

    internal sealed class IZJ
    {
        internal static IStream I;
    }
}
