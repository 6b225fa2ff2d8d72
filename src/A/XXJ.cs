/*
 * Base contract that exposes one read-only boolean property.
 */
namespace A
{
    public interface XXJ
    {
        bool IB { get; }
    }
}
