/*
 * Holds one fixed description of a contact property label: an id, two names, a type and a kind.
 * The constructor sets all five values, and every setter is private, so they cannot be changed
 * from outside afterwards.
 */
using ZALRELIN.Device;

namespace App.Sms
{
    internal class ContactPropertyLabel : IContactPropertyLabel
    {
        public ContactPropertyLabel(int Id, string LabelName, string Name, PropertyLabelType LabelType, PropertyLabelKind Kind)
        {
            this.Id = Id;
            this.LabelName = LabelName;
            this.Name = Name;
            this.LabelType = LabelType;
            this.Kind = Kind;
        }

        /// <summary>
        /// Display text uses Name, not LabelName, so any list or binding that shows this object
        /// shows the Name value.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public int Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string LabelName
        {
            get;
            private set;
        }

        public PropertyLabelType LabelType
        {
            get;
            private set;
        }

        public PropertyLabelKind Kind
        {
            get;
            private set;
        }

    }
}
