/*
 * Holds one shared static ZYJ field, null until something assigns it.
 */
namespace A
{
    internal sealed class YZJ
    {
        internal static ZYJ I;
    }
}
