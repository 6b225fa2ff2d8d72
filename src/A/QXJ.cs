/*
 * Aggregates LXJ, NXJ, OXJ and PXJ, and hides WB and XB with versions that return the narrower QXJ
 * and WXJ.
 */
namespace A
{

    public interface QXJ : LXJ, AYJ, NXJ, OXJ, PXJ, CYJ, KXJ, XXJ, ZXJ
    {
        QXJ WB(string I);
        WXJ XB(string I);
    }
}
