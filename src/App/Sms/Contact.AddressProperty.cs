/*
 * Holds one postal address of a contact, tracks its changes, and converts it to and from the
 * device's address packet item. Each AddressProperty property reads or writes a field of
 * AddressRecord, the record object that the DataItem base holds, so every edit lands in that
 * record. LoadFrom fills a record from a received AddressItem. ToNode builds an AddressItem whose
 * content depends on the item state: all fields for Added or Modified, and only the id with a
 * remove flag for Deleted. Clone gives the copy its own record.
 */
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
        /// One address entry in a contact's address list. Its data lives only in Record, never in
        /// fields of this class.
        /// </summary>
        internal class
            AddressProperty :
            DataItem<AddressProperty.AddressRecord>, IAddressProperty, ICloneable
        {
            #region Constructors

            public AddressProperty()
            {
            }

            /// <summary>
            /// Only the label is set here. The address fields stay as the record left them until
            /// they are assigned.
            /// </summary>
            public AddressProperty(string name)
            {
                Record.Name = name;
            }

            /// <summary>
            /// Every field comes from the packet item, including the device's id, which replaces
            /// the record's random id.
            /// </summary>
            public AddressProperty(AddressItem item)
            {
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                // MemberwiseClone is shallow, so at this point the copy still points at the same
                // record as the original. Without the next line, edits made through either object
                // would show in both.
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
                get { return Record.Name; }
                set { Record.Name = value; }
            }

            public string Address
            {
                get { return Record.Address; }
                set { Record.Address = value; }
            }

            public string Country
            {
                get { return Record.Country; }
                set { Record.Country = value; }
            }

            public string Province
            {
                get { return Record.Province; }
                set { Record.Province = value; }
            }

            public string City
            {
                get { return Record.City; }
                set { Record.City = value; }
            }

            public string Street
            {
                get { return Record.Street; }
                set { Record.Street = value; }
            }

            public string PostalCode
            {
                get { return Record.PostalCode; }
                set { Record.PostalCode = value; }
            }

            public string POBox
            {
                get { return Record.POBox; }
                set { Record.POBox = value; }
            }

            public string ExtendedData
            {
                get { return Record.ExtendedData; }
                set { Record.ExtendedData = value; }
            }

            #endregion

            #region Nested types

            public class AddressRecord : DataRecord
            {
                #region Constructors

                public AddressRecord()
                {
                    // Seeding from the hash of a new Guid gives each record its own seed, so
                    // records created in quick succession don't draw the same number. Next()
                    // returns a value from 0 up to int.MaxValue - 1.
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    // This id is only local. LoadFrom overwrites it with the device's id, and
                    // after an add the device's reply can rename it through RemapId.
                    RecordId = random.Next();
                }

                #endregion

                #region Methods

                /// <summary>
                /// The node's neighborhood field is stored in ExtendedData and is sent back in the
                /// same field by ToNode.
                /// </summary>
                public void LoadFrom(AddressItem item)
                {
                    // The device's id takes the place of the random id set by the constructor.
                    RecordId = item.id;
                    Name = item.name;
                    Address = item.address;
                    Country = item.country;
                    Province = item.province;
                    City = item.city;
                    Street = item.street;
                    PostalCode = item.postcode;
                    POBox = item.pobox;
                    ExtendedData = item.neighborhood;
                }

                /// <summary>
                /// The id is set before the switch, so every state, including ones that copy no
                /// fields, yields an item that carries the id.
                /// </summary>
                public AddressItem ToNode(DataItemState state)
                {
                    var node = new AddressItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            // Added and Modified share the field copying. Only Added sets the Add
                            // flag, so a Modified item keeps whatever default the state field has.
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = Name;
                            node.address = Address;
                            node.country = Country;
                            node.province = Province;
                            node.city = City;
                            node.street = Street;
                            node.postcode = PostalCode;
                            node.pobox = POBox;
                            node.neighborhood = ExtendedData;
                            break;
                        // A removal carries only the id and the Remove flag. The address fields
                        // stay empty.
                        case DataItemState.Deleted:
                            node.state = DataUpdateState.Remove;
                            break;
                        // Any other state, such as Unchanged, returns an item with just the id.
                        default:
                            break;
                    }
                    return node;
                }

                #endregion

                #region Fields

                public Int32 RecordId;
                public string Name;
                public string Address;
                public string Country;
                public string Province;
                public string City;
                public string Street;
                public string PostalCode;
                public string POBox;
                public string ExtendedData;

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
