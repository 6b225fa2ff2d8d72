/*
 * Exposes one read-only property of type WWJ.
 */
namespace A
{
    public interface XWJ
    {
        WWJ YB { get; }
    }
}
