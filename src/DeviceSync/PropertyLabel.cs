/*
 * Exposes a property label as read-only properties backed by its record, with every value set once
 * in the constructor.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
    internal class PropertyLabel : DataItem<PropertyLabelRecord>, IContactPropertyLabel
    {
        /// <summary>
        /// The parameter order puts labelName before name, the reverse of the record's field order,
        /// so passing them the other way round still compiles.
        /// </summary>
        public PropertyLabel(int id, string labelName, string name, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            this.Record.RecordId = id;
            this.Record.Name = name;
            this.Record.LabelName = labelName;
            this.Record.LabelType = labelType;
            this.Record.Kind = kind;
        }

        #region Implementation of IContactPropertyLabel

        /// <see cref="IContactPropertyLabel.Id" />
        public int Id
        {
            // None of these properties has a setter, so this type cannot change a label's id or
            // other values after construction.
            get { return this.Record.RecordId; }
        }

        /// <see cref="IContactPropertyLabel.Name" />
        public string Name
        {
            get { return this.Record.Name; }
        }

        /// <see cref="IContactPropertyLabel.LabelName" />
        public string LabelName
        {
            get { return this.Record.LabelName; }
        }

        /// <see cref="IContactPropertyLabel.LabelType" />
        public PropertyLabelType LabelType
        {
            get { return this.Record.LabelType; }
        }

        /// <see cref="IContactPropertyLabel.Kind" />
        public PropertyLabelKind Kind
        {
            get { return this.Record.Kind; }
        }

        #endregion
    }
}
