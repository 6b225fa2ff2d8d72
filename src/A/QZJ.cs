/*
 * Holds one shared static FileStream field, null until something assigns it.
 */
namespace A
{
    using System.IO;

    internal sealed class QZJ
    {
        internal static FileStream I;
    }
}
