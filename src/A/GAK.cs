/*
 * Holds one shared static RYJ field, null until something assigns it.
 */
namespace A
{
    internal sealed class GAK
    {
        internal static RYJ I;
    }
}
