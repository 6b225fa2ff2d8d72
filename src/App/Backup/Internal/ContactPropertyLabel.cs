/*
 * Immutable label for a contact property, fixed at construction with an id, an internal label
 * name, a display name, a type and a kind.
 */
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class ContactPropertyLabel : IContactPropertyLabel
    {
        private int id;
        private string labelName;
        private string displayName;
        private PropertyLabelType labelType;
        private PropertyLabelKind kind;
        
        public ContactPropertyLabel(int id, string labelName, string displayName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            this.id = id;
            this.labelName = labelName;
            this.displayName = displayName;
            this.labelType = labelType;
            this.kind = kind;
        }
        public override string ToString()
        {
            return displayName;
        }

        public int Id { get { return id; } }
        /// <summary>
        /// Name returns the display name, not labelName; LabelName gives the internal name, and
        /// ToString also shows the display name.
        /// </summary>
        public string Name { get { return displayName; } }
        public string LabelName { get { return labelName; } }
        public PropertyLabelType LabelType { get { return labelType; } }
        public PropertyLabelKind Kind { get { return kind; } }
    }
}
