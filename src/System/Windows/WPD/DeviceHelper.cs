/*
 * Wraps the Windows Portable Devices COM interfaces to find a connected device, walk its object
 * tree, and create or delete objects on it. PortableDeviceHelper lists devices through the
 * manager, opens a WpdDevice for each one and returns the matching device's root WpdObject. The
 * other helpers recurse from that root through Childrens, which queries the device again on every
 * access and gives each child a slash-joined FullPath. WpdObject reads and writes one property at
 * a time, building a fresh single-key collection for each call. Two static fields hold state
 * between calls: s_CureDevObject, set during a folder search and used as the parent for new
 * folders, and childList, which collects objects that are deleted after a walk finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using System.IO;

namespace System.Windows.WPD
{
    /// <summary>
    /// All members are static, so the two fields below are shared by every caller and keep their
    /// contents between calls.
    /// </summary>
    public static class PortableDeviceHelper
    {
        /// <summary>
        /// Set by the first FindFolderObject visit to an object whose Id is "DEVICE" or "STORAGE".
        /// No method here clears it, and GetMediaFolder creates new folders under it.
        /// </summary>
        private static WpdObject s_CureDevObject = null;
        /// <summary>
        /// Objects collected by the list and dictionary tree walks, then deleted one by one once
        /// the walk is over. Only DeleteFiles clears it before collecting.
        /// </summary>
        private static List<WpdObject> childList = new List<WpdObject>();
        /// <summary>
        /// Returns the root object of the first device whose root serial number equals psn, or
        /// whose derived DeviceId equals deviceId ignoring case. It returns null when not running
        /// on Windows, when no device matches, or when any exception occurs; the exception is
        /// logged.
        /// </summary>
        public static WpdObject CreateDevice(string deviceId, string psn)
        {
            if (ZALRELIN.Common.OSUtils.IsWindows)
            {
                try
                {
                    IPortableDeviceManager mgr = (IPortableDeviceManager)new PortableDeviceManager();
                    // Refreshing first means devices plugged in since the last enumeration are
                    // included in the list.
                    mgr.RefreshDeviceList();
                    Int32 count = 0;
                    IntPtr[] ptrs = null;
                    // Two-call pattern: the call with a null array only sets count, and the second
                    // call fills an array of that size. For example, with 2 devices count becomes
                    // 2 and ptrs holds two string pointers.
                    mgr.GetDevices(null, ref count);
                    ptrs = new IntPtr[count];
                    mgr.GetDevices(ptrs, ref count);
                    if (count > 0)
                    {
                        foreach (IntPtr ptr in ptrs)
                        {
                            // Each pointer is a COM-allocated string, so it is copied into a
                            // managed string and then freed.
                            string id = Marshal.PtrToStringUni(ptr);
                            Marshal.FreeCoTaskMem(ptr);
                            // Every device is opened until one matches, including devices that
                            // turn out not to match.
                            var dev = new WpdDevice(mgr, id);
                            var root = dev.RootObject;
                            // Either condition is enough on its own. Because == on strings is
                            // used, a null psn matches a device whose serial number is also null.
                            if (root.SerialNumber == psn || string.Equals(dev.DeviceId, deviceId, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return root;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ZALRELIN.Common.Loger.Write("PortableDeviceHelper.CreateDevice\r\n", ex);
                }
            }
            return null;
        }
        /// <summary>
        /// Sets mediaFolder to a folder named name that sits directly under the device root. If
        /// none exists, it tries to create one under s_CureDevObject and then looks it up by the
        /// new id. In the other cases it falls back to rootObject, and it leaves mediaFolder null
        /// when rootObject is null.
        /// </summary>
        public static void GetMediaFolder(WpdObject rootObject, string name, out WpdObject mediaFolder)
        {
            mediaFolder = null;
            if (rootObject == null)
            {
                return;
            }
            // This search also sets s_CureDevObject as a side effect, so it must run before the
            // branch below reads that field.
            bool find = FindFolderObject(rootObject, name, out mediaFolder);
            if (!find)
            {
                string newFolderID = string.Empty;
                if (s_CureDevObject != null)
                {
                    // The new folder is created under the cached object, and its returned id is
                    // then looked up by a full tree walk. If that lookup fails, mediaFolder stays
                    // null.
                    if (s_CureDevObject.CreateFolderOnDevice(name, out newFolderID))
                    {
                        find = FindObject(rootObject, newFolderID, out mediaFolder);
                    }
                    else
                    {
                        // Folder creation failed, so the caller gets the root as the target
                        // instead.
                        mediaFolder = rootObject;
                    }
                }
                else
                {
                    // No DEVICE or STORAGE object was seen during the search, so there is no
                    // parent to create the folder under.
                    mediaFolder = rootObject;
                }
            }
        }

        /// <summary>
        /// Depth-first search by Id that stops at the first match. Each visit reads Id from the
        /// device and Childrens enumerates the children again, so the cost grows with the size of
        /// the whole tree. Each recursive call resets found, so a subtree with no match leaves it
        /// null.
        /// </summary>
        private static bool FindObject(WpdObject parent, string id, out WpdObject found)
        {
            bool result = false;
            found = null;
            if (parent == null)
            {
                return result;
            }
            if (parent.Id == id)
            {
                found = parent;
                return true;
            }
            foreach (var item in parent.Childrens)
            {
                result = FindObject(item, id, out found);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Depth-first search that accepts a name match only when its ParentId is "DEVICE". Objects
        /// with the same name deeper in the tree are passed over, and the search continues through
        /// their children.
        /// </summary>
        private static bool FindFolderObject(WpdObject parent, string name, out WpdObject found)
        {
            bool result = false;
            found = null;
            // When called with a device root, its Id is "DEVICE", so the root itself is cached on
            // the first call.
            if (parent.Id == "DEVICE" || parent.Id == "STORAGE")
            {
                if (s_CureDevObject == null)
                {
                    s_CureDevObject = parent;
                }
            }
            if (parent.Name == name)
            {
                if (parent.ParentId == "DEVICE")
                {
                    found = parent;
                    return true;
                }
            }
            foreach (var item in parent.Childrens)
            {
                result = FindFolderObject(item, name, out found);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the first object, in depth-first order, whose OriginalFileName equals name
        /// exactly.
        /// </summary>
        public static bool DeleteItem(WpdObject rootObject, string name)
        {
            return DeleteItemInTree(rootObject, name);
        }
        /// <summary>
        /// Same as the overload above, but title-based matches also count; see the three-way test
        /// in DeleteItemInTree.
        /// </summary>
        public static bool DeleteItem(WpdObject rootObject, string name,string title)
        {
            return DeleteItemInTree(rootObject, name, title);
        }
        /// <summary>
        /// Collects every object whose original file name, or that name without its extension, is a
        /// key in files, then deletes each object in childList.
        /// </summary>
        public static void DeleteItem(WpdObject rootObject, Dictionary<string, object> files)
        {
            DeleteItemInTree(rootObject, files);
            foreach (var item in childList)
            {
                item.Delete();
            }
        }
        /// <summary>
        /// Deletes the first object, in depth-first order, whose FullPath occurs exactly once
        /// inside filePath.
        /// </summary>
        public static bool DeleteFile(WpdObject rootObject, string filePath)
        {
            return DeleteFileInTree(rootObject, filePath);
        }

        /// <summary>
        /// A node is tested before its children, and the test is containment, not equality. It must
        /// find FullPath in filePath, and the first and last positions must be the same. For
        /// example, FullPath "Music/a.mp3" inside filePath "Music/a.mp3" is found at 0 both times
        /// and matches. The root's FullPath is never set, so the root itself is always skipped.
        /// </summary>
        private static bool DeleteFileInTree(WpdObject parent, string filePath)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(parent.FullPath))
            {
                if (filePath.IndexOf(parent.FullPath) != -1)
                {
                    if (filePath.LastIndexOf(parent.FullPath) == filePath.IndexOf(parent.FullPath))
                    {
                        // Delete always returns true, so the search stops at the first match
                        // whether or not the device removed the object.
                        return parent.Delete();
                    }
                }
            }
            foreach (var child in parent.Childrens)
            {
                result = DeleteFileInTree(child, filePath);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the batch, collects every object whose FullPath is an exact entry in files, and
        /// deletes them only after the whole walk has finished.
        /// </summary>
        public static void DeleteFiles(WpdObject rootObject, List<string> files)
        {
            childList.Clear();
            DeleteFileInTree(rootObject, files);
            foreach (var item in childList)
            {
                item.Delete();
            }
        }
        /// <summary>
        /// Adds matching objects to childList and keeps descending even below a match, so a matched
        /// folder and matched children inside it are all collected.
        /// </summary>
        private static void DeleteFileInTree(WpdObject parent, List<string> files)
        {
            if (files.Contains(parent.FullPath))
            {
                childList.Add(parent);
            }
            foreach (var child in parent.Childrens)
            {
                DeleteFileInTree(child, files);
            }
        }
        /// <summary>
        /// Exact comparison with ==, so case and extension must match. An object with a null
        /// OriginalFileName matches only when name is null.
        /// </summary>
        private static bool DeleteItemInTree(WpdObject parent, string name)
        {
            bool result = false;
            if (parent.OriginalFileName == name)
            {
                return parent.Delete();
            }
            foreach (var child in parent.Childrens)
            {
                result = DeleteItemInTree(child, name);
                if (result)
                {
                    break;
                }
            }
            return result;
        }
        private static bool DeleteItemInTree(WpdObject parent, string name,string title)
        {
            bool result = false;
            // There are three ways to match: the exact name; title plus the object's own
            // extension; or the object's name without its extension equal to title. For example,
            // title "song" and object "song.mp3" give ".mp3" as the extension, so "song.mp3"
            // matches.
            if (parent.OriginalFileName == name
                || parent.OriginalFileName == title + System.IO.Path.GetExtension(parent.OriginalFileName)
                || System.IO.Path.GetFileNameWithoutExtension(parent.OriginalFileName) == title)
            {
                return parent.Delete();
            }
            foreach (var child in parent.Childrens)
            {
                result = DeleteItemInTree(child, name,title);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        public static void DeleteItems(WpdObject rootObject, Dictionary<string, object> names)
        {
            DeleteItemInTree(rootObject, names);
        }
        /// <summary>
        /// Objects with no original file name are skipped. A key matches either the full name or
        /// the name without its extension, so the key "song" collects "song.mp3". This walk only
        /// adds objects to childList; the caller decides what to do with them.
        /// </summary>
        private static void DeleteItemInTree(WpdObject parent, Dictionary<string, object> names)
        {
            if (parent.OriginalFileName != null)
            {
                if (names.ContainsKey(parent.OriginalFileName) || names.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(parent.OriginalFileName)))
                {
                    childList.Add(parent);
                }
            }
            foreach (var child in parent.Childrens)
            {
                DeleteItemInTree(child, names);
            }
        }
    }

    /// <summary>
    /// Opens one device by its PnP id with client information and exposes its content interface.
    /// The identity properties below are read from the root object each time they are used.
    /// </summary>
    public class WpdDevice
    {
        private IPortableDevice _device;
        private IPortableDeviceContent _content;
        private WpdObject _rootObject;

        string devPnPID = null;
        string deviceId = null;


        public WpdDevice(IPortableDeviceManager devMgr, string pnpDeviceId)
        {
            devPnPID = pnpDeviceId;
            // Client information sent with Open, taken from the application's product name and
            // version. new Version throws if the version string cannot be parsed.
            IPortableDeviceValues desValues = (IPortableDeviceValues)new PortableDeviceValues();
            desValues.SetStringValue(ref PortableDeviceKeys.WPD_CLIENT_NAME, Syromex.Forms.SimpleApplication.ProductName);
            Version ver = new Version(Syromex.Forms.SimpleApplication.ProductVersion);
            desValues.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_MAJOR_VERSION, (uint)ver.Major);
            desValues.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_MINOR_VERSION, (uint)ver.Minor);
            desValues.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_REVISION, (uint)ver.Revision);
            desValues.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_SECURITY_QUALITY_OF_SERVICE, 0x00020000);
            _device = (IPortableDevice)new PortableDevice();
            // Exceptions from Open or Content are not caught here, so they reach the caller;
            // CreateDevice catches them around its whole loop.
            _device.Open(pnpDeviceId, desValues);
            if (!string.IsNullOrEmpty(pnpDeviceId))
            {
                // Only ids with this prefix get a DeviceId; any other id leaves it null.
                if (pnpDeviceId.StartsWith(@"\\?\USB#"))
                {
                    // Drops the prefix and the last 39 characters, then turns '#' into '\'. For
                    // example, prefix + "AB#CD#" + 39 characters gives a length of 8 + 6 + 39 =
                    // 53, Substring(8, 6) returns "AB#CD#", and the result is "AB\CD\". Ids
                    // shorter than prefix plus 39 characters make Substring throw.
                    deviceId = pnpDeviceId.Substring(@"\\?\USB#".Length, pnpDeviceId.Length - 39 - @"\\?\USB#".Length).Replace('#', '\\');
                }
            }
            _device.Content(out _content);
        }

        public string Manufacturer
        {
            get { return this.RootObject.Manufacturer; }
        }

        public string FriendlyName
        {
            get { return this.RootObject.FriendlyName; }
            set { this.RootObject.FriendlyName = value; }
        }

        public string Model
        {
            get { return this.RootObject.Model; }
        }

        public string SerialNumber
        {
            get { return this.RootObject.SerialNumber; }
        }

        public string FirmwareVersion
        {
            get { return this.RootObject.FirmwareVersion; }
        }

        public IPortableDevice Device
        {
            get { return _device; }
        }

        public IPortableDeviceContent Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Created with the object id "DEVICE" on first access and reused after that; the getters
        /// above read their values through it live from the device.
        /// </summary>
        public WpdObject RootObject
        {
            get
            {
                if (_rootObject == null)
                {
                    _rootObject = new WpdObject(this, "DEVICE");
                }
                return _rootObject;
            }
        }

        public string PNPDeviceId
        {
            get { return this.devPnPID; }
        }

        public string DeviceId
        {
            get { return this.deviceId; }
        }
    }

    /// <summary>
    /// Handle to one device object by id. Property getters query the device on every access; only
    /// FullPath is stored, and it is set by the parent's Childrens.
    /// </summary>
    public class WpdObject
    {
        private WpdDevice _device;
        private IPortableDeviceProperties _properties;
        private string _objectId;

        public WpdObject(WpdDevice device, string objectId)
        {
            _objectId = objectId;
            _device = device;
            // Each instance gets its own properties interface from the device content.
            device.Content.Properties(out _properties);
        }

        /// <summary>
        /// Reads the current value set for the key, replaces the value, and writes the set back.
        /// Exceptions are swallowed and the per-key results are not checked.
        /// </summary>
        public void SetStringValue(tagpropertykey key, string value)
        {
            try
            {
                var keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
                keys.Add(ref key);

                IPortableDeviceValues values;
                _properties.GetValues(_objectId, keys, out values);
                if (values != null)
                {
                    values.SetStringValue(ref key, value);
                    IPortableDeviceValues results;
                    _properties.SetValues(_objectId, values, out results);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns the raw variant value, or null if any step throws; the HRESULT from GetValue is
        /// not checked.
        /// </summary>
        public object GetValue(tagpropertykey key)
        {
            try
            {
                var keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
                keys.Add(ref key);

                IPortableDeviceValues values;
                _properties.GetValues(_objectId, keys, out values);
                PropVariant pv;
                var hr = values.GetValue(ref key, out pv);
                return pv.Value;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the values set is missing or any step throws.
        /// </summary>
        public string GetStringValue(tagpropertykey key)
        {
            string value = null;
            try
            {
                var keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
                keys.Add(ref key);

                IPortableDeviceValues values;
                _properties.GetValues(_objectId, keys, out values);
                if (values != null)
                {
                    values.GetStringValue(ref key, out value);
                }
            }
            catch (Exception ex)
            {

            }
            return value;
        }

        /// <summary>
        /// Any nonzero value is true; a failed read leaves value at 0 and returns false.
        /// </summary>
        public bool GetBoolValue(tagpropertykey key)
        {
            int value = 0;
            try
            {
                var keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
                keys.Add(ref key);

                IPortableDeviceValues values;
                _properties.GetValues(_objectId, keys, out values);
                if (values != null)
                {
                    values.GetBoolValue(ref key, out value);
                }
            }
            catch (Exception ex)
            {

            }
            return value == 0 ? false : true;
        }

        /// <summary>
        /// Deletes only this object, without recursion, and returns true even when the call throws.
        /// </summary>
        public bool Delete()
        {
            try
            {
                var resultids = (IPortableDevicePropVariantCollection)new PortableDevicePropVariantCollection();
                PropVariant pv = PropVariant.FromObject(_objectId);
                resultids.Add(ref pv);
                IPortableDevicePropVariantCollection errors = null;

                _device.Content.Delete(DELETE_OBJECT_OPTIONS.NO_RECURSION,
                    resultids, ref errors);

            }
            catch (Exception ex)
            {

            }
            return true;
        }

        /// <summary>
        /// 指定父文件夹，在设备上创建新的文件夹
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <param name="newFolerID">文件夹ID：当文件夹创建成功后新的文件夹ID值,为空表示失败</param>
        public bool CreateFolderOnDevice(string folderName, out string newFolerID)
        {
            bool retVal = false;
            newFolerID = string.Empty; //文件夹ID：当文件夹创建成功后新的文件夹ID值,为空表示失败
            string strID = string.Empty;
            try
            {
                newFolerID = "";
                IPortableDeviceKeyCollection propertyKeyCollection = new PortableDeviceKeyCollection();


                IPortableDeviceValues propValValues;
                // Starts from the values returned for "DEVICE" with an empty key collection, then
                // overwrites the fields that describe a new folder whose parent is this object.
                _properties.GetValues("DEVICE",
                                                            propertyKeyCollection,
                                                            out propValValues);
                // Fill out the file/object or folder information.

                propValValues.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_PARENT_ID, _objectId);
                propValValues.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_NAME, folderName);
                propValValues.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, folderName);
                propValValues.SetGuidValue(ref PortableDeviceKeys.WPD_OBJECT_CONTENT_TYPE, ref DeviceGuids.WPD_CONTENT_TYPE_FOLDER);
                propValValues.SetGuidValue(ref PortableDeviceKeys.WPD_OBJECT_FORMAT, ref DeviceGuids.WPD_OBJECT_FORMAT_PROPERTIES_ONLY);

                // Call CreateObjectWithPropertiesOnly() to request the device create the
                // data object. Since we are only creating a folder object, we will not be
                // sending any additional data.


                _device.Content.CreateObjectWithPropertiesOnly(propValValues, ref strID);
                // The id is assigned by the device. retVal becomes true only when no step threw an
                // exception.
                newFolerID = strID;


                retVal = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return retVal;

        }

        public bool CanDelete
        {
            get { return GetBoolValue(PortableDeviceKeys.WPD_OBJECT_CAN_DELETE); }
        }

        public string Id
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_OBJECT_ID); }
        }

        public string ParentId
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_OBJECT_PARENT_ID); }
        }

        public string UniqueId
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_OBJECT_PERSISTENT_UNIQUE_ID); }
        }

        public string FriendlyName
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_DEVICE_FRIENDLY_NAME); }
            set { SetStringValue(PortableDeviceKeys.WPD_DEVICE_FRIENDLY_NAME, value); }
        }

        public string Manufacturer
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_DEVICE_MANUFACTURER); }
        }

        public string Model
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_DEVICE_MODEL); }
        }

        public string SerialNumber
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_DEVICE_SERIAL_NUMBER); }
        }

        public string FirmwareVersion
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_DEVICE_FIRMWARE_VERSION); }
        }

        public string Name
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_OBJECT_NAME); }
        }

        public string OriginalFileName
        {
            get { return GetStringValue(PortableDeviceKeys.WPD_OBJECT_ORIGINAL_FILE_NAME); }
        }

        public IPortableDeviceProperties Properties
        {
            get { return _properties; }
        }

        public WpdDevice Device
        {
            get { return _device; }
        }

        public string ObjectId
        {
            get { return _objectId; }
        }

        private string _fullpath;

        public string FullPath
        {
            get { return _fullpath; }
            private set { _fullpath = value; }
        }

        /// <summary>
        /// Enumerates the direct children again on every access, asking for one id per Next call
        /// until none is returned; on an error it returns the children read so far. A child's
        /// FullPath is its original name, or "/" when that is null. When this object has a
        /// FullPath, the two are joined with "/" and "//" is collapsed. For example, parent "Music"
        /// and child "a.mp3" give "Music/a.mp3", and parent "/" and child "Music" give "/Music".
        /// </summary>
        public IList<WpdObject> Childrens
        {
            get
            {
                var list = new List<WpdObject>();
                try
                {


                    IEnumPortableDeviceObjectIDs ids;
                    _device.Content.EnumObjects(0, _objectId, null, out ids);
                    uint fetched = 0;
                    do
                    {
                        string oid;
                        ids.Next(1, out oid, ref fetched);
                        if (fetched > 0)
                        {
                            WpdObject o = new WpdObject(_device, oid);
                            o.FullPath = o.OriginalFileName ?? "/";
                            if (!string.IsNullOrEmpty(this.FullPath))
                            {
                                o.FullPath = string.Format("{0}/{1}", this.FullPath, o.OriginalFileName).Replace("//", "/");
                            }
                            list.Add(o);
                        }
                    } while (fetched > 0);
                }
                catch (Exception ex)
                {

                }
                return list;
            }
        }
    }
}
