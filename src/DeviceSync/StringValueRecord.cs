/*
 * Entity record carrying one string value alongside its record id.
 */
namespace DeviceSync
{
    internal class StringValueRecord : EntityRecord
    {
        public string StringValue;
    }
}
