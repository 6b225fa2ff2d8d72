/*
 * Holds one plain text entry of a contact that has no label, such as a nickname or a note, and
 * converts it to and from the device's NamelessItem. The record keeps only an id and a value.
 * Unlike the other records, ToNode handles each state in its own case: Added sets the Add flag and
 * the value, Modified sends only the value, and Deleted sends only the Remove flag.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using NamelessItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.NamelessItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            StringProperty :
            DataItem<StringProperty.StringRecord>, IContactStringProperty, ICloneable
        {
            #region Constructors

            public StringProperty()
            {
            }

            /// <summary>
            /// Creates a new entry with the given text. The id stays the random local value.
            /// </summary>
            public StringProperty(string value)
            {
                Record.Value = value;
            }

            public StringProperty(NamelessItem item)
            {
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                // The copy gets its own record, so its value can change without touching the
                // original.
                var copy =
                    (StringProperty) base.MemberwiseClone();
                copy.Record = (StringRecord)Record.Clone();
                return copy;
            }

            #endregion

            #region Properties

            public int Id
            {
                get { return Record.RecordId; }
                set { Record.RecordId = value; }
            }

            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }

            #endregion

            #region Nested types

            public class StringRecord : DataRecord
            {
                public Int32 RecordId;
                public string Value;

                /// <summary>
                /// The random id is local only. LoadFrom, or the reply to an add, replaces it.
                /// </summary>
                public StringRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(NamelessItem item)
                {
                    RecordId = item.id;
                    Value = item.value;
                }

                public NamelessItem ToNode(DataItemState state)
                {
                    var node = new NamelessItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                            // New entries are flagged as additions and carry their text.
                            node.state = DataUpdateState.Add;
                            node.value = Value;
                            break;
                        case DataItemState.Modified:
                            // A modified entry carries its new value, and its state field keeps
                            // whatever default it has.
                            node.value = Value;
                            break;
                        case DataItemState.Deleted:
                            // A removal sends just the id and the Remove flag.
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
