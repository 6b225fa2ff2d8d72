/*
 * Exposes one read-only 64-bit integer property.
 */
namespace A
{

    public interface YXJ
    {
        long MB { get; }
    }
}
