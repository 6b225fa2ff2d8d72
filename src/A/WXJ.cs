/*
 * Merges TXJ, VYJ and VXJ, and exposes a read-only QXJ, mirroring QXJ's XB, which returns WXJ.
 */
namespace A
{

    public interface WXJ : TXJ, VYJ, AYJ, VXJ, CYJ, YXJ, ZYJ, UXJ, XXJ, ZXJ
    {
        QXJ OB { get; }
    }
}
