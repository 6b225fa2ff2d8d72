/*
 * Links a contact to one group by the group's id and converts that link to and from the device's
 * group packet item. The record holds only the link's own id and the group id. The group's name is
 * not stored: Name looks it up through the owning contact's address book on every read. ToNode
 * sends the group id for Added or Modified links, and only the id with a remove flag for Deleted
 * ones.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using GroupItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.GroupItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class GroupProperty :
            DataItem<GroupProperty.GroupRecord>, IContactGroupProperty, ICloneable
        {
            #region Fields

            /// <summary>
            /// The owning contact, used only to reach the address book's group list when Name is
            /// read. The parameterless constructor leaves it null.
            /// </summary>
            private Contact contact;

            #endregion

            #region Constructors

            public GroupProperty()
            {
            }

            /// <summary>
            /// Creates a new link to the given group. The link's own record id stays the random
            /// local value.
            /// </summary>
            internal GroupProperty(Contact contact,
                int groupId)
            {
                this.contact = contact;
                Record.GroupId = groupId;
            }

            /// <summary>
            /// The record takes both the link id and the group id from the received item.
            /// </summary>
            internal GroupProperty(Contact contact,
                GroupItem item)
            {
                this.contact = contact;
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                // Only the record is cloned. The copy keeps the same owning contact reference.
                var copy =
                    (GroupProperty) base.MemberwiseClone();
                copy.Record =
                    (GroupRecord)Record.Clone();
                return copy;
            }

            #endregion

            #region Properties

            public int Id
            {
                get { return Record.RecordId; }
                set { Record.RecordId = value; }
            }

            public int GroupId
            {
                get { return Record.GroupId; }
                set { Record.GroupId = value; }
            }

            public string Name
            {
                get
                {
                    // The group is looked up on every read, so if the group is renamed in the
                    // group list, the new name shows here without any change to this record.
                    var group = contact.AddressBook.GroupList.FindById(GroupId);
                    if (group != null)
                    {
                        return group.Name;
                    }
                    // A group id that the group list doesn't know gives an empty string, not null.
                    return string.Empty;
                }
            }

            #endregion

            #region Nested types

            public class GroupRecord : DataRecord
            {
                public Int32 RecordId;
                public Int32 GroupId;

                public GroupRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(GroupItem item)
                {
                    RecordId = item.id;
                    GroupId = item.groupid;
                }

                /// <summary>
                /// Builds the packet item for this link. Name is not part of the record, so it is
                /// never sent.
                /// </summary>
                public GroupItem ToNode(DataItemState state)
                {
                    var node = new GroupItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.id = RecordId;
                            node.groupid = GroupId;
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
