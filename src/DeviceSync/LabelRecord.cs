/*
 * Label entry holding a name, value, kind and a default flag.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
    internal class LabelRecord : DataRecord
    {
        public string Name;
        public string Value;
        public PropertyLabelKind Kind;
        public bool IsDefault;
    }
}
