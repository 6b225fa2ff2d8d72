/*
 * Declares a single void operation that receives a QXJ.
 */
namespace A
{

    public interface PXJ
    {
        void VB(QXJ I);
    }
}
