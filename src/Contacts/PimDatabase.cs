/*
 * Wraps a native contact/PIM database session opened on a device port: opening a storage mode
 * loads the folder tree, registers a change callback and takes one reference on a native operation
 * session. Every later read or write borrows that session through the reference-counted
 * TryGetHandle/ReleaseSession pair, so the native operation only ends, and may be committed, when
 * the last holder lets go. ReadFolders walks the cached folder tree depth-first, records each
 * folder and hands each item identifier to the overridable ProcessEntry hook while reporting
 * progress. Close undoes Open in reverse order and is reached from Dispose or the finalizer.
 */
namespace Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using ZALRELIN.Device.Symbian;

    internal class PimDatabase : IDisposable
    {
        #region variable
        /// <summary>
        /// Progress callback raised by RaiseProgress and during ReadItems; null means no reporting.
        /// </summary>
        private ProgressChangedHandler _errorReport;
        /// <summary>
        /// Callback for device change notifications of types 2 to 6, raised from OnNotify.
        /// </summary>
        private ItemActionCallback _warnningReport;
        protected string databaseName;
        protected nint handle;
        /// <summary>
        /// Current storage mode; zero until Open runs, and Open does nothing when asked for the
        /// mode already stored here.
        /// </summary>
        protected int storageMode;
        private List<PIMFolder> _folders;
        /// <summary>
        /// Native folder tree filled by GetFolderInfo; its Context points at a contiguous array of
        /// Options child entries, each shaped the same way.
        /// </summary>
        private NativeFileInfo _pimFolderList;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable by the garbage collector for as long
        /// as native code may call it back.
        /// </summary>
        private ConnectionEventCallback _notifyDelegate;
        /// <summary>
        /// Number of current holders of _piCollection; the native operation is begun when this goes
        /// from 0 to 1 and ended when it falls back to 0.
        /// </summary>
        private int _refCount;
        private nint _piCollection;
        /// <summary>
        /// Set by EnsureOpen and cleared whenever the last session reference is released; exposed
        /// as IsOpen.
        /// </summary>
        private bool _isSynchronizing;

        #endregion
        #region ctor/dtor
        /// <summary>
        /// A mode of 0 builds the object without touching the device, leaving Open to a derived
        /// class.
        /// </summary>
        public PimDatabase(string portName, int mode)
        {
            databaseName = portName;
            _folders = new List<PIMFolder>();
            _notifyDelegate = this.OnNotify;
            if (mode != 0)
            {
                this.Open(mode);
            }
        }
        ~PimDatabase()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            this.Close();
        }
        /// <summary>
        /// Only acts while a database handle is open, so repeated calls from Dispose and the
        /// finalizer are harmless after the first. The session reference taken in Open is dropped,
        /// with a commit if it was the last one, before the callback is removed and the handle
        /// closed.
        /// </summary>
        private void Close()
        {
            if (handle != IntPtr.Zero)
            {
                bool ret = this.ReleaseSession();
                this.UnregisterNotify(handle);
                int hr = ComNative.FreeFolderInfo(ref _pimFolderList);
                this.CloseHandle(handle);
                _notifyDelegate = null;
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reopening with a different mode closes the current handle first. The final TryGetHandle
        /// takes a session reference that stays held until Close, so later TryGetHandle calls reuse
        /// the same native operation instead of starting a new one.
        /// </summary>
        protected void Open(int mode)
        {
            if (mode != storageMode)
            {
                this.Close();

                storageMode = mode;
                handle = this.OpenHandle(databaseName, mode);
                _notifyDelegate = this.OnNotify;
                this.RegisterNotify(handle);
                this.LoadFolderList();
                bool ret = this.TryGetHandle(out _piCollection);
            }
        }
        private nint OpenHandle(string devicePortName, int mode)
        {
            nint handle;
            int port = 1;
            // The port argument is passed by reference starting at 1 and the status code is not
            // checked, so a failed open shows up as a zero handle.
            int hr = ComNative.OpenDatabase(devicePortName, ref port, mode, out handle);
            return handle;
        }
        private void CloseHandle(nint pHandle)
        {
            int hr = ComNative.CloseDatabase(pHandle);
        }
        private void RegisterNotify(nint pHandle)
        {
            // The same delegate is passed with 0x10 here and 0x20 in UnregisterNotify, so both
            // calls must use the delegate held in _notifyDelegate.
            int hr = ComNative.SetCallback(pHandle, 0x10, _notifyDelegate);
        }
        private void UnregisterNotify(nint pHandle)
        {
            ComNative.SetCallback(pHandle, 0x20, _notifyDelegate);
        }
        private void RaiseItemChanged(int type, ItemIdentifier check)
        {
            if (_warnningReport != null)
            {
                _warnningReport((TransferAction)type, check);
            }
        }
        /// <summary>
        /// Native callback: types 2 to 6 are forwarded to ItemChanged with the type cast to
        /// TransferAction, 7 and 8 are only traced, and 1 or any other type is ignored. It returns
        /// 0 in every case.
        /// </summary>
        private int OnNotify(nint pHandle, int type, int source, ref ItemIdentifier check)
        {
            switch(type)
            {
                case 1:
                    break;

                case 2:
                    Trace.TraceInformation(StringTable.GetString(2421));
                    this.RaiseItemChanged(type, check);
                    break;

                case 3:
                    this.RaiseItemChanged(type, check);
                    Trace.TraceInformation(StringTable.GetString(2498));
                    break;

                case 4:
                    this.RaiseItemChanged(type, check);
                    Trace.TraceInformation(StringTable.GetString(2579));
                    break;

                case 5:
                    this.RaiseItemChanged(type, check);
                    Trace.TraceInformation(StringTable.GetString(2660));
                    break;

                case 6:
                    this.RaiseItemChanged(type, check);
                    Trace.TraceInformation(StringTable.GetString(2737));
                    break;

                case 8:
                    Trace.TraceInformation(StringTable.GetString(2820));
                    break;

                case 7:
                    Trace.TraceInformation(StringTable.GetString(2901));
                    break;
            }

            return 0;
        }
        /// <summary>
        /// The first caller begins the native operation; later callers only bump the count. For
        /// example, after Open the count is 1, a ReadItems call raises it to 2 and its
        /// ReleaseSession brings it back to 1, keeping the operation alive. Fails, and leaves the
        /// count unchanged, when no database is open or BeginOperation fails.
        /// </summary>
        protected bool TryGetHandle(out nint piCollection)
        {
            int hr;

            if (_refCount == 0)
            {
                if (handle != IntPtr.Zero)
                {
                    hr = ComNative.BeginOperation(handle, 0, out _piCollection);
                    if (hr < 0)
                    {
                        _piCollection = IntPtr.Zero;
                    }
                }
            }

            bool ret = (_piCollection != IntPtr.Zero);
            if (ret == true)
            {
                _refCount++;
            }
            piCollection = _piCollection;
            return ret;
        }
        protected bool ReleaseSession()
        {
            // Release
            return this.ReleaseSession(true);
        }

        /// <summary>
        /// Only the holder that brings the count to zero ends the operation; earlier releases
        /// return true without committing. When isFinal is false the pending work is ended without
        /// CommitOperations, and the result reflects only the commit, not EndOperation.
        /// </summary>
        protected bool ReleaseSession(bool isFinal)
        {
            bool ret = true;

            if (_piCollection != IntPtr.Zero)
            {
                _refCount--;
                if (_refCount == 0)
                {
                    _isSynchronizing = false;

                    int hr = 0;

                    if (isFinal == true)
                    {
                        hr = ComNative.CommitOperations(_piCollection, IntPtr.Zero);
                    }

                    ret = hr >= 0;
                    hr = ComNative.EndOperation(_piCollection);
                    _piCollection = IntPtr.Zero;
                }
            }
            return ret;
        }

        /// <summary>
        /// When a session object already exists this returns true without taking another reference;
        /// otherwise it takes one and IsOpen follows whether that succeeded.
        /// </summary>
        public bool EnsureOpen()
        {
            if (_isSynchronizing == false)
            {
                _isSynchronizing = true;
                if (_piCollection == IntPtr.Zero)
                {
                    nint piCollection;
                    _isSynchronizing = this.TryGetHandle(out piCollection);
                    return _isSynchronizing;
                }
            }
            return true;
        }
        /// <summary>
        /// Releases without committing, unlike CompleteSession, which commits when it drops the
        /// last reference.
        /// </summary>
        public void EndSession()
        {
            bool released = this.ReleaseSession(false);
        }
        public bool CompleteSession()
        {
            return this.ReleaseSession(true);
        }

        private void CheckResult()
        {
        }
        protected void RaiseProgress(int progress)
        {
            if (_errorReport != null)
            {
                _errorReport(progress);
            }
        }

        #endregion
        #region database
        private void LoadFolderList()
        {
            // The Size field must hold the structure size before the native call fills the
            // structure in place; the status code is ignored.
            _pimFolderList.Size = Marshal.SizeOf(_pimFolderList);
            int hr = ComNative.GetFolderInfo(handle, ref _pimFolderList);
        }

        /// <summary>
        /// Results are appended to Folders, which is never cleared, so reading twice adds the
        /// folders again.
        /// </summary>
        public bool ReadFolders(int indexNo, int fileCount)
        {
            return this.ReadFolderTree(_pimFolderList, indexNo, fileCount);
        }
        /// <summary>
        /// Fetches the item identifiers stored in one folder, with folderInfo.Flags used as the
        /// folder id, and passes each to ProcessEntry inside the shared session.
        /// </summary>
        private unsafe bool ReadItems(NativeFileInfo folderInfo, int indexNo, int fileCount)
        {
            int hr = 0;
            HandleInfo info = new HandleInfo();
            info.Size = Marshal.SizeOf(info);
            hr = ComNative.GetIdList(handle, folderInfo.Flags, 0, ref info);
            // This one status code gets a single retry after a one-second pause; any other
            // negative code, or a second failure, ends the read.
            if (hr == -2145386491)
            {
                System.Threading.Thread.Sleep(1000);
                hr = ComNative.GetIdList(handle, folderInfo.Flags, 0, ref info);
            }
            if (hr < 0)
            {
                Trace.TraceError(StringTable.GetString(2988), MethodBase.GetCurrentMethod(), hr);
                return false;
            }

            nint piCollection;
            bool ret = this.TryGetHandle(out piCollection);
            if (ret)
            {
                int index = 0;
                // info.Handle points at info.Kind consecutive identifiers, walked by pointer
                // increment.
                ItemIdentifier* item = (ItemIdentifier*)(void*)info.Handle;
                for (int i = 0; i < info.Kind; i++)
                {
                    ItemIdentifier check = *item;
                    try
                    {
                        this.ProcessEntry(check, piCollection);
                    }
                    catch (Exception ex)
                    {
                        // A failing entry is traced and skipped so the rest of the folder is still
                        // processed.
                        Trace.WriteLine(StringTable.GetString(3059) + ex.ToString());
                    }

                    if (_errorReport != null && info.Kind + indexNo != 0)
                    {
                        // Progress is this item's share of fileCount plus the starting offset,
                        // halved, and reported only when it changes. For example, with 4 items,
                        // fileCount 100 and indexNo 0, items 1 to 3 report 12, 25 and 37, while
                        // item 0 gives 0 and is not reported.
                        int progress = (((i * fileCount) / info.Kind) + indexNo) / 2;
                        if (progress != index)
                        {
                            _errorReport(progress);
                            index = progress;
                        }
                    }
                    item++;
                }

                bool released = this.ReleaseSession();
            }

            // The identifier list is freed even when no session could be taken, and the method
            // still returns true in that case.
            hr = ComNative.FreeIdList(ref info);
            if (hr < 0)
            {
                Trace.TraceError(StringTable.GetString(3114), MethodBase.GetCurrentMethod(), hr);
            }
            return true;
        }
        /// <summary>
        /// Override point for handling one item; the base implementation does nothing.
        /// </summary>
        protected virtual void ProcessEntry(ItemIdentifier check, nint piCollection)
        {
        }
        /// <summary>
        /// Splits the progress budget: one share of fileCount/(Options+1) is kept for this folder's
        /// own items and the rest is divided among the children, each taking what is left divided
        /// by the children remaining. For example, 100 with 3 children keeps 25 and gives 25, 25
        /// and 25; 10 with 3 children keeps 2 and gives 2, 3 and 3.
        /// </summary>
        private unsafe bool ReadFolderTree(NativeFileInfo folderInfo, int indexNo, int fileCount)
        {
            int var = fileCount / (folderInfo.Options + 1);
            int folderFileCount = fileCount - var;
            NativeFileInfo* item = (NativeFileInfo*)(void*)folderInfo.Context;
            for (int i = 0; i < folderInfo.Options; i++)
            {
                int subFileCount = 0;
                subFileCount = folderFileCount / (folderInfo.Options - i);
                folderFileCount -= subFileCount;
                NativeFileInfo f = *item;
                PIMFolder folder = new PIMFolder();
                folder.Name = Marshal.PtrToStringAuto(f.Name);
                folder.Id = f.Flags;
                // Each child records its parent's Flags as ParentId and its parent's Status as
                // AccessAuthority.
                folder.ParentId = folderInfo.Flags;
                folder.AccessAuthority = folderInfo.Status;
                _folders.Add(folder);
                // Recursion happens right after adding the child, so Folders lists each folder
                // before its descendants.
                bool ret = this.ReadFolderTree(f, indexNo, subFileCount);
                indexNo += subFileCount;
                item++;
            }
            // In storage mode 1 only the root folder, whose Flags is 0, has its items read; other
            // modes read items in every folder.
            if (storageMode != 1 || folderInfo.Flags == 0)
            {
                bool ret = this.ReadItems(folderInfo, indexNo, fileCount);
                indexNo += var;
            }

            return true;
        }

        #endregion
        #region properties
        /// <summary>
        /// Returns the live list, so callers see later additions.
        /// </summary>
        public List<PIMFolder> Folders
        {
            get
            {
                return _folders;
            }
        }
        public ProgressChangedHandler Progress
        {
            get
            {
                return _errorReport;
            }
            set
            {
                _errorReport = value;
            }
        }
        public ItemActionCallback ItemChanged
        {
            get
            {
                return _warnningReport;
            }
            set
            {
                _warnningReport = value;
            }
        }
        public bool IsOpen
        {
            get
            {
                return _isSynchronizing;
            }
        }
        #endregion
        #region for Change log
        protected bool DeleteFolder(ZALRELIN.Device.Symbian.PIMFolder folder)
        {
            ItemIdentifier enumCond = new ItemIdentifier();
            enumCond.Size = Marshal.SizeOf(enumCond);
            enumCond.Reserved = 0;
            enumCond.Flags = folder.Id;
            enumCond.Category = 0;

            return this.DeleteFolder(enumCond);
        }
        /// <summary>
        /// Renames the folder when check.Category is nonzero and creates it otherwise, using
        /// annivDesc as the name. The id returned comes from the folder tree cached at Open, which
        /// is only reloaded by Open, so it is 0 whenever no cached folder has that name or no
        /// database is open.
        /// </summary>
        protected int FindItem(ItemIdentifier check, string annivDesc)
        {
            int ret;
            if (handle == IntPtr.Zero)
            {
                return 0;
            }

            nint piCollection;
            if (this.TryGetHandle(out piCollection))
            {
                if (check.Category != 0)
                {
                    ret = ComNative.RenameFolder(piCollection, ref check, annivDesc);
                }
                else
                {
                    ret = ComNative.CreateFolder(piCollection, ref check, annivDesc);
                }

                this.CheckResult();
                bool released = this.ReleaseSession();
            }
            check.Category = this.GetFolderId(annivDesc);
            return check.Category;
        }

        /// <summary>
        /// The UID bytes are copied into task memory that lives only for the native call and is
        /// freed in the finally block.
        /// </summary>
        public bool SaveItem(IPIMItem item)
        {
            ItemIdentifier check = new ItemIdentifier();
            check.Size = Marshal.SizeOf(check);
            check.Reserved = 0;
            check.Flags = item.FolderId;      // Folder Id
            check.Category = item.ItemId;          // Item Id
            try
            {
                if (item.ItemUID != null)
                {
                    byte[] itemUID = item.ItemUID;
                    check.Revision = itemUID.Length;
                    check.Handle = Marshal.AllocCoTaskMem(check.Revision);
                    Marshal.Copy(itemUID, 0, check.Handle, check.Revision);
                }
                // The overload below sends the identifier to ComNative.DeleteItem.
                return this.SaveItem(check);
            }
            finally
            {
                if (check.Handle != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(check.Handle);
                }
            }
        }
        /// <summary>
        /// Depth-first search by the Path string: each child's name is compared before its subtree
        /// is searched, and the first match wins. The folder passed in is never compared itself,
        /// and 0 means no match.
        /// </summary>
        private unsafe int FindFolderId(NativeFileInfo folderInfo, string annivDesc)
        {
            int id = 0;
            NativeFileInfo* item = (NativeFileInfo*)(void*)folderInfo.Context;
            for (int i = 0; i < folderInfo.Options; i++)
            {
                string name = Marshal.PtrToStringUni((*item).Path);
                if (name == annivDesc)
                {
                    id = (*item).Flags;
                    break;
                }
                id = this.FindFolderId(*item, annivDesc);
                if (id != 0)
                {
                    break;
                }
                item++;
            }
            return id;
        }
        private int GetFolderId(string annivDesc)
        {
            int ret = this.FindFolderId(_pimFolderList, annivDesc);
            return ret;
        }

        /// <summary>
        /// The session reference and the UID buffer are both released in the finally block, so a
        /// throwing native call still returns the reference.
        /// </summary>
        protected bool AddItem(ContactItem item, NativeSlotTable anniv)
        {
            bool ret = false;

            nint piCollection;
            if (this.TryGetHandle(out piCollection))
            {
                ItemIdentifier condition = new ItemIdentifier();
                try
                {
                    condition.Size = Marshal.SizeOf(condition);
                    condition.Flags = item.FolderId;                // folder id
                    condition.Reserved = 0; // enum type
                    condition.Category = item.ItemId;    // item id

                    if (item.ItemUID != null)
                    {
                        byte[] uid = item.ItemUID;
                        condition.Revision = uid.Length;
                        condition.Handle = Marshal.AllocCoTaskMem(condition.Revision);
                        Marshal.Copy(uid, 0, condition.Handle, condition.Revision);
                    }

                    // The slot table is passed by reference, unlike the other overload, which
                    // marshals its value into a separate buffer.
                    int hr = ComNative.WriteItem(piCollection, ref condition, 0, 1, ref anniv);
                    this.CheckResult();
                    ret = hr >= 0;
                }
                finally
                {
                    this.ReleaseSession();
                    if (condition.Handle != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(condition.Handle);
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// anniv must be a type that Marshal.SizeOf and StructureToPtr accept; its value is copied
        /// into task memory for the write and freed afterwards.
        /// </summary>
        protected bool AddItem(IPIMItem item, object anniv)
        {
            bool ret = false;
            int hr = 0;
            nint piCollection;

            if (this.TryGetHandle(out piCollection))
            {
                nint pAnniv = Marshal.AllocCoTaskMem(Marshal.SizeOf(anniv));
                ItemIdentifier condition = new ItemIdentifier();
                try
                {
                    // false is correct because the buffer was just allocated and holds no old
                    // structure to free.
                    Marshal.StructureToPtr(anniv, pAnniv, false);
                    condition.Size = Marshal.SizeOf(condition);                           // iSize
                    condition.Flags = item.FolderId;                    // folder id
                    condition.Reserved = 0; // enum type
                    condition.Category = item.ItemId;                                          // item id

                    if (item.ItemUID != null)
                    {
                        byte[] itemUID = item.ItemUID;
                        condition.Revision = itemUID.Length;
                        condition.Handle = Marshal.AllocCoTaskMem(condition.Revision);
                        Marshal.Copy(itemUID, 0, condition.Handle, condition.Revision);
                    }

                    hr = ComNative.WriteItem(piCollection, ref condition, 0, 0x01, pAnniv);
                    this.CheckResult();
                    ret = hr >= 0;
                }
                finally
                {
                    bool released = this.ReleaseSession();
                    if (pAnniv != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(pAnniv);
                    }
                    if (condition.Handle != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(condition.Handle);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// hr starts at -1 so a closed database or a failed session reports false without calling
        /// native code.
        /// </summary>
        protected bool DeleteFolder(ItemIdentifier cond)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            int hr = -1;
            nint piCollection;
            if (this.TryGetHandle(out piCollection))
            {
                hr = ComNative.DeleteFolder(piCollection, ref cond);
                this.CheckResult();
                bool released = this.ReleaseSession();
            }

            return (hr >= 0);
        }
        protected bool SaveItem(ItemIdentifier cond)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            int hr = -1;
            nint piCollection;
            if (this.TryGetHandle(out piCollection))
            {
                hr = ComNative.DeleteItem(piCollection, ref cond, 0);
                this.CheckResult();
                bool released = this.ReleaseSession();
            }
            return (hr >= 0);
        }

        /// <summary>
        /// Counts items, not folders: each folder's identifier list length is added after its
        /// children's counts.
        /// </summary>
        public int CountFolders()
        {
            int count = 0;
            this.CountFolderItems(_pimFolderList, ref count);
            return count;
        }
        private unsafe void CountFolderItems(NativeFileInfo folderInfo, ref int buffCount)
        {
            NativeFileInfo* item = (NativeFileInfo*)(void*)folderInfo.Context;
            for (int i = 0; i < folderInfo.Options; i++)
            {
                NativeFileInfo f = *item;
                CountFolderItems(f, ref buffCount);
                item++;
            }
            // In storage modes 4 and 5 the root folder's own items, at Flags 0, are left out of
            // the count.
            if ((storageMode == 4 || storageMode == 5) && folderInfo.Flags == 0)
            {
                return;
            }
            this.AddItemCount(folderInfo, ref buffCount);
        }
        private void AddItemCount(NativeFileInfo folderInfo, ref int buffCount)
        {
            int hr = 0;
            HandleInfo info = new HandleInfo();
            info.Size = Marshal.SizeOf(info);
            hr = ComNative.GetIdList(handle, folderInfo.Flags, 0, ref info);
            // A folder whose list cannot be read adds nothing and is not freed, since no list was
            // returned.
            if (hr >= 0)
            {
                buffCount += info.Kind;
                hr = ComNative.FreeIdList(ref info);
            }
        }
        #endregion
    }

}
