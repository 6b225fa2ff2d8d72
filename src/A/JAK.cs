/*
 * Holds one shared static MemoryStream field, null until something assigns it.
 */
namespace A
{
    using System.IO;

    internal sealed class JAK
    {
        internal static MemoryStream I;
    }
}
