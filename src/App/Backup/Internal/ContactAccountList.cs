/*
 * Keeps the in-memory list of contact accounts for a MobileContactManager. Reading and writing do
 * nothing and report success, so entries come only from the Add methods or from code adding to the
 * collection directly. New accounts are created blank, added to the base collection and then
 * returned for the caller to fill in.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class ContactAccountList : SyncedCollection<IContactAccount>, IContactAccountList, IMobileSync, ICollection<IContactAccount>, IEnumerable<IContactAccount>, System.Collections.IEnumerable, IMobileReadSync, IMobileWriteSync
    {
        private const string AccountsFileName = "Accounts.list";
        private MobileContactManager manager;
        
        internal ContactAccountList(MobileContactManager manager)
        {
            this.manager = manager;
        }
        /// <summary>
        /// Reading succeeds without loading anything, so the list keeps whatever accounts were
        /// already added.
        /// </summary>
        protected override bool OnRead(AsyncTask task, object state) { return true; }
        protected override bool OnWrite(AsyncTask task, object state) { return true; }

        public ContactAccount AddAccount()
        {
            ContactAccount rt = new ContactAccount();
            base.Add(rt);
            return rt;
        }
        IContactAccount IContactAccountList.Add() { return AddAccount(); }
        public IContactAccount Add(string name)
        {
            ContactAccount account = AddAccount();
            account.Name = name;
            return account;
        }
        /// <summary>
        /// Matches names case-insensitively and returns the first match in list order, or null when
        /// none matches; a null name matches only an account whose name is also null.
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount account in this)
            {
                if (0 == string.Compare(account.Name, accountName, true))
                {
                    return account;
                }
            }
            return null;
        }

        void IContactAccountList.RemoveAt(int index) { RemoveAt(index); }
        IContactAccount IContactAccountList.this[int index] { get { return base[index]; } }
    }
}
