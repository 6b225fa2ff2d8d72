/*
 * Extends XXJ and ZXJ with two string-keyed lookups, one returning TXJ and one returning LXJ.
 */
namespace A
{
    public interface KXJ : XXJ, ZXJ
    {
        TXJ XB(string I);
        LXJ WB(string I);
    }
}
