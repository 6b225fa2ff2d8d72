/*
 * Two separate pieces live here. ContactDownloader builds a web service address from two resource
 * texts plus a subscription value, downloads the reply, decodes it as UTF-8 JSON and turns each
 * entry into a ContactRecord with fixed phone, email and address slots. ContactManager owns an MTP
 * device's contact, group, account and label collections, each built with a reference back to the
 * manager, and tracks a sync state and version. Load runs label loading and contact loading as one
 * combined task, and that task's completion handler sets the state. ResetContacts clears every
 * collection at once and raises the version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;
using ZALRELIN.Localization;
using Newtonsoft.Json.Linq;

namespace ContactSync
{
    internal class ContactDownloader
    {
        private MtpDevice mDevice;
        /// <summary>
        /// The subscription value appended to the download address; while it is null, GetContacts
        /// returns null without any network call.
        /// </summary>
        private string mSubscribedUrl;
        // 手机订阅源
        private object mSyncObjLoadingSubscribed = new object();

        public ContactDownloader(MtpDevice device, string url)
        {
            mDevice = device;
            mSubscribedUrl = url;
        }

        /// <summary>
        /// Static initializers run once when the type is first used, so both prefixes keep the
        /// language that was active then.
        /// </summary>
        static string URL_DOWNLOADER = Locale.GetLangResourceText(Res.res.webservice);
        static string HTTP_COMMAND_MODE_CONTACTS = Locale.GetLangResourceText(Res.res.wpget);

        private ContactRecord[] SubscribeContacts()
        {
            ContactRecord[] ret = null;

            // Plain concatenation with no separator or escaping, so any delimiter between the
            // parts has to come from the resource texts themselves.
            string urlcontacts =
                URL_DOWNLOADER +
                HTTP_COMMAND_MODE_CONTACTS +
                mSubscribedUrl;

            // WebClient.DownloadData throws on network or HTTP errors instead of returning null,
            // so such failures reach the caller of GetContacts as exceptions.
            byte[] bytes = DownloadContacts(urlcontacts);
            if (bytes != null)
            {
                Encoding encoding = Encoding.UTF8;
                string json = encoding.GetString(bytes);
                ret = JsonContacts(json);
            }

            return ret;
        }

        /// <summary>
        /// Returns null unless a subscription value is set and T's simple name is exactly
        /// "Contact". The ContactRecord array is then converted with as, so the result is non-null
        /// only when that array is assignable to T[]. The lock makes concurrent callers on one
        /// instance download one after another.
        /// </summary>
        public T[] GetContacts<T>() where T : class
        {
            T[] ret = null;

            if (mSubscribedUrl != null)
            { 
                lock (mSyncObjLoadingSubscribed)
                {
                    if ("Contact" == typeof(T).Name)
                    {
                        ret = SubscribeContacts() as T[];
                    }
                }
            }

            return ret;
        }


        private byte[] DownloadContacts(string urlcontacts)
        {
            // The download is synchronous and blocks the calling thread, which in GetContacts is
            // still holding the lock.
            WebClient httpRequester = new WebClient();
            return httpRequester.DownloadData(new Uri(urlcontacts));
        }

        private ContactRecord[] JsonContacts(string json)
        {
            // Parse throws on malformed JSON and requires the root to be an object.
            JObject jsonobj = JObject.Parse(json);

            List<ContactRecord> contactlist = new List<ContactRecord>();

            // A missing contacts key casts to null, and array.Count then throws. Each element must
            // be a JSON object or the JObject cast fails.
            JArray array = (JArray)jsonobj[Locale.GetLangResourceText(Res.res.spcontacts)];
            for ( int i = 0; i < array.Count; i++ )
            {
                ContactRecord record = new ContactRecord();
                JObject contactJson = (JObject)array[i];
                // The string conversion yields null for an absent leaf, so missing name parts
                // become null and don't throw.
                record.FamilyName = (string)(contactJson[Locale.GetLangResourceText(Res.res.sun)]);
                record.GivenName = (string)(contactJson[Locale.GetLangResourceText(Res.res.ming)]);
                // Concatenates given name then family name with no separator: given "A" and family
                // "B" give "AB". A null part counts as empty.
                record.FullName = record.GivenName + record.FamilyName;
                // The non-nullable bool conversion throws if the favorite field is absent or not
                // convertible, unlike the string fields.
                record.Favorited = (bool)(contactJson[Locale.GetLangResourceText(Res.res.heart)]);

                int offset = 0;
                // Three fixed phone slots, keyed home, work and snofc, each named with the same
                // resource text used as its JSON key. LabelName is left unset. The object under
                // the number key must exist, because indexing a null token throws. Absent leaves
                // only give null values.
                record.PhoneNumbers = new ContactRecord.NormalPropertyRecord[3];
                record.PhoneNumbers[offset] = new ContactRecord.NormalPropertyRecord();
                record.PhoneNumbers[offset].Name = Locale.GetLangResourceText(Res.res.shome);
                record.PhoneNumbers[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.number)][Locale.GetLangResourceText(Res.res.shome)]));
                record.PhoneNumbers[offset].Primary = 0;
                offset++;

                record.PhoneNumbers[offset] = new ContactRecord.NormalPropertyRecord();
                record.PhoneNumbers[offset].Name = Locale.GetLangResourceText(Res.res.swork);
                record.PhoneNumbers[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.number)][Locale.GetLangResourceText(Res.res.swork)]));
                record.PhoneNumbers[offset].Primary = 0;
                offset++;

                record.PhoneNumbers[offset] = new ContactRecord.NormalPropertyRecord();
                record.PhoneNumbers[offset].Name = Locale.GetLangResourceText(Res.res.snofc);
                record.PhoneNumbers[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.number)][Locale.GetLangResourceText(Res.res.snofc)]));
                record.PhoneNumbers[offset].Primary = 0;
                offset++;

                // offset is reset for each property kind, so every array is filled from index 0 up
                // to its fixed length.
                offset = 0;
                // Four fixed email slots. The first uses the literal "Email" as label, name and
                // key; the other three use resource texts. Every slot gets Primary 0, so none is
                // marked primary.
                record.Emails = new ContactRecord.NormalPropertyRecord[4];
                record.Emails[offset] = new ContactRecord.NormalPropertyRecord();
                record.Emails[offset].LabelName = "Email";
                record.Emails[offset].Name = "Email";
                record.Emails[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.email)]["Email"]));
                record.Emails[offset].Primary = 0;
                offset++;

                record.Emails[offset] = new ContactRecord.NormalPropertyRecord();
                record.Emails[offset].LabelName = Locale.GetLangResourceText(Res.res.shome);
                record.Emails[offset].Name = Locale.GetLangResourceText(Res.res.shome);
                record.Emails[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.email)][Locale.GetLangResourceText(Res.res.shome)]));
                record.Emails[offset].Primary = 0;
                offset++;

                record.Emails[offset] = new ContactRecord.NormalPropertyRecord();
                record.Emails[offset].LabelName = Locale.GetLangResourceText(Res.res.swork);
                record.Emails[offset].Name = Locale.GetLangResourceText(Res.res.swork);
                record.Emails[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.email)][Locale.GetLangResourceText(Res.res.swork)]));
                record.Emails[offset].Primary = 0;
                offset++;

                record.Emails[offset] = new ContactRecord.NormalPropertyRecord();
                record.Emails[offset].LabelName = Locale.GetLangResourceText(Res.res.sothers);
                record.Emails[offset].Name = Locale.GetLangResourceText(Res.res.sothers);
                record.Emails[offset].Value = ((string)(contactJson[Locale.GetLangResourceText(Res.res.email)][Locale.GetLangResourceText(Res.res.sothers)]));
                record.Emails[offset].Primary = 0;
                offset++;

                offset = 0;
                // Two fixed address slots, home and work. For each kind, the nested object under
                // the addr key must exist, while missing country, province, city, street or postal
                // code fields become null.
                record.Addresses = new ContactRecord.AddressPropertyRecord[2];
                record.Addresses[offset] = new ContactRecord.AddressPropertyRecord();
                record.Addresses[offset].LabelName = Locale.GetLangResourceText(Res.res.shome);
                record.Addresses[offset].Name = Locale.GetLangResourceText(Res.res.shome);

                record.Addresses[offset].Country = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.shome)][Locale.GetLangResourceText(Res.res.country)]));
                record.Addresses[offset].Province = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.shome)][Locale.GetLangResourceText(Res.res.province)]));
                record.Addresses[offset].City = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.shome)][Locale.GetLangResourceText(Res.res.city)]));
                record.Addresses[offset].Street = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.shome)][Locale.GetLangResourceText(Res.res.street)]));
                record.Addresses[offset].PostalCode = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.shome)][Locale.GetLangResourceText(Res.res.pcode)]));
                offset++;

                record.Addresses[offset] = new ContactRecord.AddressPropertyRecord();
                record.Addresses[offset].LabelName = Locale.GetLangResourceText(Res.res.swork);
                record.Addresses[offset].Name = Locale.GetLangResourceText(Res.res.swork);

                record.Addresses[offset].Country = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.swork)][Locale.GetLangResourceText(Res.res.country)]));
                record.Addresses[offset].Province = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.swork)][Locale.GetLangResourceText(Res.res.province)]));
                record.Addresses[offset].City = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.swork)][Locale.GetLangResourceText(Res.res.city)]));
                record.Addresses[offset].Street = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.swork)][Locale.GetLangResourceText(Res.res.street)]));
                record.Addresses[offset].PostalCode = ((string)(contactJson[Locale.GetLangResourceText(Res.res.addr)][Locale.GetLangResourceText(Res.res.swork)][Locale.GetLangResourceText(Res.res.pcode)]));
                offset++;

                contactlist.Add(record);
            }

            return contactlist.ToArray();
        }

        /// <summary>
        /// Later GetContacts calls use the new value; setting null makes them return null.
        /// </summary>
        public void SetSourceUrl(string url)
        {
            mSubscribedUrl = url;
        }
    }

    /// <summary>
    /// Exposes the device's contact data through four collection views and reports a read-only sync
    /// model: it supports Synchronize and offers only Load as a method.
    /// </summary>
    internal class ContactManager : IContactManager, IMobileReadSync
    {
        private MtpDevice mDevice;
        private ContactCollection mContacts;
        private ContactGroupCollection mGroups;
        private ContactAccountAdapter mAccounts;
        private PropertyLabelCollection mLabels;

        /// <summary>
        /// Holds the enum's default value until a Load completes or ResetContacts runs.
        /// </summary>
        private SyncState mState;
        /// <summary>
        /// Raised by one on each ResetContacts; Load leaves it unchanged.
        /// </summary>
        private int mVersion;

        public ContactManager(MtpDevice device)
        {
            mDevice = device;
            // Each collection receives this manager, giving it a route back to the manager's
            // members such as Host.
            mContacts = new ContactCollection(this);
            mGroups = new ContactGroupCollection(this);
            mAccounts = new ContactAccountAdapter(this);
            mLabels = new PropertyLabelCollection(this);
        }

        public IContactList Contacts { get { return mContacts; } }
        public IContactGroupList Groups { get { return mGroups; } }
        public IContactAccountList Accounts { get { return mAccounts; } }
        public IContactPropertyLabelList Labels { get { return mLabels; } }

        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.All; }
        }

        //IMobileReadSync
        // 读取
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Subtasks are added with null callbacks, so their outcome is reported only through
            // this combined task, which first calls OnLoadCompletedHandler and is also given the
            // caller's callback and user state.
            MultiAsyncTask task = new MultiAsyncTask(OnLoadCompletedHandler, callback, null, userState);

            // 读取标签列表
            task.Add(mLabels.Load(null, null));    // 因为读取时，联系人依赖本地化标签，因此要先读
            // 读取联系人列表
            task.Add(mContacts.Load(null, null));

            // Started only after both subtasks are added, in the label-then-contacts order that
            // the comment above requires.
            task.Start();

            return task;
        }

        /// <summary>
        /// Any result other than Success, including a partial failure of either subtask, leaves
        /// the manager in NoData.
        /// </summary>
        private void OnLoadCompletedHandler(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                mState = SyncState.Normal;
            }
            else
            {
                mState = SyncState.NoData;
            }
        }

        public IAsyncTask ResetContacts(SyncCompletedHandler callback, object userState)
        {
            // 清空数据
            this.Accounts.Clear();
            // Accounts is cleared through its interface property, while contacts and groups use
            // ListClear and labels use Clear on the concrete fields.
            mContacts.ListClear();
            mGroups.ListClear();
            mLabels.Clear();

            // 更新状态
            mState = SyncState.Normal;
            mVersion++;

            // The reset itself has already finished at this point; the returned task only carries
            // the true flag, the callback and the user state.
            return new DummyAsyncTask(true, callback, userState);
        }

        public MtpDevice Host
        {
            get { return mDevice; }
        }

        public SyncState SyncState
        {
            get { return mState; }
        }

        public int SyncVersion
        {
            get { return mVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Synchronize; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }
    }
}
