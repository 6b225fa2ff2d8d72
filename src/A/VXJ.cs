/*
 * Declares VB taking a WXJ, the same name as PXJ's VB, which takes a QXJ.
 */
namespace A
{

    public interface VXJ
    {
        void VB(WXJ I);
    }
}
