/*
 * Flags naming data collector servers; both combined give 3.
 */
using System;

namespace ZALRELIN.UI.DataCollectUtil
{
    [Flags()]
    public enum EnumDataCollectorServer
    {
        WAF = 1,
        LitterHelper = 2
    }
}
