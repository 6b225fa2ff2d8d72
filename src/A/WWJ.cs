/*
 * Exposes three read-only 64-bit integer properties.
 */
namespace A
{
    public interface WWJ
    {
        long AB { get; }
        long I { get; }
        long Z { get; }
    }
}
