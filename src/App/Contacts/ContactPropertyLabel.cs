/*
 * Holds one contact property label as a fixed value: the constructor stores an id, two names, a
 * type and a kind, and read-only properties expose them through the device label interface.
 */
namespace App.Contacts {
    internal class ContactPropertyLabel : ZALRELIN.Device.IContactPropertyLabel {
        private int id;
        private string name;
        private string labelName;
        private ZALRELIN.Device.PropertyLabelType labelType;
        private ZALRELIN.Device.PropertyLabelKind kind;
        /// <summary>
        /// labelName comes before name here, so swapping the two string arguments still compiles.
        /// </summary>
        public ContactPropertyLabel(int id, string labelName, string name, ZALRELIN.Device.PropertyLabelType labelType, ZALRELIN.Device.PropertyLabelKind kind) {
            this.id = id;
            this.labelName = labelName;
            this.name = name;
            this.labelType = labelType;
            this.kind = kind;
        }
        /// <summary>
        /// Returns name rather than labelName, so lists and string formatting show name.
        /// </summary>
        public override string ToString() {
            return name;
        }
        public int Id {
            get {
                return id;
            }
        }
        public string Name {
            get {
                return name;
            }
        }
        public string LabelName {
            get {
                return labelName;
            }
        }
        public ZALRELIN.Device.PropertyLabelType LabelType {
            get {
                return labelType;
            }
        }
        public ZALRELIN.Device.PropertyLabelKind Kind {
            get {
                return kind;
            }
        }
    }
}
