/*
 * Combines CYJ and KXJ, adding a string lookup and a collection query that takes MXJ flags.
 */
using System.Collections.Generic;

namespace A
{

    public interface LXJ : CYJ, KXJ, XXJ, ZXJ
    {
        ICollection<CYJ> AC(MXJ I);
        CYJ ZB(string I);
    }
}
