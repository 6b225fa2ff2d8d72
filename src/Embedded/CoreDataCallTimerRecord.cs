/*
 * Holds one row of call timer totals in the Core Data column layout, with float fields for the
 * all, incoming, outgoing, last and lifetime timers.
 */
namespace Embedded
{
    internal class CoreDataCallTimerRecord
    {
        public int Z_PK;
        public int Z_ENT;
        public int Z_OPT;
        public float ZTIMER_ALL;
        public float ZTIMER_INCOMING;
        public float ZTIMER_LAST;
        public float ZTIMER_LIFETIME;
        public float ZTIMER_OUTGOING;
    }
}
