using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using AddressItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.AddressItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        /// <summary>
        /// One labeled postal address, with each part stored in its own field.
        /// </summary>
        internal class
            AddressProperty :
            DataItem<AddressProperty.AddressRecord>, IAddressProperty, ICloneable
        {
            #region Constructors

            public AddressProperty()
            {
            }

            public AddressProperty(string name)
            {
                Record.Name5 = name;
            }

            public AddressProperty(AddressItem item)
            {
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            /// <summary>
            /// The clone gets its own record so that edits to it do not reach the original.
            /// </summary>
            public virtual object Clone()
            {
                AddressProperty copy = (AddressProperty) MemberwiseClone();
                copy.Record = (AddressRecord) Record.Clone();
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
                get { return Record.Name5; }
                set { Record.Name5 = value; }
            }

            public string Address
            {
                get { return Record.Address2; }
                set { Record.Address2 = value; }
            }

            public string Country
            {
                get { return Record.Country2; }
                set { Record.Country2 = value; }
            }

            public string Province
            {
                get { return Record.Province2; }
                set { Record.Province2 = value; }
            }

            public string City
            {
                get { return Record.City2; }
                set { Record.City2 = value; }
            }

            public string Street
            {
                get { return Record.Street2; }
                set { Record.Street2 = value; }
            }

            public string PostalCode
            {
                get { return Record.PostalCode2; }
                set { Record.PostalCode2 = value; }
            }

            public string POBox
            {
                get { return Record.POBox2; }
                set { Record.POBox2 = value; }
            }

            public string ExtendedData
            {
                get { return Record.ExtendedData2; }
                set { Record.ExtendedData2 = value; }
            }

            #endregion

            #region Nested types

            public class AddressRecord : DataRecord
            {
                #region Constructors

                public AddressRecord()
                {
                    // A random local id, used until the phone returns the real one.
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                #endregion

                #region Methods

                /// <summary>
                /// The node's neighborhood field is stored in ExtendedData2 and is sent back in the
                /// same field by ToNode.
                /// </summary>
                public void LoadFrom(AddressItem item)
                {
                    RecordId = item.id;
                    Name5 = item.name;
                    Address2 = item.address;
                    Country2 = item.country;
                    Province2 = item.province;
                    City2 = item.city;
                    Street2 = item.street;
                    PostalCode2 = item.postcode;
                    POBox2 = item.pobox;
                    ExtendedData2 = item.neighborhood;
                }

                /// <summary>
                /// Added entries are marked Add and deleted ones Remove. Modified entries send
                /// every field with no marker. A deleted entry sends only its id.
                /// </summary>
                public AddressItem ToNode(DataItemState state)
                {
                    var node = new AddressItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = Name5;
                            node.address = Address2;
                            node.country = Country2;
                            node.province = Province2;
                            node.city = City2;
                            node.street = Street2;
                            node.postcode = PostalCode2;
                            node.pobox = POBox2;
                            node.neighborhood = ExtendedData2;
                            break;
                        case DataItemState.Deleted:
                            node.state = DataUpdateState.Remove;
                            break;
                        default:
                            break;
                    }
                    return node;
                }

                #endregion

                #region Fields

                public Int32 RecordId;
                public string Name5;
                public string Address2;
                public string Country2;
                public string Province2;
                public string City2;
                public string Street2;
                public string PostalCode2;
                public string POBox2;
                public string ExtendedData2;

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
