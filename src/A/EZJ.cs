/*
 * Holds one shared static object field, which starts as null.
 */
namespace A
{
    internal sealed class EZJ
    {
        internal static object I;
    }
}
