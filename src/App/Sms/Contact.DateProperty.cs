/*
 * Holds one dated entry of a contact and converts its DateTime to and from the text that the
 * device's packet item carries. LoadFrom parses that text with a fixed format first and with a
 * general invariant-culture parse second, then stores the result as UTC. ToNode writes the value
 * back using the same fixed format. The primary flag is a bool in the record and 0 or 1 in the
 * packet. As in the other property files, the id is a random local value until the device's id
 * replaces it.
 */
using System;
using System.Globalization;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using TextItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.TextItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            DateProperty :
            DataItem<DateProperty.DateRecord>, IContactDateProperty, ICloneable
        {
            #region Constructors

            public DateProperty()
            {
            }

            /// <summary>
            /// Creates an entry with a label and a date. IsPrimary keeps its default of false.
            /// </summary>
            public DateProperty(string name, DateTime value)
            {
                Record.Name = name;
                Record.Value = value;
            }

            public DateProperty(TextItem item)
            {
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            /// <summary>
            /// The copy gets its own record, so changing its date or label leaves the original
            /// untouched.
            /// </summary>
            public virtual object Clone()
            {
                DateProperty copy =
                    (DateProperty) base.MemberwiseClone();
                copy.Record = (DateRecord) Record.Clone();
                return copy;
            }

            #endregion

            #region Properties

            public DateTime Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }

            public int Id
            {
                get { return Record.RecordId; }
                set { Record.RecordId = value; }
            }

            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }

            #endregion

            #region Nested types

            public class DateRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name;
                public DateTime Value;
                public Boolean IsPrimary;

                /// <summary>
                /// The random id is local only. LoadFrom replaces it with the id that the device
                /// sent.
                /// </summary>
                public DateRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(TextItem item)
                {
                    RecordId = item.id;
                    Name = item.name;
                    // Any nonzero value counts as primary. For example, a packet value of 2 loads
                    // as true and is later sent back as 1.
                    IsPrimary = item.primary != 0;

                    // The exact format is tried first, and then a general invariant-culture parse.
                    // If both fail, Value is left as DateTime.MinValue, and no error is raised.
                    if (!DateTime.TryParseExact(item.value, EmbeddedStrings.DecodeString(1765), CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out Value))
                    {
                        DateTime.TryParse(item.value, CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal, out Value);
                    }
                    // AssumeUniversal used without AdjustToUniversal returns a DateTime of local
                    // kind, so this converts the parsed value back to UTC before it is kept.
                    Value = Value.ToUniversalTime();
                }

                public TextItem ToNode(DataItemState state)
                {
                    var node = new TextItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = Name;
                            node.primary = IsPrimary ? 1 : 0;
                            // The stored value is formatted as it is, with no time-zone
                            // conversion, using the same format string that LoadFrom tries first.
                            node.value =
                                Value.ToString(EmbeddedStrings.DecodeString(1765), CultureInfo.InvariantCulture);
                            break;
                        case DataItemState.Deleted:
                            node.state = DataUpdateState.Remove;
                            break;
                        default:
                            break;
                    }
                    return node;
                }
            }

            #endregion
        }

        #endregion
    }
}
