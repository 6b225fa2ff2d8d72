using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using OrganizationItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.OrganizationItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        /// <summary>
        /// One labeled organization entry. Company and title can be set at creation, and the other
        /// fields are set afterwards.
        /// </summary>
        internal class
            OrganizationProperty :
            DataItem<OrganizationProperty.OrganizationRecord>, IOrganizationProperty, ICloneable
        {
            #region Constructors

            public OrganizationProperty()
            {
            }

            public OrganizationProperty(string name, string company,
                string title)
            {
                Record.Name6 = name;
                Record.Company2 = company;
                Record.Title3 = title;
            }

            public OrganizationProperty(OrganizationItem item)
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
                var copy =
                    (OrganizationProperty) base.MemberwiseClone();
                copy.Record =
                    (OrganizationRecord)Record.Clone();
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
                get { return Record.Name6; }
                set { Record.Name6 = value; }
            }

            public string Department
            {
                get { return Record.Department2; }
                set { Record.Department2 = value; }
            }

            public string Company
            {
                get { return Record.Company2; }
                set { Record.Company2 = value; }
            }

            public string Job
            {
                get { return Record.Job2; }
                set { Record.Job2 = value; }
            }

            public string Title
            {
                get { return Record.Title3; }
                set { Record.Title3 = value; }
            }

            public string Symbol
            {
                get { return Record.Symbol2; }
                set { Record.Symbol2 = value; }
            }

            public string CompanyPronunciation
            {
                get { return Record.CompanyPronunciation2; }
                set { Record.CompanyPronunciation2 = value; }
            }

            public string OfficeLocation
            {
                get { return Record.OfficeLocation2; }
                set { Record.OfficeLocation2 = value; }
            }

            #endregion

            #region Nested types

            public class OrganizationRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name6;
                public string Company2;
                public string Department2;
                public string Job2;
                public string Title3;
                public string Symbol2;
                public string CompanyPronunciation2;
                public string OfficeLocation2;

                public OrganizationRecord()
                {
                    // A random local id, used until the phone returns the real one.
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                /// <summary>
                /// The job field maps to the node's jobdescription field, and the company
                /// pronunciation maps to phoneticname. ToNode uses the same pairings.
                /// </summary>
                public void LoadFrom(OrganizationItem item)
                {
                    RecordId = item.id;
                    Name6 = item.name;
                    Company2 = item.company;
                    Department2 = item.department;
                    Job2 = item.jobdescription;
                    Title3 = item.title;
                    Symbol2 = item.symbol;
                    CompanyPronunciation2 = item.phoneticname;
                    OfficeLocation2 = item.officelocation;
                }

                /// <summary>
                /// Added entries are marked Add and deleted ones Remove. Modified entries send
                /// every field with no marker.
                /// </summary>
                public OrganizationItem ToNode(DataItemState state)
                {
                    var node = new OrganizationItem();
                    node.id = RecordId;
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (state == DataItemState.Added)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = Name6;
                            node.company = Company2;
                            node.department = Department2;
                            node.jobdescription = Job2;
                            node.title = Title3;
                            node.symbol = Symbol2;
                            node.phoneticname = CompanyPronunciation2;
                            node.officelocation = OfficeLocation2;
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
