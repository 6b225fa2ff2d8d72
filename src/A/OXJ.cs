/*
 * Declares a single void operation that takes one boolean argument.
 */
namespace A
{

    public interface OXJ
    {
        void LB(bool I);
    }
}
