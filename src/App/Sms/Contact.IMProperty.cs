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

        /// <summary>
        /// One IM address. It holds a label, a service provider, a value and a primary flag.
        /// </summary>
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

            public IMProperty(NamelessItem item)
            {
                Record.RecordId = item.id;
                Record.Value2 = item.value;
            }

            public IMProperty(string name, string value)
            {
                Record.Name3 = name;
                Record.Value2 = value;
            }

            #endregion

            #region Methods

            /// <summary>
            /// The clone gets its own record so that edits to it do not reach the original.
            /// </summary>
            public virtual object Clone()
            {
                var copy =
                    (IMProperty) base.MemberwiseClone();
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
                get { return Record.Name3; }
                set { Record.Name3 = value; }
            }

            public string ServiceProvider
            {
                get { return Record.ServiceProvider2; }
                set { Record.ServiceProvider2 = value; }
            }

            public string Value
            {
                get { return Record.Value2; }
                set { Record.Value2 = value; }
            }

            public int Primary
            {
                get { return Record.Primary2; }
                set { Record.Primary2 = value; }
            }

            #endregion

            #region Nested types

            public class IMRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name3;
                public string ServiceProvider2;
                public string Value2;
                public Int32 Primary2;

                public IMRecord()
                {
                    // A random local id, used until the phone returns the real one.
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                /// <summary>
                /// The phone sends one name field, so it fills both the label and the service
                /// provider.
                /// </summary>
                public void LoadFrom(TextItem item)
                {
                    RecordId = item.id;
                    Name3 = item.name;
                    ServiceProvider2 = item.name;
                    Value2 = item.value;
                    Primary2 = item.primary;
                }

                /// <summary>
                /// Added entries are marked Add and deleted ones Remove. Modified entries carry no
                /// state marker.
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
                            node.name = Name3;
                            // If there is no label, the service provider is sent in its place,
                            // since the node has only one name field.
                            if (string.IsNullOrEmpty(node.name))
                            {
                                node.name = ServiceProvider2;
                            }
                            node.value = Value2;
                            node.primary = Primary2;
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
                /// Same as ToNode, but carries only the value, with no name or primary flag.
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
                            node.value = Value2;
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
