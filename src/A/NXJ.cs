/*
 * Declares a single parameterless void operation.
 */
namespace A
{

    public interface NXJ
    {
        void QB();
    }
}
