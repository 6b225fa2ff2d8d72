/*
 * Stores a property label's id, name, label name, type and kind as plain public fields.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
    internal class PropertyLabelRecord : DataRecord
    {
        public int RecordId;
        public string Name;
        public string LabelName;
        public ZALRELIN.Device.PropertyLabelType LabelType;
        public ZALRELIN.Device.PropertyLabelKind Kind;
    }
}
