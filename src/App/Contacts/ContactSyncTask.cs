/*
 * Loads a contacts backup from SQLite files into a ContactProvider: accounts first, then groups,
 * then contacts, each built from query rows and then marked as unchanged. OnWork drives the run
 * and owns a ContactDataReader inside a using block, so the three database helpers the reader
 * opens are closed however the run ends. The reader caches an account list so each group and
 * contact can copy its account name and type. It also tracks the names it has issued, so generated
 * account names come out unique. SqlStatements holds the query text, SqliteQuery wraps the helper
 * calls, and the enums map row values to item kinds, field keys and account types.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device;
using DORLAVIO.Localization;
using ZALRELIN.Common.Data;

namespace App.Contacts
{
    /// <summary>
    /// Runs as an AsyncTask. OnWork fills the provider passed to the constructor and reports
    /// success through FireCompleted; failures leave OnWork as exceptions.
    /// </summary>
    internal class ContactSyncTask : ZALRELIN.Device.AsyncTask
    {
        #region ContactSyncTask
        /// <summary>
        /// The provider being filled. Its context supplies the database paths and the product
        /// version, and its Contacts, Groups and Accounts lists receive the results.
        /// </summary>
        private ContactProvider task;
        /// <summary>
        /// Chooses the query variant each Read method uses. When it is Accounts, OnWork also
        /// empties the provider's lists before loading.
        /// </summary>
        private SyncMode mode;

        /// <summary>
        /// The three path properties are read through the provider's context on every access, so
        /// the reader's constructor sees the paths current when OnWork builds it.
        /// </summary>
        private string ContactDBFullPath
        {
            get
            {
                return this.task.context.BackupInfo.ContactDBFullPath;
            }
        }

        private string ContactImageDBFullPath
        {
            get
            {
                return this.task.context.BackupInfo.ContactImageDBFullPath;
            }
        }

        private string ContactAccountDBFullPath
        {
            get
            {
                return this.task.context.BackupInfo.ContactAccountDBFullPath;
            }
        }

        /// <summary>
        /// Stores only the provider; no file is opened until OnWork creates the reader.
        /// </summary>
        public ContactSyncTask(ContactProvider task)
        {
            this.task = task;
        }

        /// <summary>
        /// 工作函数
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // Constructing the reader throws if the contact or image database file is missing,
            // which happens before any list is cleared. The using block closes the databases even
            // when a read throws, and such an exception leaves OnWork without reaching
            // FireCompleted.
            using (ContactDataReader syncHelper = new ContactDataReader(this, task))
            {
                // Clearing happens only in Accounts mode; in the other modes, loaded items are
                // appended to whatever the lists already hold.
                if (mode == SyncMode.Accounts)
                {
                    /*** 清空内部列表 ***/
                    this.task.Contacts.ListClear();
                    this.task.Groups.ListClear();
                    this.task.Accounts.Clear();
                }

                /*** 获得系统账户列表 ***/
                List<ContactAccount> systemAccounts = syncHelper.ReadAccounts(mode);

                // There is one progress step per stage: accounts read, accounts added, groups
                // read, groups added and contacts read, five steps in all. Completion of the
                // contact stage is reported by FireCompleted.
                this.IncStep();

                // The cast requires the Accounts collection to be a List<IContactAccount> at
                // runtime; any other type throws InvalidCastException. Accounts keep the order
                // ReadAccounts gives them, with unsupported ones at the end.
                foreach (ContactAccount account in systemAccounts)
                {
                    ((List<IContactAccount>)this.task.Accounts).Add(account);//添加账户到列表
                }

                // Accounts are marked Equal here, inside the using block. Groups and contacts get
                // the same state only after the reader has been disposed.
                this.task.Accounts.SetItemState(SyncState.Equal);

                this.IncStep();

                // ReadGroups fills the reader's account cache on first use with its own
                // ReadAccounts call in Accounts mode, separate from systemAccounts. Because
                // ReadAccounts restarts name numbering, both lists give identical rows the same
                // names when mode is Accounts.
                List<ContactGroup> groups = syncHelper.ReadGroups(mode);
                this.IncStep();

                foreach (ContactGroup group in groups)
                {
                    this.task.Groups.ListAdd(group);
                    // Accepted after adding, so each group is in its accepted state once it sits
                    // in the provider's list.
                    group.AcceptChanges();
                }
                this.IncStep();

                // Each contact row issues further queries for dates, labeled values, memberships,
                // structured items and the picture, so this stage's query count grows with the
                // number of contacts.
                List<ContactItem> contacts = syncHelper.ReadContacts(mode);
                this.IncStep();

                foreach (ContactItem contact in contacts)
                {
                    this.task.Contacts.ListAdd(contact);
                    contact.AcceptChanges();
                }
            }

            // Runs after the using block, when the databases are already closed; it touches only
            // the in-memory lists.
            this.task.Groups.SetItemState(SyncState.Equal);
            this.task.Contacts.SetItemState(SyncState.Equal);

            // OnWork has no path that returns false; every failure leaves it by exception.
            this.FireCompleted(true);

            return true;
        }
        #endregion

        /// <summary>
        /// Owns the SQLite helpers for the contact, image and account databases and turns their
        /// rows into accounts, groups and contacts. Dispose and the finalizer both close the
        /// helpers, and nulling each field makes a second close do nothing.
        /// </summary>
        private class ContactDataReader : IDisposable
        {
            #region ContactDataReader

            /// <summary>
            /// Helper for the main contact database. Every row query except pictures and
            /// account-name lookups goes through it, as does the table probe in ReadAccounts.
            /// </summary>
            private SqliteHelper iTunesContactDBHelper;
            /// <summary>
            /// Used only by LoadAvatarData.
            /// </summary>
            private SqliteHelper iTunesContactImageDBHelper;
            /// <summary>
            /// Stays null when no account database path is set. ReadAccounts then returns an empty
            /// list, and CreateAccount skips the name lookup.
            /// </summary>
            private SqliteHelper iTunesContactAccountDBHelper;
            private ContactProvider task;
            /// <summary>
            /// Account cache used by CreateContact and CreateContactGroup to copy account name and
            /// type. It is filled by the first ReadContacts or ReadGroups call on this reader and
            /// is not reloaded afterwards.
            /// </summary>
            private List<ContactAccount> accounts;
            private ContactSyncTask _syncTask;
            /// <summary>
            /// Names already issued during the current ReadAccounts call. GetUniqueName consults
            /// and extends it, and ReadAccounts clears it at the start.
            /// </summary>
            private List<string> refNames;
            /// <summary>
            /// Its Major part selects the protype parser in GetAccountName.
            /// </summary>
            private System.Version SystemVersion;
            /// <summary>
            /// The number of unsupported accounts at the tail of the list ReadAccounts is building.
            /// Supported accounts are inserted just before that tail.
            /// </summary>
            private int unsupportedCount;

            public ContactDataReader(ContactSyncTask syncTask, ContactProvider task)
            {
                // File.Exists returns false for null or empty paths, so passing this check means
                // both paths name existing files. The account database path is not checked here.
                if (!File.Exists(syncTask.ContactDBFullPath) || !File.Exists(syncTask.ContactImageDBFullPath))
                {
                    throw new ArgumentException(StringDecoder.DecodeString(3985));
                }

                if (!string.IsNullOrEmpty(syncTask.ContactDBFullPath))
                {
                    this.iTunesContactDBHelper = new SqliteHelper(syncTask.ContactDBFullPath);
                }
                // An empty account path leaves the helper null instead of failing, so loading
                // proceeds without account rows.
                if (!string.IsNullOrEmpty(syncTask.ContactAccountDBFullPath))
                {
                    this.iTunesContactAccountDBHelper = new SqliteHelper(syncTask.ContactAccountDBFullPath);
                }
                this.iTunesContactImageDBHelper = new SqliteHelper(syncTask.ContactImageDBFullPath);
                this.task = task;
                this._syncTask = syncTask;

                this.refNames = new List<string>();

                // Read once here; GetAccountName switches on its Major part for every parsed
                // account.
                SystemVersion = task.context.ProductVersion;
            }

            /// <summary>
            /// Runs only when Dispose was not called, because Dispose suppresses finalization.
            /// </summary>
            ~ContactDataReader()
            {
                this.CloseDatabases(false);
            }

            public void Dispose()
            {
                this.CloseDatabases(true);
                System.GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Closes each helper that is still open and nulls its field, so a repeated call closes
            /// nothing twice.
            /// </summary>
            public void CloseDatabases(bool bDispose)
            {
                if (this.iTunesContactDBHelper != null)
                {
                    this.iTunesContactDBHelper.Close();
                    this.iTunesContactDBHelper = null;
                }
                if (this.iTunesContactImageDBHelper != null)
                {
                    this.iTunesContactImageDBHelper.Close();
                    this.iTunesContactImageDBHelper = null;
                }
                if (this.iTunesContactAccountDBHelper != null)
                {
                    this.iTunesContactAccountDBHelper.Close();
                    this.iTunesContactAccountDBHelper = null;
                }
            }

            public List<ContactItem> ReadContacts(SyncMode accountsReadType)
            {
                // Starts from the unfiltered query, so a SyncMode value outside the three cases
                // reads the same rows as Accounts does.
                string condition = SqlStatements.SelectBaseTable;
                switch (accountsReadType)
                {
                    case SyncMode.Accounts:
                        condition = SqlStatements.SelectBaseTable;
                        break;
                    case SyncMode.Contacts:
                        condition = SqlStatements.SelectBaseTableFiltered;
                        break;
                    case SyncMode.Groups:
                        condition = SqlStatements.SelectBaseTableDefault;
                        break;
                }

                /*** 获取源表 ***/
                List<ContactItem> contactList = new List<ContactItem>();
                try
                {
                    // Contacts look up their account by id, so the account list is loaded once on
                    // first use and cached. It reads the descriptions as the listed accounts do,
                    // so contacts carry the same account names.
                    if (accounts == null)
                    {
                        this.accounts = ReadAccounts(SyncMode.Accounts, true);
                    }
                    // LoadRows returns null when the helper yields no table, and that leaves the
                    // list empty instead of failing.
                    DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, condition);
                    if (dataRows != null)
                    {
                        foreach (DataRow iTunesContact in dataRows)
                        {
                            // CreateContact runs its own per-contact queries, and any exception
                            // from them ends the whole read here.
                            ContactItem contact = CreateContact(iTunesContact);
                            contactList.Add(contact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Debug.WriteLine is compiled in because DEBUG is defined at the top of the
                    // file. The rethrow wraps the failure in an ArgumentException that carries
                    // only the message text, so the original exception type and stack trace are
                    // not kept.
                    Debug.WriteLine(StringDecoder.DecodeString(2414) + ex.Message);
                    throw new ArgumentException(StringDecoder.DecodeString(2414) + ex.Message);
                }
                return contactList;
            }

            /// <summary>
            /// 获得联系人账户
            /// </summary>
            /// <returns></returns>
            public List<ContactAccount> ReadAccounts(SyncMode readType)
            {
                // Public reads always include descriptions, so account names may come from the
                // account database lookup in CreateAccount.
                return ReadAccounts(readType, true);
            }

            private List<ContactAccount> ReadAccounts(SyncMode readType, bool readDescription)
            {
                List<ContactAccount> aList = new List<ContactAccount>();
                // Resetting both fields per call makes name numbering start over each time:
                // reading the same rows twice yields the same generated names.
                refNames.Clear();
                unsupportedCount = 0;

                if (iTunesContactAccountDBHelper != null)
                {
                    string condition = string.Empty;
                    // The table probe runs on the contact database, while DataBaseExists is asked
                    // of the account helper. Both must hold for the primary query set to be used;
                    // otherwise the base set is used.
                    bool hasAccountTable = iTunesContactAccountDBHelper.DataBaseExists && iTunesContactDBHelper.TableExists(StringDecoder.DecodeString(2443));
                    if (hasAccountTable)
                    {
                        switch (readType)
                        {
                            case SyncMode.Accounts:
                                condition = SqlStatements.SelectPrimaryTableByIdB;
                                break;
                            case SyncMode.Contacts:
                                condition = SqlStatements.SelectPrimaryTableByIdA;
                                break;
                            case SyncMode.Groups:
                                condition = SqlStatements.SelectPrimaryTableFallback;
                                break;
                        }
                    }
                    else
                    {
                        switch (readType)
                        {
                            case SyncMode.Accounts:
                                condition = SqlStatements.SelectBaseTableByIdB;
                                break;
                            case SyncMode.Contacts:
                                condition = SqlStatements.SelectBaseTableByIdA;
                                break;
                            case SyncMode.Groups:
                                condition = SqlStatements.SelectBaseTableFallback;
                                break;
                        }
                    }

                    try
                    {
                        DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, condition);
                        if (dataRows != null)
                        {
                            foreach (DataRow accountRow in dataRows)
                            {
                                ContactAccount account = CreateAccount(accountRow, readDescription);
                                // This sorts the list as it is built. Accounts whose type text
                                // equals the localized unsupported text go to the end, and the
                                // others are inserted before that tail in their original order.
                                // Example: rows A, U1, B, U2, where U marks unsupported, give [A],
                                // then [A,U1] with the count at 1, then B inserted at 2-1=1 giving
                                // [A,B,U1], then [A,B,U1,U2].
                                if (account.Type == DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2462), StringDecoder.DecodeString(2495)))
                                {
                                    aList.Add(account);
                                    unsupportedCount++;
                                }
                                else
                                {
                                    aList.Insert(aList.Count - unsupportedCount, account);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and rethrown, so OnWork sees the failure. This
                        // includes the ArgumentException that GetAccountNameINV5 throws for an
                        // unrecognized type part.
                        Loger.WriteLine(ex.Message, LogLevel.Error);
                        throw ex;
                    }
                }

                return aList;
            }

            /// <summary>
            /// 获得联系人分组
            /// </summary>
            /// <returns></returns>
            public List<ContactGroup> ReadGroups(SyncMode accountsReadType)
            {
                // Unlike ReadContacts, an unknown mode leaves the query empty here.
                string condition = string.Empty;
                switch (accountsReadType)
                {
                    case SyncMode.Accounts:
                        // In Accounts mode, the stored group text is used as the complete query,
                        // without a suffix.
                        condition = SqlStatements.groupTableName;
                        break;
                    case SyncMode.Contacts:
                        condition = SqlStatements.SelectGroupTableByIdA;
                        break;
                    case SyncMode.Groups:
                        condition = SqlStatements.SelectGroupTableFallback;
                        break;
                }

                /*** 获取源表 ***/
                List<ContactGroup> groupList = new List<ContactGroup>();
                try
                {
                    // Groups need account names too, so the cache is filled here as well.
                    // Whichever of ReadGroups or ReadContacts runs first loads it; OnWork calls
                    // ReadGroups first.
                    if (accounts == null)
                    {
                        this.accounts = ReadAccounts(SyncMode.Accounts, true);
                    }
                    DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, condition);
                    if (dataRows != null)
                    {
                        foreach (DataRow iTunesGroup in dataRows)
                        {
                            ContactGroup contactGroup = CreateContactGroup(iTunesGroup);
                            groupList.Add(contactGroup);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(ex.Message, LogLevel.Error);
                    throw ex;
                }
                return groupList;
            }

            /// <summary>
            /// Builds one group from its row. It copies account name and type from the cached
            /// accounts when the id matches, then runs a second query for the member ids.
            /// </summary>
            private ContactGroup CreateContactGroup(DataRow dataRow)
            {
                string name = DateConverter.GetString(dataRow, StringDecoder.DecodeString(2522));
                ContactGroup group = new ContactGroup(task, name);
                group.Id = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(2531));
                // The external id is a fixed prefix followed by the numeric group id.
                group.Record.ExternalId = StringDecoder.DecodeString(2536) + group.Id.ToString();
                group.AccountId = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(2549));

                // Find returns null when no cached account has this id, and the group then keeps
                // its default account name and type.
                ContactAccount account = accounts.Find(delegate(ContactAccount item) { return item.Id == group.AccountId; });
                if (account != null)
                {
                    group.AccountName = account.Name;
                    group.AccountType = account.Type;
                }

                string sql = string.Format(SqlStatements.MemberCountFormat, group.Id);
                List<object> members = SqliteQuery.ExecuteList(iTunesContactDBHelper, sql, StringDecoder.DecodeString(2531));
                // Member ids are stored as strings normalized through Convert.ToInt32, so a stored
                // value of 7 becomes "7". MemberCount equals the number of rows returned,
                // duplicates included.
                group.Record.members = members.ConvertAll<string>(delegate(object member) { return Convert.ToInt32(member).ToString(); });
                group.MemberCount = members.Count;
                // Accepting here records the loaded state; OnWork accepts the group again after
                // adding it to the provider.
                group.AcceptChanges();
                return group;
            }

            /// <summary>
            /// Turns an account row into a ContactAccount. An identifier carrying both markers
            /// returns early as AccountType.Sim. Otherwise the kind column (0, 1 or anything else)
            /// picks the type, and the name comes from the account database, the parsed protype or
            /// a generated unique name.
            /// </summary>
            private ContactAccount CreateAccount(DataRow accountRow, bool readDescription)
            {
                ContactAccount contactAccount = new ContactAccount();
                // Synced is the starting kind; only kind 0 changes it to Local.
                contactAccount.Kind = AccountKind.Synced;
                contactAccount.Id = DateConverter.GetInt32(accountRow, StringDecoder.DecodeString(2531));

                string name = DateConverter.GetString(accountRow, StringDecoder.DecodeString(2522));
                string protypeId = DateConverter.GetString(accountRow, StringDecoder.DecodeString(2564));
                string description = string.Empty;
                string accountName = string.Empty;
                if (readDescription)
                {
                    description = DateConverter.GetString(accountRow, StringDecoder.DecodeString(2585));
                    // The lookup runs only for a non-empty description with an open account
                    // helper. Any error is swallowed and leaves accountName empty, so naming falls
                    // back to the generated forms below.
                    if (!string.IsNullOrEmpty(description) && iTunesContactAccountDBHelper != null)
                    {
                        try
                        {
                            accountName = Convert.ToString(iTunesContactAccountDBHelper.ExecuteScalar(StringDecoder.DecodeString(2620), new SQLiteParameter[] { new SQLiteParameter(StringDecoder.DecodeString(2780), description) }));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                int accountKind = DateConverter.GetInt32(accountRow, StringDecoder.DecodeString(2791));
                // The early SIM path applies only when the column is not null and contains both
                // markers. Such an account gets a unique name and CanAdd false, and its
                // Description is not set.
                if (!(accountRow[StringDecoder.DecodeString(2800)] is DBNull))
                {
                    string identifier = accountRow[StringDecoder.DecodeString(2800)].ToString();
                    if (identifier.Contains(StringDecoder.DecodeString(2815)))
                    {
                        if (identifier.Contains(StringDecoder.DecodeString(2824)))
                        {
                            contactAccount.Type = GetContactType(AccountType.Sim);
                            contactAccount.Name = GetUniqueName(StringDecoder.DecodeString(2841));
                            contactAccount.CanAdd = false;
                            return contactAccount;
                        }
                    }
                }

                // Kind 0 gets a fixed local name, added straight to refNames without
                // GetUniqueName. Two kind-0 rows therefore share one name, while a later generated
                // name equal to it receives a numeric suffix.
                switch (accountKind)
                {
                    case 0:
                        contactAccount.Type = GetContactType(AccountType.Unknown);
                        contactAccount.Kind = AccountKind.Local;
                        contactAccount.Name = StringDecoder.DecodeString(1385);
                        refNames.Add(contactAccount.Name);
                        break;
                    case 1:
                        // Kind 1 prefers the name from the account database. Otherwise it uses the
                        // row's name plus a fixed suffix, made unique through GetUniqueName.
                        contactAccount.Type = GetContactType(AccountType.Gmail);
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            contactAccount.Name = accountName;
                        }
                        else
                        {
                            contactAccount.Name = GetUniqueName(name + StringDecoder.DecodeString(2858));
                        }
                        break;
                    default:
                        {
                            string protype = string.Empty;
                            // GetAccountName parses protypeId for the type and fills protype with
                            // display text. The name then falls back from the account database
                            // name to protype, and then to a unique form of the type text.
                            contactAccount.Type = GetContactType(GetAccountName(protypeId, ref protype));
                            if (!string.IsNullOrEmpty(accountName))
                            {
                                contactAccount.Name = accountName;
                            }
                            else
                            {
                                contactAccount.Name = !string.IsNullOrEmpty(protype) ? protype : GetUniqueName(contactAccount.Type);
                            }
                            break;
                        }
                }

                // CanAdd is true only when the type text equals the localized text of AccountType.Unknown.
                contactAccount.CanAdd = contactAccount.Type == GetContactType(AccountType.Unknown);
                // Description is set only on this path, after CanAdd.
                contactAccount.Description = description;
                return contactAccount;
            }

            /// <summary>
            /// Dispatches on the product's major version: 5 uses the older parser, and 6 and 7
            /// share the newer one. Any other version gives Unsupported with an empty protype and
            /// does no parsing.
            /// </summary>
            private AccountType GetAccountName(string protypeId, ref string protype)
            {
                /*** 先获得系统的版本 ***/
                switch (SystemVersion.Major)
                {
                    case 5:
                        {
                            return GetAccountNameINV5(protypeId, ref protype);
                        }
                    case 6:
                    case 7:
                        {
                            return GetAccountNameINV6(protypeId, ref protype);
                        }
                    default:
                        {
                            protype = string.Empty;
                            return AccountType.Unsupported;
                        }
                }
            }

            /// <summary>
            /// The newer parser treats a first marker anywhere in the id as Phone. Otherwise, if a
            /// second marker is present, it splits the id on a separator and searches each part for
            /// one of two tags. The text between the tag and the last closing marker becomes
            /// getVal, and the part with the tag replaced becomes protype. The first part that
            /// yields a value ends the scan.
            /// </summary>
            private AccountType GetAccountNameINV6(string protypeId, ref string protype)
            {
                AccountType accountType = AccountType.Unsupported;
                // protype is cleared first, so it is set only when a tagged part yields a value.
                protype = string.Empty;
                if (protypeId.Contains(StringDecoder.DecodeString(2877)))
                {
                    accountType = AccountType.Phone;
                }
                else
                {
                    string[] result = protypeId.Split(new string[] { StringDecoder.DecodeString(1139) }, StringSplitOptions.RemoveEmptyEntries);
                    if (protypeId.Contains(StringDecoder.DecodeString(2904)))
                    {
                        string getVal = string.Empty;
                        foreach (string c in result)
                        {
                            if (c.Contains(StringDecoder.DecodeString(2921)))
                            {
                                int sBegin = c.IndexOf(StringDecoder.DecodeString(2921));
                                int sEnd = c.LastIndexOf(StringDecoder.DecodeString(2928));
                                // The offset of 3 skips past the start of the shorter tag, and a
                                // value is taken only if at least one character lies before the
                                // closing marker. Example: sBegin 2 and sEnd 10 give Substring(5,
                                // 5), which is the characters at positions 5 through 9.
                                if ((sBegin + 3) < sEnd)
                                {
                                    getVal = c.Substring(sBegin + 3, sEnd - sBegin - 3);
                                    protype = c.Replace(StringDecoder.DecodeString(2921), StringDecoder.DecodeString(2931));
                                    break;
                                }
                            }

                            // This second check also runs for a part whose first tag gave no
                            // value, using an offset of 5 for the longer tag.
                            if (c.Contains(StringDecoder.DecodeString(2934)))
                            {
                                int sBegin = c.IndexOf(StringDecoder.DecodeString(2934));
                                int sEnd = c.LastIndexOf(StringDecoder.DecodeString(2928));
                                if ((sBegin + 5) < sEnd)
                                {
                                    getVal = c.Substring(sBegin + 5, sEnd - sBegin - 5);
                                    protype = c.Replace(StringDecoder.DecodeString(2934), StringDecoder.DecodeString(2931));
                                    break;
                                }
                            }
                        }
                        // getVal is lower-cased and tested against two substrings in order, and
                        // the first match wins. With neither match the type stays Unsupported,
                        // although protype has already been set.
                        if (!string.IsNullOrEmpty(getVal))
                        {
                            if (getVal.ToLower().Contains(StringDecoder.DecodeString(2945)))
                            {
                                accountType = AccountType.Exchange;
                            }
                            else if (getVal.ToLower().Contains(StringDecoder.DecodeString(2956)))
                            {
                                accountType = AccountType.Outlook;
                            }
                        }
                    }
                }
                return accountType;
            }

            /// <summary>
            /// The older parser, used for version 5, applies only when protypeId starts with one of
            /// two prefixes. The text before the first separator is the type part. The text between
            /// that separator and a second one is split on dots, and a segment equal to a fixed
            /// token marks the account as Phone.
            /// </summary>
            private AccountType GetAccountNameINV5(string protypeId, ref string protype)
            {
                AccountType accountType = AccountType.Unsupported;
                if (protypeId.StartsWith(StringDecoder.DecodeString(2963)) || protypeId.StartsWith(StringDecoder.DecodeString(2978)))
                {
                    // Example: a separator at index 6 gives a type part of characters 0 to 5, and
                    // the rest begins at index 7.
                    int separator = protypeId.IndexOf(StringDecoder.DecodeString(2931));
                    string type = protypeId.Substring(0, separator);
                    string rest = protypeId.Substring(separator + 1);
                    rest = rest.Substring(0, rest.IndexOf(StringDecoder.DecodeString(1139)));
                    string[] result = rest.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string value in result)
                    {
                        if (value.ToLower() == StringDecoder.DecodeString(2995))
                        {
                            accountType = AccountType.Phone;
                            break;
                        }
                    }

                    // Replace removes both prefixes wherever they occur in the type part, not only
                    // at its start.
                    type = type.Replace(StringDecoder.DecodeString(2963), null);
                    type = type.Replace(StringDecoder.DecodeString(2978), null);

                    string account = string.Empty;
                    // The longer tag is tried before the shorter one. account is the lower-cased
                    // text from the tag onward, and protype is the type part with the tag
                    // replaced.
                    if (type.Contains(StringDecoder.DecodeString(2934)))
                    {
                        account = type.Substring(type.IndexOf(StringDecoder.DecodeString(2934))).ToLower();
                        protype = type.Replace(StringDecoder.DecodeString(2934), StringDecoder.DecodeString(2931));
                    }
                    else if (type.Contains(StringDecoder.DecodeString(2921)))
                    {
                        account = type.Substring(type.IndexOf(StringDecoder.DecodeString(2921))).ToLower();
                        protype = type.Replace(StringDecoder.DecodeString(2921), StringDecoder.DecodeString(2931));
                    }
                    else
                    {
                        // A type part with neither tag throws. ReadAccounts logs and rethrows the
                        // exception, which ends the whole account read.
                        protype = string.Empty;
                        Debug.WriteLine(StringDecoder.DecodeString(3008) + type);
                        throw new ArgumentException(StringDecoder.DecodeString(3008) + type);
                    }

                    // The substring tests run only when Phone was not already chosen. They run in
                    // a fixed order, so text containing more than one keyword takes the first
                    // match.
                    if (!string.IsNullOrEmpty(account) && accountType != AccountType.Phone)
                    {
                        if (account.Contains(StringDecoder.DecodeString(3061)))
                        {
                            accountType = AccountType.Yahoo;
                        }
                        else if (account.Contains(StringDecoder.DecodeString(2956)))
                        {
                            accountType = AccountType.Outlook;
                        }
                        else if (account.Contains(StringDecoder.DecodeString(2945)))
                        {
                            accountType = AccountType.Exchange;
                        }
                    }
                    return accountType;
                }

                // Ids without either prefix are Unsupported with an empty protype.
                protype = string.Empty;
                return AccountType.Unsupported;
            }

            /// <summary>
            /// Maps a raw label to the stored label name. Delimited labels are stripped and parsed:
            /// known codes become their number as text, and others are registered as custom labels.
            /// An undelimited label is kept as it is, an empty one becomes a localized default, and
            /// both are registered.
            /// </summary>
            private string GetLabelName(string label)
            {
                string labelName = string.Empty;
                if (label.StartsWith(StringDecoder.DecodeString(3072)) && label.EndsWith(StringDecoder.DecodeString(3081)))
                {
                    // Replace removes every occurrence of the delimiters, including any inside the
                    // label, not just the outer pair.
                    string key = label.Replace(StringDecoder.DecodeString(3072), null);
                    key = key.Replace(StringDecoder.DecodeString(3081), null);
                    ErrorCode code = LabelParser.Parse(key);
                    // A parse result other than the enum's zero value is a known code. The string
                    // comparison lets one specific key take this branch too, where it yields "0"
                    // when it parsed to the zero value.
                    if (code != default(ErrorCode) || key == StringDecoder.DecodeString(1684))
                    {
                        labelName = ((int)code).ToString();
                    }
                    else
                    {
                        labelName = key;
                        // Labels are registered only on this custom path; code-mapped labels are
                        // not added to the repository.
                        task.phoneLabelRepository.GetOrAddLabel(labelName);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(label))
                    {
                        labelName = DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684));
                    }
                    else
                    {
                        labelName = label;
                    }
                    task.phoneLabelRepository.GetOrAddLabel(labelName);
                }
                return labelName;
            }

            /// <summary>
            /// Loads one labeled kind for a contact, using a query parameterized by the contact id
            /// and the kind's integer value. Each row becomes a labeled value. Except for
            /// ringtones, the value gets an external id built from a kind number, the contact id
            /// and the row identifier, and it goes into the matching contact list.
            /// </summary>
            private void ReadLabeledItems(ContactItem contact, ItemKind kind)
            {
                try
                {
                    List<SQLiteParameter> parList = new List<SQLiteParameter>();
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3090), contact.Id));
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3109), (int)kind));
                    DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, SqlStatements.SelectAllRowsSql, parList.ToArray());
                    if (dataRows != null)
                    {
                        foreach (DataRow dataRow in dataRows)
                        {
                            ContactItem.LabeledValueItem item = CreateLabeledValue(dataRow);
                            int identifier = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(3128));
                            switch (kind)
                            {
                                case ItemKind.Website:
                                    // The literal 22 is the same number as ItemKind.Website, and
                                    // the Phone, Email and Nickname cases below likewise use 4, 3
                                    // and 23, their ItemKind values.
                                    item.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 22, contact.Id, identifier);
                                    contact.Websites.Add(item);
                                    break;
                                case ItemKind.Phone:
                                    item.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 4, contact.Id, identifier);
                                    contact.Phones.Add(item);
                                    break;
                                case ItemKind.Email:
                                    item.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 3, contact.Id, identifier);
                                    contact.Emails.Add(item);
                                    break;
                                case ItemKind.Nickname:
                                    item.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 23, contact.Id, identifier);
                                    contact.RelatedNames.Add(item);
                                    break;
                                case ItemKind.Ringtone:
                                    // Ringtone values are appended to whatever RingTone already
                                    // holds, each followed by a separator, and the created item is
                                    // not kept. Two values a and b add a, separator, b, separator.
                                    if (!string.IsNullOrEmpty(item.Value))
                                    {
                                        contact.RingTone = contact.RingTone + item.Value + StringDecoder.DecodeString(1139);
                                    }
                                    break;
                                default:
                                    // Any other kind throws inside the loop, and the catch below
                                    // logs and rethrows it, so only the five kinds handled above
                                    // are accepted.
                                    throw new ArgumentException(kind.ToString() + StringDecoder.DecodeString(3172));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(StringDecoder.DecodeString(3213) + ex.Message + StringDecoder.DecodeString(3254) + kind.ToString(), LogLevel.Error);
                    throw ex;
                }
            }

            /// <summary>
            /// Builds a labeled value from the label, value and id columns. GetLabelName may
            /// register the label as a side effect.
            /// </summary>
            private ContactItem.LabeledValueItem CreateLabeledValue(DataRow row)
            {
                string label = DateConverter.GetString(row, StringDecoder.DecodeString(3259));
                string value = DateConverter.GetString(row, StringDecoder.DecodeString(3270));
                string labelName = GetLabelName(label);
                ContactItem.LabeledValueItem item = new ContactItem.LabeledValueItem(labelName, value);
                item.Id = DateConverter.GetInt32(row, StringDecoder.DecodeString(3281));
                return item;
            }

            /// <summary>
            /// Reads the remaining dates using kind parameter 12, the same number as
            /// ItemKind.Unknown. Rows with a null value are skipped. The others are converted from
            /// a seconds count by ConvertTimeStamp and added with a label name and an external id
            /// made of the contact id and row identifier.
            /// </summary>
            private void ReadDates(ContactItem contact)
            {
                try
                {
                    List<SQLiteParameter> parList = new List<SQLiteParameter>();
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3090), contact.Id));
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3109), 12));
                    DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, SqlStatements.SelectAllRowsSql, parList.ToArray());
                    if (dataRows != null)
                    {
                        foreach (DataRow dataRow in dataRows)
                        {
                            if (!(dataRow[StringDecoder.DecodeString(3270)] is DBNull))
                            {
                                double seconds = Convert.ToDouble(dataRow[StringDecoder.DecodeString(3270)]);
                                DateTime date = DateConverter.ConvertTimeStamp(seconds);
                                string label = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3259));
                                int identifier = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(3128));
                                string labelName = GetLabelName(label);
                                ContactItem.ContactDateItem dateItem = new ContactItem.ContactDateItem(labelName, date);
                                dateItem.Record.ExternalId = string.Format(StringDecoder.DecodeString(3288), contact.Id, identifier);
                                contact.Dates.Add(dateItem);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(ex.Message + StringDecoder.DecodeString(3309), LogLevel.Error);
                    throw ex;
                }
            }

            /// <summary>
            /// Adds one membership for each row of a query formatted with the contact id. There is
            /// no local catch, so a failure here reaches ReadContacts, which wraps it.
            /// </summary>
            private void ReadGroupMemberships(ContactItem contact)
            {
                string sql = string.Format(SqlStatements.SelectRowsByIdFormat, contact.Id);
                DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, sql);
                if (dataRows != null)
                {
                    foreach (DataRow dataRow in dataRows)
                    {
                        int groupId = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(2531));
                        ContactItem.GroupMembershipItem membership = new ContactItem.GroupMembershipItem(contact);
                        membership.GroupId = groupId;
                        contact.GroupMemberships.Add(membership);
                    }
                }
                // GroupMemberships is accepted here; CreateContact's later sequence of
                // AcceptChanges calls does not include it.
                contact.GroupMemberships.AcceptChanges();
            }

            /// <summary>
            /// Loads multi-field items: addresses, service accounts and custom fields. Each parent
            /// row comes from the shared parameterized query, and its fields come from a second
            /// query by the parent id, keyed by names matched against ItemField.
            /// </summary>
            private void ReadStructuredItems(ContactItem contact, ItemKind kind)
            {
                try
                {
                    List<SQLiteParameter> parList = new List<SQLiteParameter>();
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3090), contact.Id));
                    parList.Add(new SQLiteParameter(StringDecoder.DecodeString(3109), (int)kind));
                    DataRowCollection dataRows = SqliteQuery.LoadRows(iTunesContactDBHelper, SqlStatements.SelectAllRowsSql, parList.ToArray());
                    if (dataRows != null)
                    {
                        foreach (DataRow dataRow in dataRows)
                        {
                            string label = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3259));
                            int id = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(3281));
                            int identifier = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(3128));
                            switch (kind)
                            {
                                case ItemKind.Address:
                                    {
                                        string labelName = GetLabelName(label);
                                        ContactItem.AddressItem address = new ContactItem.AddressItem(labelName);
                                        address.Id = id;
                                        // The literal 5 equals ItemKind.Address, and the service
                                        // account branch below uses 13, the value of
                                        // ItemKind.ServiceAccount.
                                        address.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 5, contact.Id, identifier);
                                        string fieldSql = string.Format(SqlStatements.SelectItemsByIdFormat, id);
                                        DataRowCollection fieldRows = SqliteQuery.LoadRows(iTunesContactDBHelper, fieldSql);
                                        if (fieldRows != null)
                                        {
                                            foreach (DataRow fieldRow in fieldRows)
                                            {
                                                string key = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3259));
                                                string value = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3270));
                                                // Keys are compared case-sensitively with ItemField
                                                // member names through ToString. Unmatched keys are
                                                // ignored, and a repeated key keeps its last value.
                                                if (key == ItemField.City.ToString())
                                                {
                                                    address.City = value;
                                                }
                                                else if (key == ItemField.Country.ToString())
                                                {
                                                    address.Country = value;
                                                }
                                                else if (key == ItemField.Street.ToString())
                                                {
                                                    address.Street = value;
                                                }
                                                else if (key == ItemField.ZIP.ToString())
                                                {
                                                    address.PostalCode = value;
                                                }
                                                else if (key == ItemField.State.ToString())
                                                {
                                                    address.Province = value;
                                                }
                                                else if (key == ItemField.CountryCode.ToString())
                                                {
                                                    // The CountryCode field is kept in ExtendedData, not
                                                    // in Country.
                                                    address.ExtendedData = value;
                                                }
                                            }
                                        }
                                        contact.Addresses.Add(address);
                                        break;
                                    }
                                case ItemKind.ServiceAccount:
                                    {
                                        string labelName = GetLabelName(label);
                                        // The parent row's value is the starting Value; a username
                                        // field row, if present, replaces it.
                                        string accountValue = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3270));
                                        ContactItem.ServiceAccountItem serviceAccount = new ContactItem.ServiceAccountItem(labelName, accountValue);
                                        serviceAccount.Id = id;
                                        serviceAccount.Record.ExternalId = string.Format(StringDecoder.DecodeString(3149), 13, contact.Id, identifier);
                                        string fieldSql = string.Format(SqlStatements.SelectItemsByIdFormat, id);
                                        DataRowCollection fieldRows = SqliteQuery.LoadRows(iTunesContactDBHelper, fieldSql);
                                        if (fieldRows != null)
                                        {
                                            foreach (DataRow fieldRow in fieldRows)
                                            {
                                                string key = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3259));
                                                string value = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3270));
                                                if (key == ItemField.service.ToString())
                                                {
                                                    serviceAccount.ServiceProvider = value;
                                                }
                                                else if (key == ItemField.username.ToString())
                                                {
                                                    serviceAccount.Value = value;
                                                }
                                            }
                                        }
                                        contact.InstantMessages.Add(serviceAccount);
                                        break;
                                    }
                                // Custom fields become ServiceAccountItem entries in
                                // SocialProfiles: service supplies the provider, url the value and
                                // username the name. This branch assigns no external id.
                                case ItemKind.CustomField:
                                    {
                                        string labelName = GetLabelName(label);
                                        ContactItem.ServiceAccountItem profile = new ContactItem.ServiceAccountItem(labelName, string.Empty);
                                        profile.Id = id;
                                        string fieldSql = string.Format(SqlStatements.SelectItemsByIdFormat, id);
                                        DataRowCollection fieldRows = SqliteQuery.LoadRows(iTunesContactDBHelper, fieldSql);
                                        if (fieldRows != null)
                                        {
                                            foreach (DataRow fieldRow in fieldRows)
                                            {
                                                string key = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3259));
                                                string value = DateConverter.GetString(fieldRow, StringDecoder.DecodeString(3270));
                                                if (key == ItemField.service.ToString())
                                                {
                                                    profile.ServiceProvider = value;
                                                }
                                                else if (key == ItemField.url.ToString())
                                                {
                                                    profile.Value = value;
                                                }
                                                else if (key == ItemField.username.ToString())
                                                {
                                                    profile.Name = value;
                                                }
                                            }
                                        }
                                        contact.SocialProfiles.Add(profile);
                                        break;
                                    }
                                default:
                                    // Other kinds throw here and are logged and rethrown by the
                                    // catch.
                                    throw new ArgumentException(StringDecoder.DecodeString(3340) + kind.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(StringDecoder.DecodeString(3433) + ex.Message, LogLevel.Error);
                    throw ex;
                }
            }

            /// <summary>
            /// Sets PictureData from the first non-null value of the primary picture query, or else
            /// from the fallback query. Errors are logged and swallowed, so a failing picture read
            /// leaves the contact without a picture instead of failing the load.
            /// </summary>
            private void LoadAvatarData(ContactItem contact)
            {
                try
                {
                    bool pictureFound = false;
                    string sql = string.Format(SqlStatements.SelectPictureFormat, contact.Id);
                    List<object> thumbnailDatas = SqliteQuery.ExecuteList(iTunesContactImageDBHelper, sql, StringDecoder.DecodeString(3466));
                    if (thumbnailDatas.Count > 0)
                    {
                        for (int i = 0; i < thumbnailDatas.Count; i++)
                        {
                            if (!(thumbnailDatas[i] is DBNull))
                            {
                                pictureFound = true;
                                // The cast requires the column to hold a byte array; any other
                                // type throws, and the catch below handles it.
                                contact.PictureData = (byte[])thumbnailDatas[i];
                                break;
                            }
                        }
                    }
                    if (!pictureFound)
                    {
                        string fallbackSql = string.Format(SqlStatements.SelectFallbackPictureFormat, contact.Id);
                        List<object> hiThumbnailDatas = SqliteQuery.ExecuteList(iTunesContactImageDBHelper, fallbackSql, StringDecoder.DecodeString(3466));
                        if (hiThumbnailDatas.Count > 0)
                        {
                            for (int i = 0; i < hiThumbnailDatas.Count; i++)
                            {
                                if (!(hiThumbnailDatas[i] is DBNull))
                                {
                                    contact.PictureData = (byte[])hiThumbnailDatas[i];
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(StringDecoder.DecodeString(3475) + ex.Message, LogLevel.Error);
                }
            }

            /// <summary>
            /// Builds a full contact in three phases: base columns first, then the per-contact
            /// queries, then AcceptChanges on the collections and on the contact, so the loaded
            /// data becomes the accepted state. The cached accounts must already be loaded, which
            /// ReadContacts ensures.
            /// </summary>
            private ContactItem CreateContact(DataRow dataRow)
            {
                //创建联系人
                ContactItem contact = new ContactItem(task);
                contact.AccountId = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(3492));
                // With no matching account, AccountName and AccountType keep their defaults.
                ContactAccount contactAccount = accounts.Find(delegate(ContactAccount account) { return account.Id == contact.AccountId; });
                if (contactAccount != null)
                {
                    contact.AccountName = contactAccount.Name;
                    contact.AccountType = contactAccount.Type;
                }

                contact.CreateTime = !(dataRow[StringDecoder.DecodeString(3511)] is DBNull) ? DateConverter.ConvertTimeStamp(Convert.ToInt64(dataRow[StringDecoder.DecodeString(3511)])) : DateTime.MinValue;
                contact.FamilyName = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3532));
                contact.FamilyPronunciation = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3541));
                contact.GivenName = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3556));
                contact.GivenPronunciation = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3567));
                // Id must be set before the item queries below, because each of them filters by
                // contact.Id.
                contact.Id = DateConverter.GetInt32(dataRow, StringDecoder.DecodeString(2531));
                contact.MiddleName = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3584));
                contact.MiddlePronunciation = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3597));
                contact.ModifiedTime = !(dataRow[StringDecoder.DecodeString(3616)] is DBNull) ? DateConverter.ConvertTimeStamp(Convert.ToInt64(dataRow[StringDecoder.DecodeString(3616)])) : DateTime.MinValue;
                contact.Prefix = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3637));
                contact.Suffix = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3650));

                string nickname = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3663));
                if (!string.IsNullOrEmpty(nickname))
                {
                    contact.Nicknames.Add(nickname);
                }

                string note = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3680));
                if (!string.IsNullOrEmpty(note))
                {
                    contact.Notes.Add(note);
                }

                if (!(dataRow[StringDecoder.DecodeString(1968)] is DBNull))
                {
                    double seconds = Convert.ToDouble(dataRow[StringDecoder.DecodeString(1968)]);
                    DateTime birthday = DateConverter.ConvertTimeStamp(seconds);
                    // The birthday goes into Dates first, with a fixed label, and is also stored
                    // in Record.birthday. ReadDates then appends the other dates.
                    ContactItem.ContactDateItem birthdayItem = new ContactItem.ContactDateItem("11", birthday);
                    contact.Dates.ListAdd(birthdayItem);
                    contact.Record.birthday = birthday;
                }
                ReadDates(contact);

                string organization = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3689));
                string department = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3696));
                string jobTitle = DateConverter.GetString(dataRow, StringDecoder.DecodeString(3709));
                // An organization item is created when any of the three fields is non-empty; the
                // other fields are copied as read.
                if (!string.IsNullOrEmpty(organization) || !string.IsNullOrEmpty(department) || !string.IsNullOrEmpty(jobTitle))
                {
                    ContactItem.OrganizationItem organizationItem = new ContactItem.OrganizationItem(DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), organization, string.Empty);
                    organizationItem.Title = jobTitle;
                    organizationItem.Department = department;
                    contact.Organizations.Add(organizationItem);
                }

                // These item reads run in a fixed order. ReadLabeledItems and ReadStructuredItems
                // rethrow their errors, while LoadAvatarData swallows its own.
                ReadLabeledItems(contact, ItemKind.Email);
                ReadLabeledItems(contact, ItemKind.Phone);
                ReadLabeledItems(contact, ItemKind.Website);
                ReadLabeledItems(contact, ItemKind.Ringtone);
                ReadLabeledItems(contact, ItemKind.Nickname);
                ReadGroupMemberships(contact);
                ReadStructuredItems(contact, ItemKind.Address);
                ReadStructuredItems(contact, ItemKind.ServiceAccount);
                ReadStructuredItems(contact, ItemKind.CustomField);
                LoadAvatarData(contact);

                // The external id is the plain numeric contact id.
                contact.Record.ExternalId = contact.Id.ToString();

                // Accepting after all reads makes the loaded values the unchanged state of each
                // collection.
                contact.Phones.AcceptChanges();
                contact.Emails.AcceptChanges();
                contact.InstantMessages.AcceptChanges();
                contact.SocialProfiles.AcceptChanges();
                contact.RelatedNames.AcceptChanges();
                contact.Addresses.AcceptChanges();
                contact.Organizations.AcceptChanges();
                contact.Websites.AcceptChanges();
                contact.Nicknames.AcceptChanges();
                contact.Notes.AcceptChanges();
                contact.Dates.AcceptChanges();
                contact.AcceptChanges();

                return contact;
            }

            /// <summary>
            /// Maps an AccountType to localized display text. Unsupported and the default branch
            /// use the same text pair, so any unmapped value displays as unsupported. ReadAccounts
            /// compares against this same text when it sorts accounts.
            /// </summary>
            private string GetContactType(AccountType type)
            {
                switch (type)
                {
                    case AccountType.Outlook:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3726), StringDecoder.DecodeString(3755));
                    case AccountType.Gmail:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3762), StringDecoder.DecodeString(3801));
                    case AccountType.Exchange:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3818), StringDecoder.DecodeString(3851));
                    case AccountType.Phone:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3862), StringDecoder.DecodeString(3897));
                    case AccountType.Unsupported:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2462), StringDecoder.DecodeString(2495));
                    case AccountType.Unknown:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1396), StringDecoder.DecodeString(1429));
                    case AccountType.Yahoo:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3910), StringDecoder.DecodeString(2099));
                    case AccountType.Sim:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(3943), StringDecoder.DecodeString(2841));
                    default:
                        return DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2462), StringDecoder.DecodeString(2495));
                }
            }

            /// <summary>
            /// Returns the name unchanged if it has not yet been issued in this ReadAccounts call.
            /// Otherwise it appends a separator and the smallest free number from 1 upward, and
            /// records the result. Example: with X and X plus separator plus 1 already issued, X
            /// yields X plus separator plus 2.
            /// </summary>
            private string GetUniqueName(string accountName)
            {
                if (!this.refNames.Contains(accountName))
                {
                    refNames.Add(accountName);
                    return accountName;
                }
                int refNum = 1;
                while (true)
                {
                    string refName = accountName + StringDecoder.DecodeString(3982) + refNum.ToString();
                    if (!refNames.Contains(refName))
                    {
                        refNames.Add(refName);
                        return refName;
                    }
                    refNum++;
                }
            }
            #endregion
        }

        /// <summary>
        /// Holds the query text for every read. Static field initializers run in textual order, so
        /// each base string must stay above the fields that concatenate it. If a base were moved
        /// below them, it would still be null there, and string.Concat would treat it as empty,
        /// leaving only the suffix.
        /// </summary>
        private static class SqlStatements
        {
            public static string SelectBaseTable = StringDecoder.DecodeString(4054);
            public static string SelectBaseTableFiltered = string.Concat(SelectBaseTable, StringDecoder.DecodeString(5544));
            public static string SelectBaseTableDefault = string.Concat(SelectBaseTable, StringDecoder.DecodeString(5581));
            private static string accountBaseSql = StringDecoder.DecodeString(5616);
            /// <summary>
            /// The account queries come in two sets that share suffixes, one built on the base
            /// account query and one on the primary query. ReadAccounts picks the set, and the mode
            /// picks the suffix.
            /// </summary>
            public static string SelectBaseTableFallback = string.Concat(accountBaseSql, StringDecoder.DecodeString(6170));
            public static string SelectBaseTableByIdA = string.Concat(accountBaseSql, StringDecoder.DecodeString(6197));
            public static string SelectBaseTableByIdB = string.Concat(accountBaseSql, StringDecoder.DecodeString(6226));
            private static string accountPrimarySql = StringDecoder.DecodeString(6279);
            public static string SelectPrimaryTableFallback = string.Concat(accountPrimarySql, StringDecoder.DecodeString(6170));
            public static string SelectPrimaryTableByIdA = string.Concat(accountPrimarySql, StringDecoder.DecodeString(6197));
            public static string SelectPrimaryTableByIdB = string.Concat(accountPrimarySql, StringDecoder.DecodeString(6226));
            public static string groupTableName = StringDecoder.DecodeString(7047);
            public static string SelectGroupTableFallback = string.Concat(groupTableName, StringDecoder.DecodeString(5581));
            public static string SelectGroupTableByIdA = string.Concat(groupTableName, StringDecoder.DecodeString(7509));
            /// <summary>
            /// The Format members take an id as placeholder {0} through string.Format.
            /// </summary>
            public static string MemberCountFormat = StringDecoder.DecodeString(7544);
            public static string SelectRowsByIdFormat = StringDecoder.DecodeString(7671);
            /// <summary>
            /// Parameterized by contact id and item kind, and shared by ReadLabeledItems, ReadDates
            /// and ReadStructuredItems.
            /// </summary>
            public static string SelectAllRowsSql = StringDecoder.DecodeString(7809);
            public static string itemsTableName = StringDecoder.DecodeString(8217);
            public static string SelectItemsByIdFormat = string.Concat(itemsTableName, StringDecoder.DecodeString(8457));
            public static string SelectPictureFormat = StringDecoder.DecodeString(8506);
            public static string SelectFallbackPictureFormat = StringDecoder.DecodeString(8617);
        }

        /// <summary>
        /// Thin wrappers over SqliteHelper.ExecuteDataTable. ExecuteList returns one column's
        /// values and throws when no table comes back, while LoadRows returns the row collection or
        /// null.
        /// </summary>
        private class SqliteQuery
        {
            public static List<object> ExecuteList(SqliteHelper helper, string sql, string column)
            {
                return ExecuteList(helper, sql, null, column);
            }

            /// <summary>
            /// Example: three rows give three values in row order, including any DBNull entries,
            /// and no rows give an empty list. A missing column throws from the DataRow indexer.
            /// </summary>
            public static List<object> ExecuteList(SqliteHelper helper, string sql, SQLiteParameter[] parameters, string column)
            {
                List<object> values = new List<object>();
                DataTable table;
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
                        foreach (DataRow row in table.Rows)
                        {
                            values.Add(row[column]);
                        }
                    }
                    return values;
                }
                // The exception message carries the SQL text that produced no table.
                throw new ArgumentException(StringDecoder.DecodeString(8726) + sql);
            }

            public static DataRowCollection LoadRows(SqliteHelper helper, string sql)
            {
                return LoadRows(helper, sql, null);
            }

            /// <summary>
            /// Callers check for null and treat it as having no rows.
            /// </summary>
            public static DataRowCollection LoadRows(SqliteHelper helper, string sql, SQLiteParameter[] parameters)
            {
                DataTable table;
                if (parameters != null)
                {
                    table = helper.ExecuteDataTable(sql, parameters);
                }
                else
                {
                    table = helper.ExecuteDataTable(sql);
                }
                if (table != null && table.Rows != null)
                {
                    return table.Rows;
                }
                return null;
            }
        }

        /// <summary>
        /// ReadStructuredItems compares field keys with these member names through ToString, so the
        /// exact spelling and casing of each name decides which keys match.
        /// </summary>
        public enum ItemField : int
        {
            username = 0,
            service = 1,
            url = 2,
            Country = 3,
            Street = 4,
            ZIP = 5,
            State = 6,
            City = 7,
            CountryCode = 8,
        }

        /// <summary>
        /// These values are passed as the kind query parameter, and some are repeated as literals
        /// in the external ids built by ReadLabeledItems and ReadStructuredItems. Changing a value
        /// therefore changes which rows load.
        /// </summary>
        private enum ItemKind : int
        {
            Email = 3,
            Phone = 4,
            Address = 5,
            Unknown = 12,
            ServiceAccount = 13,
            Ringtone = 16,
            Website = 22,
            Nickname = 23,
            CustomField = 46,
            None = -1,
        }

        /// <summary>
        /// GetContactType turns each member into localized display text, and the account sort
        /// compares that text rather than these numbers.
        /// </summary>
        private enum AccountType : int
        {
            Unknown = 0,
            Phone = 1,
            Sim = 2,
            Gmail = 3,
            Exchange = 4,
            Yahoo = 5,
            Outlook = 6,
            Unsupported = 7,
        }

        /// <summary>
        /// Picks the query variants in all three Read methods. Accounts also makes OnWork clear the
        /// provider's lists first.
        /// </summary>
        public enum SyncMode : int
        {
            Accounts = 0,
            Contacts = 1,
            Groups = 2,
        }
    }
}
