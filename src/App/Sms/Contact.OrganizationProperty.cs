/*
 * Holds one organization entry of a contact, such as company, department and title, and converts
 * it to and from the device's organization packet item. Each property reads or writes a field of
 * OrganizationRecord, the object that the DataItem base tracks. Two fields have different names in
 * the record and in the packet: jobdescription is loaded into Job, and phoneticname into
 * CompanyPronunciation. ToNode maps them back the same way. ToNode sends every field for Added or
 * Modified entries, and only the id with a remove flag for Deleted ones.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using OrganizationItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.OrganizationItem;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            OrganizationProperty :
            DataItem<OrganizationProperty.OrganizationRecord>, IOrganizationProperty, ICloneable
        {
            #region Constructors

            public OrganizationProperty()
            {
            }

            /// <summary>
            /// Sets only the label, company and title. Department, job and the other fields stay
            /// unset until assigned.
            /// </summary>
            public OrganizationProperty(string name, string company,
                string title)
            {
                Record.Name = name;
                Record.Company = company;
                Record.Title = title;
            }

            /// <summary>
            /// Every field comes from the received item, including the device's id.
            /// </summary>
            public OrganizationProperty(OrganizationItem item)
            {
                Record.LoadFrom(item);
            }

            #endregion

            #region Methods

            public virtual object Clone()
            {
                // MemberwiseClone is shallow. The next line replaces the shared record, so edits
                // to the copy don't reach the original.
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
                get { return Record.Name; }
                set { Record.Name = value; }
            }

            public string Department
            {
                get { return Record.Department; }
                set { Record.Department = value; }
            }

            public string Company
            {
                get { return Record.Company; }
                set { Record.Company = value; }
            }

            public string Job
            {
                get { return Record.Job; }
                set { Record.Job = value; }
            }

            public string Title
            {
                get { return Record.Title; }
                set { Record.Title = value; }
            }

            public string Symbol
            {
                get { return Record.Symbol; }
                set { Record.Symbol = value; }
            }

            public string CompanyPronunciation
            {
                get { return Record.CompanyPronunciation; }
                set { Record.CompanyPronunciation = value; }
            }

            public string OfficeLocation
            {
                get { return Record.OfficeLocation; }
                set { Record.OfficeLocation = value; }
            }

            #endregion

            #region Nested types

            public class OrganizationRecord : DataRecord
            {
                public Int32 RecordId;
                public string Name;
                public string Company;
                public string Department;
                public string Job;
                public string Title;
                public string Symbol;
                public string CompanyPronunciation;
                public string OfficeLocation;

                /// <summary>
                /// The random id is local only. LoadFrom, or the device's reply to an add, replaces
                /// it.
                /// </summary>
                public OrganizationRecord()
                {
                    var random = new Random(Guid.NewGuid().GetHashCode());
                    RecordId = random.Next();
                }

                public void LoadFrom(OrganizationItem item)
                {
                    RecordId = item.id;
                    Name = item.name;
                    Company = item.company;
                    Department = item.department;
                    // The packet's jobdescription field is kept as Job.
                    Job = item.jobdescription;
                    Title = item.title;
                    Symbol = item.symbol;
                    // The packet's phoneticname field is kept as CompanyPronunciation.
                    CompanyPronunciation = item.phoneticname;
                    OfficeLocation = item.officelocation;
                }

                /// <summary>
                /// For Added or Modified entries this writes every field back under its packet
                /// name. Only Added sets the Add flag.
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
                            node.name = Name;
                            node.company = Company;
                            node.department = Department;
                            node.jobdescription = Job;
                            node.title = Title;
                            node.symbol = Symbol;
                            node.phoneticname = CompanyPronunciation;
                            node.officelocation = OfficeLocation;
                            break;
                        // A removal carries only the id and the Remove flag.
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
