/*
 * Declares a void operation that takes a WXJ and a boolean.
 */
namespace A
{

    public interface UXJ
    {
        void SB(WXJ I, bool Z);
    }
}
