/*
 * Holds one instant-messaging entry of a contact and converts it to and from the device's packet
 * items. An entry can be read from a labelled TextItem, where the label fills both Name and
 * ServiceProvider, or from a NamelessItem, which carries only an id and a value. ToNode writes a
 * TextItem and uses ServiceProvider when Name is empty. ToNamelessNode writes only the id and the
 * value. Both pick fields by item state in the same way: everything for Added or Modified, and the
 * id with a remove flag for Deleted.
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

        internal class
            IMProperty :
            DataItem<IMProperty.IMRecord>, IContactIMProperty, ICloneable
        {
            #region Constructors

            public IMProperty()
            {
            }

            public IMProperty(TextItem item)
            {
                Record.LoadFrom(item);
            }

            /// <summary>
            /// A NamelessItem has no label, so Name, ServiceProvider and Primary keep whatever the
            /// record held before.
            /// </summary>
            public IMProperty(NamelessItem item)
            {
                Record.RecordId = item.id;
                Record.Value = item.value;
            }

            /// <summary>
            /// Sets only Name, so ServiceProvider stays unset. If Name is later cleared, ToNode has
            /// no fallback label to send.
            /// </summary>
            public IMProperty(string name, string value)
            {
                Record.Name = name;
                Record.Value = value;
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                var copy =
                    (IMProperty) base.MemberwiseClone();
                // The copy gets its own record, so the two entries can be edited separately.
                copy.Record = (IMRecord)Record.Clone();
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

            public string ServiceProvider
            {
                get { return Record.ServiceProvider; }
                set { Record.ServiceProvider = value; }
            }

            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }

            public int Primary
            {
                get { return Record.Primary; }
                set { Record.Primary = value; }
            }

            #endregion

            #region Nested types

            public class IMRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name;
                public string ServiceProvider;
                public string Value;
                public Int32 Primary;

                public IMRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(TextItem item)
                {
                    RecordId = item.id;
                    Name = item.name;
                    // ServiceProvider receives the same label text as Name. If Name is later
                    // cleared, the fallback in ToNode still sends that label.
                    ServiceProvider = item.name;
                    Value = item.value;
                    Primary = item.primary;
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
                            // A null or empty Name falls back to ServiceProvider. For example,
                            // Name "" with ServiceProvider "work" sends "work".
                            if (string.IsNullOrEmpty(node.name))
                            {
                                node.name = ServiceProvider;
                            }
                            node.value = Value;
                            // Primary is sent unchanged as an int, so a loaded value of 2 goes
                            // back out as 2.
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
                /// This is the nameless form. Only the id and the value are sent, and Name,
                /// ServiceProvider and Primary are left out.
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
