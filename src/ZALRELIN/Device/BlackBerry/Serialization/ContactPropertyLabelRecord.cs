/*
 * A contact property label: id, name, label name, and a label type and kind held as enums.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    using System.Xml.Serialization;

    internal class ContactPropertyLabelRecord : DataRecord {
         
        public int Id;

        public string Name;

        public string LabelName;

        public PropertyLabelType LabelType;

        public PropertyLabelKind Kind;

    }
}
