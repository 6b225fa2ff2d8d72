/*
 * Record of one contact label, pairing an Id and two name strings with a label type and a kind
 * enum.
 */
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    class ContactLabel : DataRecord
    {
        public int Id;

        public string Name;

        public string LabelName;

        public PropertyLabelType LabelType;

        public PropertyLabelKind Kind;
    }
}
