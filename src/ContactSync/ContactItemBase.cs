/*
 * Defines the item types held in a contact's property lists, each a DataItem wrapping one
 * ContactRecord property record and exposing that record's fields as pass-through properties.
 * PropertyBase supplies Id and copying, NamedPropertyBase adds Name, and NormalPropertyBase adds
 * Value and Primary; each concrete type fixes a record type and adds its own fields. Cloning
 * creates a new instance of the runtime type and then copies a cloned record into it, so every
 * concrete type needs a public parameterless constructor. GroupProperty keeps its owning Contact
 * and looks its name up from the manager's groups instead of storing it.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    internal partial class Contact
    {
        /// <summary>
        /// The new() constraint on the record type matters because constructors such as
        /// StringProperty(string) write to Record at once, relying on DataItem&lt;T&gt; to have a
        /// record ready at construction.
        /// </summary>
        internal class PropertyBase<T> : DataItem<T>, IContactProperty where T : ContactRecord.PropertyRecord, new()
        {
            public int Id
            {
                get { return Record.Id; }
                set { Record.Id = value; }
            }

            public virtual void CopyFrom(PropertyBase<T> source)
            {
                // Takes a clone of the source record instead of sharing it; the cast assumes the
                // clone has the same record type T.
                Record = (T)source.Record.Clone();
            }

            public virtual object Clone()
            {
                // Activator builds the runtime type rather than PropertyBase<T>, so a cloned
                // IMProperty stays an IMProperty; this requires a public parameterless constructor
                // on that type.
                PropertyBase<T> copy = (PropertyBase<T>)Activator.CreateInstance(this.GetType());
                copy.CopyFrom(this);
                return copy;
            }
        }

        internal class NamedPropertyBase<T> : PropertyBase<T>, INamedProperty where T : ContactRecord.NamedPropertyRecord, new()
        {
            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }
        }

        internal class NormalPropertyBase<T> : NamedPropertyBase<T>, IContactNormalProperty where T : ContactRecord.NormalPropertyRecord, new()
        {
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
        }

        internal class NormalProperty : NormalPropertyBase<ContactRecord.NormalPropertyRecord>
        {
            public NormalProperty() { }
        }

        internal class GroupProperty : PropertyBase<ContactRecord.GroupPropertyRecord>, IContactGroupProperty
        {
            /// <summary>
            /// Set by the owner-taking constructor, by GroupPropertyList.Add and by Clone; Name
            /// dereferences it, so it must be set before Name is read.
            /// </summary>
            internal Contact Owner;

            public GroupProperty() { }

            public GroupProperty(Contact owner)
            {
                this.Owner = owner;
            }

            public override object Clone()
            {
                // base.Clone uses the parameterless constructor, which leaves Owner unset, so the
                // owner is copied here by hand.
                GroupProperty copy = (GroupProperty)base.Clone();
                copy.Owner = this.Owner;
                return copy;
            }

            public int GroupId
            {
                get { return Record.GroupId; }
                set { Record.GroupId = value; }
            }

            /// <summary>
            /// Not stored on the record: each read looks GroupId up in the manager's group
            /// collection and gives String.Empty when no group is found.
            /// </summary>
            public string Name
            {
                get
                {
                    IContactGroup group = Owner.m_owner.Groups.Find(GroupId);
                    if (group != null)
                        return group.Name;
                    return String.Empty;
                }
            }
        }

        internal class StringProperty : PropertyBase<ContactRecord.StringPropertyRecord>, IContactStringProperty
        {
            public StringProperty() { }

            public StringProperty(string value)
            {
                // Writes the value straight into the record this item already holds.
                Record.Value = value;
            }

            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }
        }

        internal class IMProperty : NormalPropertyBase<ContactRecord.IMAddressPropertyRecord>, IContactIMProperty
        {
            public string ServiceProvider
            {
                get { return Record.ServiceProvider; }
                set { Record.ServiceProvider = value; }
            }
        }

        internal class AddressProperty : NamedPropertyBase<ContactRecord.AddressPropertyRecord>, IAddressProperty
        {
            public AddressProperty() { }

            public AddressProperty(string name)
            {
                // Sets only the label name; every address field keeps its record default.
                Record.Name = name;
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

            public string Address
            {
                get { return Record.Address; }
                set { Record.Address = value; }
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
        }

        internal class OrganizationProperty : NamedPropertyBase<ContactRecord.OrganizationPropertyRecord>, IOrganizationProperty
        {
            public OrganizationProperty() { }

            public OrganizationProperty(string name, string company, string title)
            {
                // Sets label, company and title; department, job, symbol and the remaining fields
                // are left unset.
                Record.Name = name;
                Record.Company = company;
                Record.Title = title;
            }

            public string Company
            {
                get { return Record.Company; }
                set { Record.Company = value; }
            }

            public string Department
            {
                get { return Record.Department; }
                set { Record.Department = value; }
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
        }

        internal class DateProperty : NamedPropertyBase<ContactRecord.DatePropertyRecord>, IContactDateProperty
        {
            public DateProperty() { }

            public DateProperty(string name, DateTime value)
            {
                Record.Name = name;
                // Stored through DateTimeConverter, in the same way as Contact's CreateTime and
                // ModifiedTime.
                Record.Value = DateTimeConverter.UnifyFromDateTime(value);
            }

            public DateTime Value
            {
                // Each read converts the stored form back to a DateTime, and each write converts
                // it again.
                get { return DateTimeConverter.Unify(Record.Value); }
                set { Record.Value = DateTimeConverter.UnifyFromDateTime(value); }
            }
        }
    }
}
