/*
 * Base contract that exposes one read-only string property.
 */
namespace A
{
    public interface ZXJ
    {
        string JB { get; }
    }
}
