/*
 * Holds one labelled text entry of a contact, such as a phone number, an e-mail address, a website
 * or a SIP address, and converts it to and from the device's packet items. An entry is read either
 * from a TextItem with a label, a value and a primary number, or from a NamelessItem with only an
 * id and a value. Contact loads and sends websites in the nameless form. ToNode writes the
 * labelled form and ToNamelessNode the nameless one, and both choose fields from the item state.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using TextItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.TextItem;
using NamelessItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.NamelessItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class TextProperty :
            DataItem<TextProperty.TextRecord>, IContactNormalProperty, ICloneable
        {
            #region Constructors

            public TextProperty()
            {
            }

            public TextProperty(TextItem item)
            {
                Record.LoadFrom(item);
            }

            /// <summary>
            /// A NamelessItem has no label, so Name and Primary keep whatever the record held
            /// before.
            /// </summary>
            public TextProperty(NamelessItem item)
            {
                Record.RecordId = item.id;
                Record.Value = item.value;
            }

            /// <summary>
            /// Sets the label and the value. Primary keeps its default.
            /// </summary>
            public TextProperty(string name, string value)
            {
                Record.Name = name;
                Record.Value = value;
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                var copy =
                    (TextProperty) base.MemberwiseClone();
                // MemberwiseClone leaves the record shared until it is replaced here. After this,
                // the copy and the original are edited separately.
                copy.Record = (TextRecord)Record.Clone();
                return copy;
            }

            #endregion

            #region Properties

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

            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }

            /// <summary>
            /// Primary is an int passed through unchanged between the packet and the record. It is
            /// not reduced to 0 or 1.
            /// </summary>
            public int Primary
            {
                get { return Record.Primary; }
                set { Record.Primary = value; }
            }

            #endregion

            #region Nested types

            public class TextRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name;
                public string Value;
                public Int32 Primary;

                /// <summary>
                /// The random id is local only. LoadFrom, or the reply to an add, replaces it.
                /// </summary>
                public TextRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(TextItem item)
                {
                    RecordId = item.id;
                    Name = item.name;
                    Value = item.value;
                    Primary = item.primary;
                }

                /// <summary>
                /// Added and Modified send the label, the value and the primary number, and only
                /// Added sets the Add flag. Deleted sends the id with the Remove flag. Any other
                /// state sends just the id.
                /// </summary>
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
                            node.value = Value;
                            node.primary = Primary;
                            break;
                        case DataItemState.Deleted:
                            node.state = DataUpdateState.Remove;
                            break;
                        default:
                            break;
                    }
                    return node;
                }

                /// <summary>
                /// This is the nameless form used for websites. Only the id and the value go out,
                /// so the label and the primary number are dropped.
                /// </summary>
                public NamelessItem ToNamelessNode(DataItemState state)
                {
                    var node = new NamelessItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.value = Value;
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
