/*
 * Entity record carrying one integer value alongside its record id.
 */
namespace DeviceSync
{
    internal class IntValueRecord : EntityRecord
    {
        public int IntValue;
    }
}
