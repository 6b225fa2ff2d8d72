/*
 * Entity record adding a name; base for labeled and dated records.
 */
namespace DeviceSync
{
    internal class NamedRecord : EntityRecord
    {
        public string Name;
    }
}
