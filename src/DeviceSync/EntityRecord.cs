/*
 * Base data record adding a single integer record id field.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
    internal class EntityRecord : DataRecord
    {
        public int RecordId;
    }
}
