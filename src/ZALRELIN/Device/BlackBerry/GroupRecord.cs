/*
 * Holds a contact group's id, name, note and account fields, and starts each new record with a
 * random non-negative id from a generator seeded by a fresh Guid.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace ZALRELIN.Device.BlackBerry
{
    public class GroupRecord : DataRecord
    {
        public int id;
        public string name;
        public string note;
        public string accountname;
        public string accounttype;

        public GroupRecord()
        {
            var random = new System.Random(System.Guid.NewGuid().GetHashCode());
            this.id = random.Next();
        }
    }
}
