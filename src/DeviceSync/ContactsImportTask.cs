/*
 * Imports contacts from a device's SQLite contacts database into a ContactSyncManager, running as
 * an AsyncTask. The constructor builds the database path from the data folder, a folder chosen by
 * the VersionKind, and a file name, all taken from resource strings. OnWork checks that the file
 * exists and then runs ImportContacts. ImportContacts opens the nested ContactsDbReader, turns
 * each accounts row into a Contact, and then replaces the manager's contact, group and account
 * lists. For each contact the reader runs separate parameterised queries on the attributes,
 * metadata, addresses, photos and notes tables, all keyed by the contact's Id, through SqlQuery
 * with SQL text held in SqlStatements.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// Folder:: /accounts/1000/pimdata/contacts
    /// File:: 2-pim.db
    /// </summary>
    internal class ContactsImportTask : AsyncTask
    {
        /// <summary>
        /// Owns one SqliteHelper over the task's database file for its whole life, and every Read
        /// method queries through it, so no read may run after Dispose has closed the helper and
        /// set it to null. While building Contact objects it also passes labels to the sync
        /// manager's LabelList.
        /// </summary>
        private class ContactsDbReader : IDisposable
        {
            /// <summary>
            /// Set in the constructor and set to null by ReleaseResources; any query made while it
            /// is null fails on the ExecuteDataTable call.
            /// </summary>
            private ZALRELIN.Common.Data.SqliteHelper helper;
            private ContactSyncManager syncManager;
            private List<LabelRecord> labels;
            private ContactsImportTask task;
            private List<string> keys;
            private int count;

            /// <summary>
            /// Throws ArgumentException before opening anything when the task's path names no file,
            /// so in that case the caller's using block never gets an instance to dispose.
            /// </summary>
            public ContactsDbReader(ContactsImportTask task, ContactSyncManager syncManager)
            {
                if (!System.IO.File.Exists(task.DbFilePath))
                {
                    throw new System.ArgumentException("Pim.db not exist");
                }
                this.syncManager = syncManager;
                this.task = task;
                helper = new ZALRELIN.Common.Data.SqliteHelper(task.DbFilePath);
                keys = new System.Collections.Generic.List<string>();
            }

            /// <summary>
            /// Finalizer path for a reader that was never disposed; ReleaseResources closes the
            /// helper whatever flag it is given.
            /// </summary>
            ~ContactsDbReader()
            {
                ReleaseResources(false);
            }

            public void Dispose()
            {
                ReleaseResources(true);
                // Once the helper is closed the finalizer has nothing left to do, so it is
                // suppressed.
                System.GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Setting the helper to null after closing it makes repeated calls do nothing, so
            /// Dispose followed by the finalizer, or two Dispose calls, close it only once.
            /// </summary>
            public void ReleaseResources(bool disposing)
            {
                if (helper != null)
                {
                    helper.Close();
                    helper = null;
                }
            }

            /// <summary>
            /// Any exception stops the read and is passed on to the caller, so a partial list is
            /// never returned. A null row collection gives an empty list.
            /// </summary>
            public System.Collections.Generic.List<Contact> ReadContacts()
            {
                System.Collections.Generic.List<Contact> result = new System.Collections.Generic.List<Contact>();

                try
                {
                    // Each accounts row becomes one Contact through BuildContact, which runs
                    // twelve more queries for that row, so the total number of queries grows with
                    // the number of contacts.
                    System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectContacts);
                    if (rows != null)
                    {
                        foreach (System.Data.DataRow row in rows)
                        {
                            Contact contact = BuildContact(row);
                            result.Add(contact);
                        }
                    }
                    return result;
                }
                catch (System.Exception)
                {
                    // A bare throw keeps the original stack trace for ImportContacts, which
                    // catches it.
                    throw;
                }
            }

            #region name subTable

            /// <summary>
            /// Fills the name fields from attributes rows whose ParentKind is the kind's enum name
            /// and whose SubKind is one of the six name parts. LENGTH(value) in the SQL drops rows
            /// whose Value is empty or null. If one part appears in several rows, the last row wins
            /// for the single fields, while each non-empty nickname is appended.
            /// </summary>
            private void ReadNameParts(Contact contact, ContactsImportTask.PropertyKind kind)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));
                // kind.ToString() gives the enum member's name, so the enum names must match the
                // ParentKind text stored in the database exactly, case included.
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@ParentKind", kind.ToString()));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectNameParts, parameters.ToArray());
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                    {
                        // An exception on one row is swallowed so the remaining name rows are
                        // still read; a row whose SubKind parses to none matches no case and
                        // changes nothing.
                        try
                        {
                            ContactsImportTask.SubKind subKind = ParseSubKind(row);
                            var detail = BBS10Util.SafeGetStr(row, "Detail");
                            var version = BBS10Util.SafeGetStr(row, "Version");
                            switch (subKind)
                            {
                                case ContactsImportTask.SubKind.surname:
                                    {
                                        contact.FamilyName = detail;
                                        break;
                                    }
                                case ContactsImportTask.SubKind.given:
                                    {
                                        contact.GivenName = detail;
                                        break;
                                    }
                                case ContactsImportTask.SubKind.middle:
                                    {
                                        contact.MiddleName = detail;
                                        break;
                                    }
                                case ContactsImportTask.SubKind.prefix:
                                    {
                                        contact.Prefix = detail;
                                        break;
                                    }
                                case ContactsImportTask.SubKind.suffix:
                                    {
                                        contact.Suffix = detail;
                                        break;
                                    }
                                case ContactsImportTask.SubKind.nickname:
                                    {
                                        if (!string.IsNullOrEmpty(detail))
                                        {
                                            contact.NickNames.Add(detail);
                                        }
                                        break;
                                    }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            #endregion

            #region metadata table

            /// <summary>
            /// Adds one date property for each metadata row of Kind 'date'. The label comes from
            /// the row's SubKind through GetLabel, so an empty SubKind becomes the localized Home
            /// text, and the date comes from the Modified column.
            /// </summary>
            private void ReadDates(Contact contact)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectDates, parameters.ToArray());
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                    {
                        string rawLabel = BBS10Util.SafeGetStr(row, "SubKind");
                        string label = GetLabel(rawLabel);
                        // An unconvertible Modified value throws here. The exception passes
                        // through ReadContacts and ends the whole import as failed. The
                        // date is stored as UTC.
                        System.DateTime localDate = System.Convert.ToDateTime(row["Modified"]).ToLocalTime();
                        {
                            System.DateTime utcDate = localDate.ToUniversalTime();
                            {
                                Contact.ContactDateProperty dateProperty = new Contact.ContactDateProperty(label, utcDate);
                                contact.Dates.Add(dateProperty);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Turns a null or empty raw label into the localized "Home" text and passes the result
            /// to LabelList.CheckAdd with type Other before returning it. Date, phone, email,
            /// website and IM labels all go through here; address and organization labels do not.
            /// </summary>
            private string GetLabel(string rawLabel)
            {
                string label = string.Empty;

                if (string.IsNullOrEmpty(rawLabel))
                {
                    label = DORLAVIO.Localization.ML.GetText("pim.label.home", "Home");
                }
                else
                {
                    label = rawLabel;
                }

                syncManager.LabelList.CheckAdd(label, PropertyLabelType.Other);
                return label;
            }

            /// <summary>
            /// Builds a T by reflection, calling its public constructor with (label, value), so T
            /// needs a public constructor that accepts two string arguments in that order. The
            /// label is the row's Value column, except for email and website rows, which use the
            /// SubKind column; the value is always the Detail column. Example: a phone row with
            /// Value 'mobile' and Detail '5551234' yields T('mobile', '5551234').
            /// </summary>
            private T CreateProperty<T>(System.Data.DataRow row, ContactsImportTask.PropertyKind kind)
            {
                T property = default(T);
                string label = BBS10Util.SafeGetStr(row, "Value");
                if (kind == ContactsImportTask.PropertyKind.email || kind == ContactsImportTask.PropertyKind.website)
                {
                    label = BBS10Util.SafeGetStr(row, "SubKind");
                }
                label = GetLabel(label);
                string value = BBS10Util.SafeGetStr(row, "Detail");
                property = (T)Activator.CreateInstance(typeof(T), new object[] { label, value });
                return property;
            }

            /// <summary>
            /// Converts the SubKind column to the enum by exact, case-sensitive member name. Text
            /// that is not a member name, for example 'Mobile' with a capital M, makes Enum.Parse
            /// throw, and the method then returns SubKind.none.
            /// </summary>
            private ContactsImportTask.SubKind ParseSubKind(System.Data.DataRow row)
            {
                SubKind subKind = SubKind.none;
                try
                {
                    subKind = (SubKind)Enum.Parse(typeof(SubKind), BBS10Util.SafeGetStr(row, "SubKind"));
                }
                catch (Exception)
                {
                }
                return subKind;
            }

            /// <summary>
            /// Reads the attributes rows of one ParentKind, leaving out the three organization
            /// sub-kinds, and adds each row to the contact list that belongs to that kind.
            /// BuildContact calls it once for each of six kinds. A kind with no case in the switch,
            /// such as name or date, would still be queried but would add nothing.
            /// </summary>
            private void ReadProperties(Contact contact, ContactsImportTask.PropertyKind kind)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@ParentKind", kind.ToString()));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectPropertiesByKind, parameters.ToArray());
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                    {
                        ContactsImportTask.SubKind subKind = ParseSubKind(row);
                        switch (kind)
                        {
                            // Fax numbers are phone numbers, labelled as the phone rows are.
                            case ContactsImportTask.PropertyKind.Fax:
                            case ContactsImportTask.PropertyKind.phone:
                                {
                                    Contact.ContactNormalProperty phone = this.CreateProperty<Contact.ContactNormalProperty>(row, kind);
                                    contact.PhoneNumbers.Add(phone);
                                    break;
                                }
                            case ContactsImportTask.PropertyKind.email:
                                {
                                    Contact.ContactNormalProperty email = this.CreateProperty<Contact.ContactNormalProperty>(row, kind);
                                    contact.Emails.Add(email);
                                    break;
                                }
                            case ContactsImportTask.PropertyKind.instant_messaging:
                                // Rows whose SubKind is bbm_pin are skipped. Every other
                                // instant_messaging row becomes an IM address, including a row
                                // whose SubKind did not parse and came back as none.
                                if (subKind != ContactsImportTask.SubKind.bbm_pin)
                                {
                                    Contact.ContactImProperty imAddress = this.CreateProperty<Contact.ContactImProperty>(row, kind);
                                    contact.IMAddresses.Add(imAddress);
                                }
                                break;
                            // Profile rows also become IM addresses, with no sub-kind filter.
                            case ContactsImportTask.PropertyKind.profile:
                                {
                                    Contact.ContactImProperty imAddress = this.CreateProperty<Contact.ContactImProperty>(row, kind);
                                    contact.IMAddresses.Add(imAddress);
                                }
                                break;
                            case ContactsImportTask.PropertyKind.website:
                                {
                                    Contact.ContactNormalProperty website = this.CreateProperty<Contact.ContactNormalProperty>(row, kind);
                                    contact.Websites.Add(website);
                                }
                                break;
                        }
                    }
                }
            }
            #endregion

            #region org_affiliation table

            /// <summary>
            /// Collapses all org_name, department and title rows into at most one organization,
            /// where the last matching row wins for each part. The organization is added only when
            /// at least one part is non-empty, and its label is the localized "Work" text. Example:
            /// a single department row 'Sales' gives one organization with an empty name and title
            /// and the department Sales.
            /// </summary>
            private void ReadOrganization(Contact contact)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@ParentKind", ContactsImportTask.PropertyKind.org_affiliation.ToString()));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectOrganizations, parameters.ToArray());
                if (rows != null)
                {
                    string organizationName = string.Empty;
                    string department = string.Empty;
                    string title = string.Empty;
                    foreach (System.Data.DataRow row in rows)
                    {
                        ContactsImportTask.SubKind subKind = ParseSubKind(row);
                        string detail = BBS10Util.SafeGetStr(row, "Detail");
                        switch (subKind)
                        {
                            case ContactsImportTask.SubKind.org_name:
                                organizationName = detail;
                                break;
                            case ContactsImportTask.SubKind.department:
                                department = detail;
                                break;
                            case ContactsImportTask.SubKind.title:
                                title = detail;
                                break;
                        }
                    }
                    if (!(string.IsNullOrEmpty(organizationName) && string.IsNullOrEmpty(department) && string.IsNullOrEmpty(title)))
                    {
                        var organization = new Contact.OrganizationProperty(DORLAVIO.Localization.ML.GetText("pim.label.work", "Work"), organizationName, string.Empty);
                        organization.Title = title;
                        organization.Department = department;
                        contact.Organizations.Add(organization);
                    }
                }
            }
            #endregion

            #region address table

            /// <summary>
            /// Adds one address for each addresses row. The label is the Value column used as it
            /// stands, without GetLabel, so address labels are neither defaulted nor passed to
            /// LabelList.
            /// </summary>
            private void ReadAddresses(Contact contact)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectAddresses, parameters.ToArray());
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                    {
                        string label = BBS10Util.SafeGetStr(row, "Value");
                        Contact.AddressProperty address = new Contact.AddressProperty(label);
                        address.Country = BBS10Util.SafeGetStr(row, "Country");
                        address.Province = BBS10Util.SafeGetStr(row, "Region");
                        address.City = BBS10Util.SafeGetStr(row, "Locality");
                        // The two address lines are joined with no separator, e.g. '12 Main St'
                        // and 'Apt 4' become '12 Main StApt 4'.
                        address.Street = BBS10Util.SafeGetStr(row, "AddrLine1") + BBS10Util.SafeGetStr(row, "AddrLine2");
                        address.PostalCode = BBS10Util.SafeGetStr(row, "Postal");
                        contact.Addresses.Add(address);
                    }
                }
            }
            #endregion

            #region photo table

            /// <summary>
            /// Uses only the last photos row for the contact and takes the file name from its
            /// Image1 path. It looks for that file under the data folder, first in one avatar
            /// folder and then in a second; when neither holds the file, PictureData is left as it
            /// was.
            /// </summary>
            private void ReadPhoto(Contact contact)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectPhoto, parameters.ToArray());
                if (rows != null)
                {
                    if (rows.Count > 0)
                    {
                        System.Data.DataRow lastRow = rows[rows.Count - 1];
                        if (lastRow != null)
                        {
                            string imagePath = BBS10Util.SafeGetStr(lastRow, "Image1");
                            {
                                // Separators are made to suit the host OS before GetFileName, so a
                                // stored path written with either separator still gives its last
                                // segment, e.g. 'a/b/p.jpg' yields 'p.jpg'.
                                if (!OSUtils.IsWindows)
                                {
                                    imagePath = imagePath.Replace("\\", "/");
                                }
                                else
                                {
                                    imagePath = imagePath.Replace('/', '\\');
                                }
                                string fileName = System.IO.Path.GetFileName(imagePath);
                                string photoPath = string.Empty;
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    // The relative folder is written with backslashes, so on other
                                    // systems it is rewritten with forward slashes before the
                                    // existence check.
                                    photoPath = System.IO.Path.Combine(task.dataFolder, System.IO.Path.Combine("pictures\\blackberry_messenger\\chat\\avatar", fileName));
                                    if (!OSUtils.IsWindows)
                                    {
                                        photoPath = photoPath.Replace("\\", "/");
                                    }
                                    if (!System.IO.File.Exists(photoPath))
                                    {
                                        // A second folder, tried only when the first candidate
                                        // file is missing; the result is checked again below
                                        // before any read.
                                        photoPath = System.IO.Path.Combine(task.dataFolder, System.IO.Path.Combine("blackberry\\messenger\\pictures\\avatar", fileName));
                                    }
                                    if (!OSUtils.IsWindows)
                                    {
                                        photoPath = photoPath.Replace("\\", "/");
                                    }
                                    if (System.IO.File.Exists(photoPath))
                                    {
                                        // The array is sized from the file length and filled by
                                        // one Read call; the length is cast to int for that call.
                                        using (System.IO.FileStream stream = System.IO.File.Open(photoPath, FileMode.Open))
                                        {
                                            contact.PictureData = new byte[stream.Length];
                                            stream.Read(contact.PictureData, 0, (int)stream.Length);
                                            stream.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region note table

            /// <summary>
            /// Appends each non-empty NoteLines value from the contact's notes rows, in the order
            /// the query returns them.
            /// </summary>
            private void ReadNotes(Contact contact, ContactsImportTask.PropertyKind kind)
            {
                System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@Id", contact.Id));
                parameters.Add(new System.Data.SQLite.SQLiteParameter("@ParentKind", kind.ToString()));

                System.Data.DataRowCollection rows = ContactsImportTask.SqlQuery.QueryRows(helper, ContactsImportTask.SqlStatements.SelectNotes, parameters.ToArray());
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                    {
                        string noteText = BBS10Util.SafeGetStr(row, "NoteLines");
                        if (!string.IsNullOrEmpty(noteText))
                        {
                            contact.Notes.Add(noteText);
                        }
                    }
                }
            }
            #endregion

            /// <summary>
            /// Combines the current FullName with the parts that ReadNameParts filled, in
            /// family-name-first order, so it is only useful after ReadNameParts has run.
            /// </summary>
            private string GetFullName(Contact contact)
            {
                return ContactName.GetFullName(contact.FullName, contact.GivenName, contact.MiddleName, contact.FamilyName, contact.Prefix, contact.Suffix, true, NameOrder.FamilyGivenName);
            }

            private Contact BuildContact(System.Data.DataRow row)
            {
                Contact contact = new Contact(syncManager);
                contact.Id = BBS10Util.SafeGetInt(row, "Id");
                contact.CreateTime = row["Created"] is System.DBNull ? System.DateTime.MinValue : (System.DateTime)row["Created"];
                contact.ModifiedTime = row["Modified"] is System.DBNull ? System.DateTime.MinValue : (System.DateTime)row["Modified"];

                ReadNameParts(contact, ContactsImportTask.PropertyKind.name);
                // FullName is computed straight after the name parts are read and before any other
                // read.
                contact.FullName = GetFullName(contact);

                ReadDates(contact);
                ReadOrganization(contact);
                ReadNotes(contact, ContactsImportTask.PropertyKind.note);
                ReadProperties(contact, ContactsImportTask.PropertyKind.phone);
                ReadProperties(contact, ContactsImportTask.PropertyKind.Fax);
                ReadProperties(contact, ContactsImportTask.PropertyKind.email);
                ReadProperties(contact, ContactsImportTask.PropertyKind.website);
                ReadAddresses(contact);
                ReadProperties(contact, ContactsImportTask.PropertyKind.instant_messaging);
                ReadProperties(contact, ContactsImportTask.PropertyKind.profile);
                ReadPhoto(contact);

                contact.AcceptChanges();

                return contact;
            }
        }

        /// <summary>
        /// The same manager is handed to the reader, which passes labels to its LabelList;
        /// ImportContacts replaces its lists.
        /// </summary>
        private ContactSyncManager syncManager;
        /// <summary>
        /// Computed once in the constructor; the reader reads it through DbFilePath.
        /// </summary>
        private string dbFilePath;
        private VersionKind versionKind;
        /// <summary>
        /// Root under which both the database and the photo files are looked up.
        /// </summary>
        private string dataFolder;

        /// <summary>
        /// Contact sqlite database relative path after doing backup.
        /// </summary>
        private const string BackupDbFolder = @"S/settings/accounts/1000/sysdata/pim/db";
        /// <summary>
        /// Contact sqlite database relative path before doing backup.
        /// </summary>
        private const string StartupDbFolder = @"S/settings/accounts/1000/_startup_data/sysdata/pim/db";
        /// <summary>
        /// Bbs5.1:: Contact startup data relative path before doing backup.
        /// </summary>
        private const string StartupContactsFolder = @"S/settings/accounts/1000/_startup_data/pimdata/contacts/2";
        /// <summary>
        /// Bbs5.1:: Contact startup data relative path after doing backup.
        /// </summary>
        private const string BackupContactsFolder = @"S/settings/accounts/1000/pimdata/contacts/2";
        /// <summary>
        /// Contact sqlite database file name.
        /// </summary>
        private const string DbFileName = "2-pim.db";

        /// <summary>
        /// Picks the database folder by version: V10_3_1 uses one resource string and every other
        /// version uses another, while the file name is a third. On hosts other than Windows,
        /// backslashes in the combined path are turned into the platform separator.
        /// </summary>
        public ContactsImportTask(ContactSyncManager syncManager, string dataFolder, VersionKind versionKind, SyncCompletedHandler completedHandler, object userState)
            : base(completedHandler, userState)
        {
            this.syncManager = syncManager;
            this.versionKind = versionKind;
            this.dataFolder = dataFolder;
            string dbFolder = string.Empty;
            if (versionKind == VersionKind.V10_3_1)
            {
                dbFolder = ResourceStrings.GetResourceString(4455);
            }
            else
            {
                dbFolder = ResourceStrings.GetResourceString(4359);
            }
            dbFilePath = System.IO.Path.Combine(this.dataFolder, System.IO.Path.Combine(dbFolder, ResourceStrings.GetResourceString(7138)));
            if (!OSUtils.IsWindows)
            {
                dbFilePath = dbFilePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so ImportContacts runs only when the database file
        /// exists; otherwise the task reports false without opening anything.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool dbExists = System.IO.File.Exists(dbFilePath);
            return dbExists && ImportContacts();
        }

        /// <summary>
        /// Catches any exception, including a missing file in the reader constructor or a failed
        /// query. The manager's overall SyncState becomes Completed either way, but the contact
        /// list's state changes only on success. On success the contact, group and account lists
        /// are cleared and only contacts are added back, so the group and account lists end up
        /// empty.
        /// </summary>
        private bool ImportContacts()
        {
            try
            {
                using (ContactsDbReader reader = new ContactsDbReader(this, syncManager))
                {
                    // The contacts are read before the lists are cleared, so a failed read keeps
                    // the previous contacts.
                    System.Collections.Generic.List<Contact> contacts = reader.ReadContacts();
                    syncManager.ContactList.ListClear();
                    syncManager.GroupList.ListClear();
                    syncManager.AccountList.Clear();
                    syncManager.AccountList.SyncState = SyncState.Completed;
                    syncManager.GroupList.SyncState = SyncState.Completed;
                    foreach (Contact contact in contacts)
                    {
                        syncManager.ContactList.ListAdd(contact);
                        contact.AcceptChanges();
                    }
                }
                // Set after the using block, so the reader's database is already closed by this
                // point.
                syncManager.ContactList.SyncState = SyncState.Completed;
                syncManager.SyncState = SyncState.Completed;
                return true;
            }
            catch
            {
                syncManager.SyncState = SyncState.Completed;
                return false;
            }
        }

        /// <summary>
        /// The reader constructor checks this path before it opens the file.
        /// </summary>
        public string DbFilePath
        {
            get
            {
                return dbFilePath;
            }
        }

        public string DataFolder
        {
            get
            {
                return dataFolder;
            }
        }

        private enum PropertyKind
        {
            date,
            email,
            Fax,
            instant_messaging,
            name,
            org_affiliation,
            phone,
            profile,
            note,
            website
        }

        /// <summary>
        /// Matched by name against the SubKind column, case-sensitively. none (0) is what
        /// ParseSubKind returns for text that matches no member.
        /// </summary>
        private enum SubKind
        {
            none = 0,
            Aim,
            anniversary,
            bbm_pin,
            birthday,
            department,
            detail,
            facebook,
            given,
            google_talk,
            home,
            jobber,
            middle,
            mobile,
            Msn,
            nickname,
            org_name,
            other,
            personal,
            prefix,
            skype,
            suffix,
            surname,
            title,
            Tsx,
            twitter,
            work,
            yahoo_messenger
        }

        /// <summary>
        /// Thin wrappers over SqliteHelper.ExecuteDataTable. The overloads without parameters pass
        /// null, and null selects the ExecuteDataTable call that takes no parameters.
        /// </summary>
        private class SqlQuery
        {
            public SqlQuery()
            {
            }

            public static System.Collections.Generic.List<object> QueryColumn(ZALRELIN.Common.Data.SqliteHelper helper, string sql, string columnName)
            {
                return QueryColumn(helper, sql, null, columnName);
            }

            /// <summary>
            /// Collects one column from every row. A null table throws ArgumentException carrying
            /// the SQL text, while a table with no rows gives an empty list.
            /// </summary>
            public static System.Collections.Generic.List<object> QueryColumn(ZALRELIN.Common.Data.SqliteHelper helper, string sql, System.Data.SQLite.SQLiteParameter[] parameters, string columnName)
            {
                System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                System.Data.DataTable table = null;
                if (parameters != null)
                {
                    table = helper.ExecuteDataTable(sql, parameters);
                }
                else
                {
                    table = helper.ExecuteDataTable(sql);
                }
                if (table != null)
                {
                    if (table.Rows != null && table.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in table.Rows)
                        {
                            result.Add(row[columnName]);
                        }
                    }
                    return result;
                }
                else
                {
                    throw new System.ArgumentException("Query failed:" + sql);
                }
            }

            public static System.Data.DataRowCollection QueryRows(ZALRELIN.Common.Data.SqliteHelper helper, string sql)
            {
                return QueryRows(helper, sql, null);
            }

            /// <summary>
            /// Unlike QueryColumn, a null table comes back as null instead of an exception, and
            /// every caller in the reader treats null as no rows.
            /// </summary>
            public static System.Data.DataRowCollection QueryRows(ZALRELIN.Common.Data.SqliteHelper helper, string sql, System.Data.SQLite.SQLiteParameter[] parameters)
            {
                System.Data.DataTable table = null;
                if (parameters != null)
                {
                    table = helper.ExecuteDataTable(sql, parameters);
                }
                else
                {
                    table = helper.ExecuteDataTable(sql);
                }

                if (table != null)
                {
                    if (table.Rows != null)
                    {
                        return table.Rows;
                    }
                }
                return null;
            }
        }

        private static class SqlStatements
        {
            public static readonly string SelectContacts = "SELECT * FROM accounts";
            public static readonly string SelectNameParts = "SELECT * FROM attributes WHERE AccountId = @Id AND ParentKind = @ParentKind AND (SubKind = 'surname' OR SubKind = 'given' OR SubKind = 'middle' OR SubKind = 'prefix' OR SubKind = 'suffix' OR SubKind = 'nickname') AND LENGTH(value)";
            public static readonly string SelectDates = "SELECT * FROM metadata WHERE AccountId = @Id AND Kind = 'date'";
            public static readonly string SelectOrganizations = "SELECT * FROM attributes WHERE AccountId = @Id AND ParentKind = @ParentKind AND (SubKind = 'org_name' OR SubKind = 'department' OR SubKind = 'title')";
            public static readonly string SelectPropertiesByKind = "SELECT * FROM attributes WHERE AccountId = @Id AND ParentKind = @ParentKind AND SubKind != 'org_name' AND SubKind != 'department' AND SubKind != 'title'";
            public static readonly string SelectAddresses = "SELECT * FROM addresses WHERE AccountId  = @Id";
            public static readonly string SelectPhoto = "SELECT * FROM photos WHERE AccountId  = @Id";
            public static readonly string SelectNotes = "SELECT * FROM notes WHERE AccountId = @Id";
        }
    }
}
