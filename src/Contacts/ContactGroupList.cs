/*
 * Holds the contact groups of a ContactManager in a DataItemList, creates new groups bound to that
 * manager, and finds groups by name or numeric id. The explicit IContactGroupList members forward
 * to the public methods and the base indexer, so interface callers receive IContactGroup values.
 * The sync properties report no supported sync methods or features.
 */
namespace Contacts {
   using ZALRELIN.Device;

   internal class ContactGroupList : DataItemList<ContactGroup, IContactGroup>,
                                     IContactGroupList, IMobileSync {
      /// <summary>
      /// Keeps the manager so that every group made by Add is constructed with it; the device is
      /// read from the manager's Session.
      /// </summary>
      internal ContactGroupList(ContactManager manager) {
         this.manager = manager;
         mobileDevice = manager.Session;
      }

      public IAsyncTask Load(SyncCompletedHandler callback, object userState) {
         return null;
      }

      public IContactGroup Add() {
         var r = new ContactGroup(manager);
         Add(r);
         return r;
      }

      public IContactGroup Add(string name) {
         // The group is appended without checking for an existing name, so two groups can share a
         // name.
         var r = new ContactGroup(manager, name);
         Add(r);
         return r;
      }

      IContactGroup IContactGroupList.Find(string name) {
         return FindGroup(name);
      }

      public ContactGroup FindGroup(string name) {
         foreach (ContactGroup i in this) {
            // The comparison ignores case, so "Friends" matches "friends". With duplicate names,
            // the first group in list order wins, and null is returned when nothing matches.
            if (string.Compare(i.Name, name, true) == 0) return i;
         }
         return null;
      }

      IContactGroup IContactGroupList.Find(int id) {
         return FindGroup(id);
      }

      public ContactGroup FindGroup(int id) {
         foreach (ContactGroup i in this) {
            // Linear scan in list order that returns the first group with an equal Id, or null.
            if (i.Id == id) return i;
         }
         return null;
      }

      //not support save
      public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState) {
         return Save(allCompleted, null, userState);
      }

      public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState) {
         return null;
      }

      public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.None; } }

      public SyncState SyncState { get { return syncState; } internal set { syncState = value; } }

      public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.None; } }

      void IContactGroupList.RemoveAt(int index) {
         RemoveAt(index);
      }

      IContactGroup IContactGroupList.this[int index] { get { return base[index]; } }

      /// <summary>
      /// Passes the base list's SyncVersion through under the IMobileReadSync interface.
      /// </summary>
      int IMobileReadSync.SyncVersion { get { return base.SyncVersion; } }

      // Fields
      private ContactManager manager;
      private MobileDevice mobileDevice;
      private SyncState syncState;
   }
}
