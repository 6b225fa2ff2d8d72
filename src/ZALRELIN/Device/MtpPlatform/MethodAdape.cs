/*
 * Wraps the libmtp native calls that find, open and query MTP devices, and that list, download,
 * upload and build playlists of their files. Each opened device is kept in a static table keyed by
 * a "vendor:product:devnum" id string. GetTmpDevice probes a device with an uncached open, reads
 * its name strings and parks the native struct in currentUnSeletedDevice. GetDevice later releases
 * that struct and reopens the device cached into currentDevice. The storage, name, file and
 * playlist methods look the device up there by casting MtpDevice.Device back to that string, and
 * return null, empty, false or zero when it is absent. GetAllMtpObjectChildren builds the whole
 * tree in one pass, folders before files; object ids travel as the text of the id cast to int, and
 * uploads go through the nested FileUploader, which feeds the library from a .NET stream through
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using Syromex.Multimedia;
using Syromex.Multimedia.MediaInfo;
using Syromex.COM;
using ZALRELIN.Common;
using EmbeddedResources;

namespace ZALRELIN.Device.MtpPlatform
{
    /// <summary>
    /// 对应库函数的相关方法适配器，首先先集中起来，utf8编码，给其他代码引用
    /// </summary>
    public static class MethodAdape
    {
        /// <summary>
        /// Folder that holds the downloaded copies made by ReadFileToStream; the path from
        /// GetTempPath ends with a directory separator, so temp file names are appended to it
        /// directly.
        /// </summary>
        public static string tempPath = Path.GetTempPath();//操作时的临时文件夹位置

        /// <summary>
        /// 枚举到的device
        /// </summary>
        private static List<LIBMTP_raw_device_struct> listRawDevice = new List<LIBMTP_raw_device_struct>();
        
        /// <summary>
        /// 与device交互需要用到的锁
        /// </summary>
        private static Object device_sync = new Object();

        /// <summary>
        /// 当前打开的device，按device id保存已经打开的设备实例
        /// </summary>
        private static Dictionary<string, MtpDeviceHolder> currentDevice = new Dictionary<string, MtpDeviceHolder>();
        /// <summary>
        /// Devices opened uncached by GetTmpDevice, kept by id until GetDevice releases them before
        /// reopening the same id cached; currentDevice holds the cached devices that the storage,
        /// file and playlist methods use, and device_sync guards the opening paths of both tables.
        /// </summary>
        private static Dictionary<string, LIBMTP_mtpdevice_struct> currentUnSeletedDevice = new Dictionary<string, LIBMTP_mtpdevice_struct>();

        /// <summary>
        /// 枚举所有的原始设备，不打开设备
        /// </summary>
        private static void MtpDetectRawDevices()
        {
            // The list is rebuilt on every call, so after a pass it holds only what the latest
            // detection found; when detection fails or finds nothing, the list stays empty.
            listRawDevice.Clear();
            IntPtr retptr0_rawdevices = IntPtr.Zero;
            int numrawdevices = 0;
            // The library is initialised before each detection, and each enumeration pass in
            // InnerGetDevice comes through here.
            LibMtpApi.LIBMTP_Init();
            // On success the library hands back a pointer to a contiguous array of numrawdevices
            // raw device records.
            LIBMTP_error_number_t err = LibMtpApi.LIBMTP_Detect_Raw_Devices(ref retptr0_rawdevices, ref numrawdevices);
            if (LIBMTP_error_number_t.LIBMTP_ERROR_NONE == err)
            {
                if (numrawdevices > 0)
                {
                    int device_struct_size = Marshal.SizeOf(typeof(LIBMTP_raw_device_struct));
                    LIBMTP_raw_device_struct device_struct = new LIBMTP_raw_device_struct();
                    for (int i = 0; i < numrawdevices; i++)//遍历设备
                    {
                        // Record i starts i * size bytes past the array base; with a 40-byte
                        // record, for example, the third device (i = 2) is read at base + 80.
                        IntPtr currentAddr = new IntPtr(retptr0_rawdevices.ToInt64() + (device_struct_size * i));
                        // PtrToStructure copies the fields into a managed value; pointers inside
                        // the record still refer to native memory.
                        device_struct = (LIBMTP_raw_device_struct)Marshal.PtrToStructure(currentAddr, typeof(LIBMTP_raw_device_struct));

                        listRawDevice.Add(device_struct);
                    }
                }
            }
        }

        /// <summary>
        /// 修改为当前模式，只检测设备基本信息
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static Object GetTmpDevice(string deviceId, int tryCount,ref string Manufacturer,ref string SerialNumber,ref string Model,ref string FriendlyName,ref string FirmwareVer)
        {
            lock (device_sync)
            {
                // Opens the device uncached (isCached false) with the caller's retry count; a zero
                // pointer means the device was not enumerated or every open attempt failed.
                IntPtr rawDevice = InnerGetDevice(deviceId, tryCount,false);
                if (rawDevice != IntPtr.Zero)
                {
                    LIBMTP_mtpdevice_struct mtpdevice = new LIBMTP_mtpdevice_struct();
                    // The native device struct is copied into a managed value, which is passed by
                    // ref to each getter below and stored afterwards.
                    mtpdevice = (LIBMTP_mtpdevice_struct)Marshal.PtrToStructure(rawDevice, typeof(LIBMTP_mtpdevice_struct));

                    IntPtr ptr;
                    ptr = IntPtr.Zero;
                    // Each getter's string is copied as ANSI text; when the library returns a null
                    // pointer, the matching ref argument keeps whatever value the caller passed
                    // in.
                    ptr = LibMtpApi.LIBMTP_Get_Serialnumber(ref mtpdevice);
                    if (IntPtr.Zero != ptr)
                    {
                        SerialNumber = Marshal.PtrToStringAnsi(ptr);
                    }


                    ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Manufacturername(ref mtpdevice);
                    if (IntPtr.Zero != ptr)
                    {
                        Manufacturer = Marshal.PtrToStringAnsi(ptr);
                    }

                    ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Modelname(ref mtpdevice);
                    if (IntPtr.Zero != ptr)
                    {
                        Model = Marshal.PtrToStringAnsi(ptr);
                    }

                    ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Friendlyname(ref mtpdevice);
                    if (IntPtr.Zero != ptr)
                    {
                        FriendlyName = Marshal.PtrToStringAnsi(ptr);
                    }

                    ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Deviceversion(ref mtpdevice);
                    if (IntPtr.Zero != ptr)
                    {
                        FirmwareVer = Marshal.PtrToStringAnsi(ptr);
                    }

                    Loger.WriteLine("获取设备成功 id :" + deviceId, LogLevel.Info);
                    // The struct is stored so that GetDevice can release it before reopening the
                    // same id cached; probing the same id again overwrites the earlier entry.
                    currentUnSeletedDevice[deviceId] = mtpdevice;
                    // The id string itself is the handle; it is what the other methods expect to
                    // find, as a string, in MtpDevice.Device.
                    return deviceId;
                }
                else
                {
                    Loger.WriteLine("获取设备失败 id :" + deviceId, LogLevel.Info);
                }
            }
            return null;

        }
        /// <summary>
        /// 增加一个内部私有方法，用来获取device，不做任何打开操作
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static IntPtr InnerGetDevice(string deviceId, int tryCount, bool isCached)
        {
            // The id must be three decimal integers joined by ':' (vendor id, product id, device
            // number): "1234:5678:3" gives vendorId 1234, productId 5678 and devnum 3. Fewer parts
            // or non-numeric text throw from the indexing or int.Parse.
            string[] idMsg = deviceId.Split(new char[] { ':' });
            int vendorId = int.Parse(idMsg[0]);
            int productId = int.Parse(idMsg[1]);
            int devnum = int.Parse(idMsg[2]);
            LIBMTP_raw_device_struct rawDevice = new LIBMTP_raw_device_struct();
            bool found = false;
            IntPtr ptr = IntPtr.Zero;
            #region 这里增加枚举到的次数最少是5次，防止驱动没有装好，或者还没有枚举到设备
            
            // Enumeration gets at least five passes whatever tryCount is. With tryCount 2 there
            // are up to 5 detections and 4 pauses of 500 ms, about 2 s in all; tryCount 8 allows 8
            // passes.
            int tempTryCount = tryCount;
            if (tempTryCount < 5)
            {
                tempTryCount = 5;
            }

            while (tempTryCount > 0)
            {

                // Each pass runs a fresh detection, so a device that shows up late is picked up by
                // a later pass.
                MtpDetectRawDevices();

                foreach (LIBMTP_raw_device_struct temRawDevice in listRawDevice)
                {
                    // A match needs all three parts of the id to agree, and the first match in the
                    // list wins.
                    if (temRawDevice.device_entry.vendor_id == vendorId && temRawDevice.device_entry.product_id == productId
                        && temRawDevice.devnum == devnum)
                    {
                        rawDevice = temRawDevice;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }

                tempTryCount--;
                if (tempTryCount > 0)
                {
                    // No pause follows the last failed pass, so a miss returns without a trailing
                    // delay.
                    System.Threading.Thread.Sleep(500);
                }
            }
            #endregion
            // Only a found device is opened. If nothing matched, every device that was enumerated
            // is logged so its ids can be compared with the requested one, and Zero is returned.
            if (found)
            {
                //连接mtp设备
                int tryOpenDeviceCount = tryCount;
                // Opening uses tryCount as given, unlike enumeration: tryCount 3 allows up to 3
                // attempts 500 ms apart, and a tryCount of 0 or less makes no attempt, so Zero
                // comes back even for a found device.
                while (tryOpenDeviceCount > 0)
                {
                    //根据isCached选择打开方式
                    if (isCached)
                    {
                        // GetDevice passes true and gets this cached open; GetTmpDevice passes
                        // false and gets the uncached one below.
                        ptr = LibMtpApi.LIBMTP_Open_Raw_Device(ref rawDevice);
                    }
                    else
                    {
                        ptr = LibMtpApi.LIBMTP_Open_Raw_Device_Uncached(ref rawDevice);
                    }

                    if (ptr != IntPtr.Zero)
                    {
                        break;
                    }

                    tryOpenDeviceCount--;
                    if (tryOpenDeviceCount > 0)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            else
            {
                Loger.WriteLine("枚举设备，失败 id :" + deviceId, LogLevel.Info);
                foreach (LIBMTP_raw_device_struct temRawDevice in listRawDevice)
                {
                    Loger.WriteLine(string.Format("枚举设备，已经枚举到的设备 vendorId:{0} productId:{1} devnum:{2}", temRawDevice.device_entry.vendor_id, temRawDevice.device_entry.product_id, temRawDevice.devnum), LogLevel.Info);
                }
            }
            // The pointer refers to the library's own device struct; callers copy it with
            // PtrToStructure.
            return ptr;
        }


        /// <summary>
        /// 这里修改为获取或返回device缓存中存储的deviceid
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static Object GetDevice(string deviceId, int tryCount)
        {
            // This first check runs outside the lock, so an id that is already open returns at
            // once without waiting behind another thread's open, which can take several seconds of
            // retries.
            if (currentDevice.ContainsKey(deviceId))
            {
                //如果已经获取过了，证明已经有了，直接返回就可以了
                Loger.WriteLine("已经获取过了，直接返回", LogLevel.Info);
                return deviceId;
            }
            // Inside the lock the table is checked again, because another thread may have opened
            // the same id while this one waited.
            lock (device_sync)
            {
                //再判断一下，如果这个时候已经有了，马上返回
                if (currentDevice.ContainsKey(deviceId))
                {
                    Loger.WriteLine("线程等待完成操作，这次是进入后又发现已经有了,直接返回", LogLevel.Info);
                    return deviceId;
                }

                //如果里面有了，要先断连，再连接，直接连接会返回一个自定义类型的device，
                //特定的指针扔到库中区就搞不定了。这里不解释了，让库把失败的信息返回给上层信息的时候，可以判断该device已经过时了，已经和设备断连了
                if (currentUnSeletedDevice.ContainsKey(deviceId))
                {
                    // A device still held from GetTmpDevice is released and forgotten before the
                    // cached open, and a 2000 ms pause separates that release from the new
                    // enumeration.
                    LIBMTP_mtpdevice_struct mtpDevice = currentUnSeletedDevice[deviceId];
                    LibMtpApi.LIBMTP_Release_Device(ref mtpDevice);
                    currentUnSeletedDevice.Remove(deviceId);
                    System.Threading.Thread.Sleep(2000);
                }
                // Reopens the same id cached; only this cached copy is used by the storage, file
                // and playlist methods.
                IntPtr rawDevice = InnerGetDevice(deviceId, tryCount, true);
                if (rawDevice != IntPtr.Zero)
                {
                    LIBMTP_mtpdevice_struct mtpdevice = new LIBMTP_mtpdevice_struct();
                    mtpdevice = (LIBMTP_mtpdevice_struct)Marshal.PtrToStructure(rawDevice, typeof(LIBMTP_mtpdevice_struct));
                    Loger.WriteLine("open device sucess", LogLevel.Info);
                    // The struct is wrapped in an MtpDeviceHolder; later calls pass its Device
                    // member by ref straight from the dictionary entry.
                    currentDevice[deviceId] = new MtpDeviceHolder(mtpdevice);
                    return deviceId;
                }
                else
                {
                    Loger.WriteLine("未枚举到device，device id :" + deviceId, LogLevel.Info);
                }
            }
            // Null tells the caller that the device could not be enumerated or opened.
            return null;

        }

        /// <summary>
        /// 释放存储的实例，时间几乎不占
        /// </summary>
        /// <param name="deviceId"></param>
        public static void FreeMtpDevice(string deviceId)
        {
            Loger.WriteLine(string.Format("移除device：{0}中的设备实例", deviceId), LogLevel.Info);
            // Removing an id that is not in the table does nothing. Afterwards every lookup by
            // this id takes its not-found path until GetDevice opens it again.
            currentDevice.Remove(deviceId);
        }

        /// <summary>
        /// 关闭设备，当前不做任何操作
        /// </summary>
        /// <param name="device"></param>
        public static void CloseDevice(MtpDevice device)
        {
        }


        /// <summary>
        /// 返回根目录对象
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static MtpObject GetRootMtpObject(MtpDevice device)
        {
            // The root is a folder object with no parent, path "/" and an empty object id; it
            // exists only on the managed side, and GetStorageMtpObject makes the storage object
            // with it as parent.
            return (new MtpObject(device, null, "/", string.Empty, true));
        }

        /// <summary>
        /// 获取到存储空间的信息，主要存储空间和存储空间剩余，进入存储空间级别的对象，存储空间的信息现在放到了MtpDevice中
        /// </summary>
        /// <param name="rootObjct"></param>
        /// <returns></returns>
        public static MtpObject GetStorageMtpObject(MtpObject rootObjct)
        {
            // Returns null when the id is empty or the device is not in the open table.
            string deviceId = (string)rootObjct.MTPDevice.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    // Reads the storage record at the head of pStorage, so only the device's first
                    // storage is represented; its free space is also copied onto the device
                    // object.
                    LIBMTP_devicestorage_struct obj_temp = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(currentDevice[deviceId].Device.pStorage,
                        typeof(LIBMTP_devicestorage_struct));
                    rootObjct.MTPDevice.AvaiableSpace = obj_temp.FreeSpaceInBytes;

                    // The storage becomes a folder object whose object id is the storage id as
                    // signed int text; GetAllMtpObjectChildren reads that id back as the storage
                    // number.
                    return new MtpObject(rootObjct.MTPDevice, rootObjct, "Internal storage", ((int)obj_temp.id).ToString(), true);
                }
            }
            return null;
        }


        /// <summary>
        /// 遍历文件夹结构，把所有文件夹装载进列表
        /// </summary>
        /// <param name="mtp_object"></param>
        /// <param name="folder_object"></param>
        /// <param name="object_list"></param>
        private static void folderMTPObject(MtpObject mtp_object, LIBMTP_folder_struct folder_object,
            ref List<MtpObject> object_list)
        {
            // Builds one folder entry and then recurses. In the library's folder tree, pSibling
            // points to the next folder at the same level and pChild to the first folder inside
            // this one.
            string subPath = Marshal.PtrToStringAnsi(folder_object.pname);
            string strPath = mtp_object.FullPath;
            // A '/' is added only when the parent path lacks one: parent "/" and name "Music" give
            // "/Music", and a child "Rock" then gives "/Music/Rock".
            if (!strPath.EndsWith("/"))
            {
                strPath += "/";
            }

            strPath += subPath;

            // The object id is the folder id cast to int and printed, the signed-text form that
            // every id in this class uses.
            MtpObject childMtpObj = new MtpObject(mtp_object.MTPDevice, mtp_object, strPath, ((int)folder_object.folder_id).ToString(), true);
            // Each folder is added before its siblings and children, so a parent always comes
            // before its contents in the list.
            object_list.Add(childMtpObj);

            IntPtr childPtr = folder_object.pSibling;
            IntPtr parentPtr = folder_object.pChild;
            // The sibling is handled with the same parent, mtp_object, so it stays at this level.
            if (childPtr != IntPtr.Zero)
            {
                LIBMTP_folder_struct pFile = (LIBMTP_folder_struct)Marshal.PtrToStructure(childPtr, typeof(LIBMTP_folder_struct));
                folderMTPObject(mtp_object, pFile, ref object_list);
            }
            // The child is handled with childMtpObj as its parent, so its path extends this
            // folder's path.
            if (parentPtr != IntPtr.Zero)
            {
                LIBMTP_folder_struct pFile = (LIBMTP_folder_struct)Marshal.PtrToStructure(parentPtr, typeof(LIBMTP_folder_struct));
                folderMTPObject(childMtpObj, pFile, ref object_list);
            }
        }

        /// <summary>
        /// 从现有的list中选取指定ObjectID的对象
        /// </summary>
        /// <param name="ObjId"></param>
        /// <param name="object_list"></param>
        /// <returns></returns>
        private static MtpObject getMtpObjectById(uint ObjId, ref List<MtpObject> object_list)
        {
            uint objTemp = 0;
            foreach (MtpObject obj in object_list)
            {
                // Ids are stored as signed int text, so they are parsed as int and cast to uint:
                // id 2147483649 is stored as "-2147483647" and comes back as 2147483649 here. The
                // search is linear and returns the first entry with that id, or null.
                objTemp = (uint)int.Parse(obj.ObjectID);
                if (objTemp == ObjId)
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// 获取到play list的列表
        /// </summary>
        /// <param name="markit_device"></param>
        /// <returns></returns>
        private static List<uint> getPlaylist(ref LIBMTP_mtpdevice_struct markit_device)
        {
            // Collects only the playlist ids; an empty list comes back when the library returns a
            // null pointer.
            List<uint> playListId = new List<uint>();
            playListId.Clear();
            IntPtr playlist0_ptr = IntPtr.Zero;
            playlist0_ptr = LibMtpApi.LIBMTP_Get_Playlist_List(ref markit_device);
            if (IntPtr.Zero != playlist0_ptr)
            {
                LIBMTP_playlist_struct playlist0 = (LIBMTP_playlist_struct)Marshal.PtrToStructure(playlist0_ptr, typeof(LIBMTP_playlist_struct));
                // The walk stops at the first entry without a name or at the end of the chain,
                // whichever comes first.
                while (IntPtr.Zero != playlist0.pname)
                {
                    playListId.Add(playlist0.playlist_id);
                    if (playlist0.pNext != IntPtr.Zero)
                    {
                        playlist0 = (LIBMTP_playlist_struct)Marshal.PtrToStructure(playlist0.pNext, typeof(LIBMTP_playlist_struct));
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return playListId;
        }
        /// <summary>
        /// 是否是playlist
        /// </summary>
        /// <param name="playlist_list"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool isPlaylist(List<uint> playlist_list, uint value)
        {
            // A linear membership test; GetAllMtpObjectChildren calls it once per file, so the
            // cost grows with the number of files times the number of playlists.
            bool bIsIn = false;
            foreach (uint ele in playlist_list)
            {
                if (ele == value)
                {
                    bIsIn = true;
                    break;
                }
            }
            return bIsIn;
        }
        /// <summary>
        /// 获取到所有的文件，文件夹级别的信息，一次返回全部
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static List<MtpObject> GetAllMtpObjectChildren(MtpDevice device)
        {
            // Returns null when the id is empty or not opened. Otherwise it returns one flat list
            // with the folders and files of the storage that device.StorageMtpObject stands for,
            // each entry carrying its parent object.
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    //存放根目录下所有子目录和视频
                    List<MtpObject> object_list = new List<MtpObject>();
                    // device.StorageMtpObject must already be set, with the storage id as its
                    // ObjectID, before this runs.
                    uint storage = Convert.ToUInt32(device.StorageMtpObject.ObjectID);//根目录也是storage级别的，不存在Mtp的/,这里是存储空间级别的了
                    IntPtr intPtr_out = IntPtr.Zero;
                    // The folder tree is requested for that one storage; the call works on the
                    // cached struct held in the device's entry.
                    intPtr_out = LibMtpApi.LIBMTP_Get_Folder_List_For_Storage(ref currentDevice[deviceId].Device, storage);
                    if (IntPtr.Zero != intPtr_out)
                    {
                        LIBMTP_folder_struct folder_object = (LIBMTP_folder_struct)Marshal.PtrToStructure(intPtr_out, typeof(LIBMTP_folder_struct));
                        // The walk starts only when the first folder has a name; a storage without
                        // folders yields no folder entries, and its files go to its root.
                        if (folder_object.pname != IntPtr.Zero)
                        {
                            folderMTPObject(device.StorageMtpObject, folder_object, ref object_list);//遍历所有的元素，装载进object_list
                        }
                    }



                    // Playlist ids are fetched up front, so each file can be marked as a playlist
                    // by id as it is added.
                    List<uint> playlist_List = getPlaylist(ref currentDevice[deviceId].Device);
                    intPtr_out = IntPtr.Zero;
                    // Files are listed for the whole device, not per storage. Each file's path is
                    // built from the folder whose id matches parent_id, so the folder list must be
                    // loaded first. A file of this storage with no listed folder above it lies in
                    // its root; files of other storages, whose folders are not listed, are left out.
                    intPtr_out = LibMtpApi.LIBMTP_Get_Filelisting_With_Callback(ref currentDevice[deviceId].Device, null, IntPtr.Zero);//null代表全都要
                    if (IntPtr.Zero != intPtr_out)
                    {
                        LIBMTP_file_struct pFile = (LIBMTP_file_struct)Marshal.PtrToStructure(intPtr_out, typeof(LIBMTP_file_struct));
                        //下面是对device的文件进行遍历
                        while (pFile.pfilename != IntPtr.Zero)
                        {
                            string strFileName = Marshal.PtrToStringAnsi(pFile.pfilename);
                            MtpObject parent = getMtpObjectById(pFile.parent_id, ref object_list);
                            if (parent == null && pFile.storage_id == storage)
                            {
                                parent = device.StorageMtpObject;
                            }
                            if (parent != null)
                            {
                                string strPath = parent.FullPath;
                                if (!strPath.EndsWith("/"))
                                {
                                    strPath += "/";
                                }
                                strPath += strFileName;
                                // Files are created as non-folders with the signed-text item id,
                                // and the library's unsigned size is cast to long for FileSize.
                                MtpObject childMtpObj = new MtpObject(parent.MTPDevice, parent, strPath, ((int)pFile.item_id).ToString(), false);
                                childMtpObj.FileSize = (long)pFile.filesize;
                                //判断这个文件是普通文件，还是播放列表
                                if (isPlaylist(playlist_List, pFile.item_id))
                                {
                                    // A file whose id is among the playlist ids gets the playlist
                                    // type; any other file keeps the type MtpObject gives it by
                                    // default.
                                    childMtpObj.FileType = MtpObject.MTP_File_Type.MTP_playlist;
                                }
                                object_list.Add(childMtpObj);
                            }

                            //获取下一个元素
                            if (pFile.pNext != IntPtr.Zero)
                            {
                                // The next file record is copied from pNext; a record without a
                                // filename also ends the walk.
                                pFile = (LIBMTP_file_struct)Marshal.PtrToStructure(pFile.pNext, typeof(LIBMTP_file_struct));
                            }
                            else
                            {
                                break;
                            }
                        }
                    }




                    // Folders come first in the list, followed by files in the library's order.
                    return object_list;
                }
                else
                {
                    Loger.WriteLine(string.Format("device实例错误，里面没有该device{0}的实例数据", deviceId), LogLevel.Error);
                }
            }
            return null;
        }



        /// <summary>
        /// 不做任何操作，返回空列表
        /// </summary>
        /// <param name="mtp_object"></param>
        /// <returns></returns>
        public static List<MtpObject> GetMtpObjectChildren(MtpObject mtp_object)
        {
            // Always a new empty list; all children are produced in one go by
            // GetAllMtpObjectChildren.
            return new List<MtpObject>();
        }






        /// <summary>
        /// 获取到当前内存是否锁屏，主要获取到内存区域返回错误信息
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsLockScreen(MtpDevice device)
        {
            // A device whose pStorage pointer is null counts as locked, because the storage
            // methods read through that pointer; a device that is not in the open table counts as
            // not locked.
            bool bIsLock = false;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    if (IntPtr.Zero == currentDevice[deviceId].Device.pStorage)
                    {
                        bIsLock = true;//如果存储区域是空，为了保证代码中通过判断storage来异常判断，找到一个错误代码，返回锁屏
                        // The storage is requested again only so that the library's return code
                        // can be logged; bIsLock stays true whatever this call returns.
                        int errorCode = LibMtpApi.LIBMTP_Get_Storage(ref currentDevice[deviceId].Device, 1);
                        Loger.WriteLine(string.Format("获取到storage错误设备 id :{0} 原因：pStorage is null， error message ：{1}",
                            deviceId, errorCode), LogLevel.Error);
                    }
                }
            }
            else
            {
                // This log entry covers only an empty id; an id that is missing from the table
                // returns false without logging.
                Loger.WriteLine(string.Format("获取到storage错误设备 id :{0} 原因：currentDevice is null", deviceId), LogLevel.Error);
            }
            return bIsLock;
        }



        /// <summary>
        /// 获取到当前设备的serialnumber，当前不需要直接打开设备，一旦执行本条代码，一定是打开过设备了
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string DeviceSerialNumber(MtpDevice device)
        {
            // This getter and the next four share one pattern: look up the cached device and copy
            // the library's ANSI string, or return an empty string when the id is empty, the
            // device is not opened, or the library gives a null pointer.
            string serialNumber = string.Empty;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Serialnumber(ref currentDevice[deviceId].Device);
                    if (IntPtr.Zero != ptr)
                    {
                        serialNumber = Marshal.PtrToStringAnsi(ptr);
                    }

                }
            }
            return serialNumber;
        }


        /// <summary>
        /// 获取到当前设备的modelNumber，当前不需要直接打开设备，一旦执行本条代码，一定是打开过设备了
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string DeviceModel(MtpDevice device)
        {
            string modelNumber = string.Empty;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Modelname(ref currentDevice[deviceId].Device);
                    if (IntPtr.Zero != ptr)
                    {
                        modelNumber = Marshal.PtrToStringAnsi(ptr);
                    }
                }
            }
            return modelNumber;
        }


        /// <summary>
        /// 获取到当前设备的固件版本，当前不需要直接打开设备，一旦执行本条代码，一定是打开过设备了
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string DeviceFirmwareVer(MtpDevice device)
        {
            // The firmware text comes from the library's device version call.
            string firmwareVer = string.Empty;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Deviceversion(ref currentDevice[deviceId].Device);
                    if (IntPtr.Zero != ptr)
                    {
                        firmwareVer = Marshal.PtrToStringAnsi(ptr);
                    }
                }
            }
            return firmwareVer;
        }


        /// <summary>
        /// 获取到当前设备的生产商，当前不需要直接打开设备，一旦执行本条代码，一定是打开过设备了
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string DeviceManufacturer(MtpDevice device)
        {
            string manufacturerStr = string.Empty;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Manufacturername(ref currentDevice[deviceId].Device);
                    if (IntPtr.Zero != ptr)
                    {
                        manufacturerStr = Marshal.PtrToStringAnsi(ptr);
                    }
                }
            }
            return manufacturerStr;
        }

        /// <summary>
        /// 获取到当前设备的friendlyname，当前不需要直接打开设备，一旦执行本条代码，一定是打开过设备了
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string DeviceFriendlyName(MtpDevice device)
        {
            string friendlyNameStr = string.Empty;
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr ptr = IntPtr.Zero;
                    ptr = LibMtpApi.LIBMTP_Get_Friendlyname(ref currentDevice[deviceId].Device);
                    if (IntPtr.Zero != ptr)
                    {
                        friendlyNameStr = Marshal.PtrToStringAnsi(ptr);
                    }
                }
            }
            return friendlyNameStr;
        }


        /// <summary>
        /// 获取到存储区域内部的总空间
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static ulong GetStorageToTalSpace(MtpDevice device)
        {
            // Returns 0 both when the device looks locked and when it is not opened, so these
            // cases cannot be told apart from a storage that reports 0.
            ulong storage_toatl_space = 0L;
            // The lock check runs first because the read below dereferences pStorage, and
            // IsLockScreen has just confirmed that pointer is not null.
            if (MethodAdape.IsLockScreen(device))
            {
                return storage_toatl_space;
            }
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    // Only the first storage record's capacity is read.
                    LIBMTP_devicestorage_struct obj_temp = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(currentDevice[deviceId].Device.pStorage,
                        typeof(LIBMTP_devicestorage_struct));
                    storage_toatl_space = obj_temp.MaxCapacity;
                }
            }
            return storage_toatl_space;
        }


        /// <summary>
        /// 获取到存储区域内部的可用空间
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static ulong GetStorageAvaiableSpace(MtpDevice device)
        {
            ulong storage_avaiable_space = 0L;
            // Same guard and same first record as GetStorageToTalSpace. This reads the library's
            // record, not MTPDevice.AvaiableSpace, which FileUploader lowers after each upload.
            if (MethodAdape.IsLockScreen(device))
            {
                return storage_avaiable_space;
            }
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    LIBMTP_devicestorage_struct obj_temp = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(currentDevice[deviceId].Device.pStorage,
                        typeof(LIBMTP_devicestorage_struct));
                    storage_avaiable_space = obj_temp.FreeSpaceInBytes;
                }
            }
            return storage_avaiable_space;
        }

        /// <summary>
        /// 获取到指定路径所对应的MtpObject对象, 默认此时已经有了所有的信息
        /// </summary>
        /// <param name="device"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static MtpObject GetMtpObjByPath(MtpDevice device, string fullPath)
        {
            // Scans the list that device.GetAllChildren returns. The path must match exactly, with
            // the '/' separators built by folderMTPObject, and the first match wins.
            List<MtpObject> objList = device.GetAllChildren();
            foreach (MtpObject obj in objList)
            {
                // string.Compare without options is case-sensitive, so "/music" does not find
                // "/Music".
                if (string.Compare(obj.FullPath, fullPath) == 0)
                {
                    return obj;
                }
            }
            return null;
        }



        /// <summary>
        /// 只是提供mtpobject对象的创建，不加到列表中，交给业务逻辑程序来做添加，用智能指针管理对象
        /// </summary>
        /// <param name="device"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static MtpObject CreateMtpFolder(MtpDevice device, string fullPath)
        {
            // Device paths keep '/', which GetDirectoryName turns into '\' on Windows.
            string parentPath = Path.GetDirectoryName(fullPath).Replace(Path.DirectorySeparatorChar, '/');
            // For "/Music/Rock" the parent path is "/Music" and the new folder's name is "Rock".
            // The parent must already be in the device's list; otherwise rootObj is null and
            // reading its ObjectID throws.
            string currentPath = Path.GetFileName(fullPath);
            MtpObject rootObj = GetMtpObjByPath(device, parentPath);
            string deviceId = (string)device.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    // The folder is created under the parent's id with 0 passed as storage; a
                    // nonzero return is the new folder's id, and 0 means nothing was created.
                    uint ret = LibMtpApi.LIBMTP_Create_Folder(ref currentDevice[deviceId].Device, currentPath, (uint)int.Parse(rootObj.ObjectID), 0);
                    if (ret > 0)
                    {
                        // The new entry keeps the caller's full path and is both added to the
                        // device with AddChild and returned.
                        MtpObject newObj = new MtpObject(rootObj.MTPDevice, rootObj, fullPath, ((int)ret).ToString(), true);
                        device.AddChild(newObj);
                        return newObj;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// 删除指定文件夹，目前未实现，直接返回false
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <returns></returns>
        public static bool DelMtpFolder(MtpObject object_mtp)
        {
            // Always false; nothing is deleted on the device.
            return false;
        }



        /// <summary>
        /// 判断这个文件是否是需要转换格式的，主要那些不支持wav格式的设备
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns></returns>
        private static bool needConvertMultimedia(string fileFullPath)
        {
            // Only ".wav" is in the list, and the compare ignores case, so "Track.WAV" matches
            // while "track.mp3" or a name without an extension does not.
            List<string> formats = new List<string>();
            formats.AddRange(new string[] { ".wav" });//后续如果要增加格式，直接在这里扩展
            bool bConvert = false;
            string tmpPostFix = Path.GetExtension(fileFullPath);
            foreach (string format in formats)//循环一下，级格式就都涵盖了
            {
                if (string.Compare(tmpPostFix, format, true) == 0)
                {
                    bConvert = true;
                    break;
                }
            }
            return bConvert;
        }
        /// <summary>
        /// 调用ffmpeg转换格式
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="srcTransArgment"></param>
        /// <returns></returns>
        private static string convertMultimedia(string fileFullPath, string srcTransArgment)
        {
            // Runs the given program with the given arguments and returns the text it wrote to
            // standard error; standard output is not captured.
            Process p = new Process();                    // 创建一个进程用来执行FFMPEG命令
            p.EnableRaisingEvents = false;                // 设置此进程不会触发Exited事件
            // 为该进程设置相应的参数
            p.StartInfo.FileName = fileFullPath;
            p.StartInfo.Arguments = srcTransArgment;
            // Redirecting standard error requires UseShellExecute false. The error stream is read
            // to its end before WaitForExit, so the child cannot block on a full pipe while this
            // thread waits for it.
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.UseShellExecute = false;

            //启动进程，进行转换
            p.Start();
            //读取错误流
            string errorOutput = p.StandardError.ReadToEnd();
            //输出日志
            Console.WriteLine("返回:" + errorOutput ?? "");

            //ffmpg进程执行完毕前，一直等待
            p.WaitForExit();
            // Close frees the process handle once the exit has been waited for.
            p.Close();

            return errorOutput;
        }
        /// <summary>
        /// 把设备上的文件读到临时文件中，返回该文件的流，流关闭后临时文件自动删除
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <returns></returns>
        public static Stream ReadFileToStream(MtpObject object_mtp)
        {
            // Returns null when the device is not opened or the download fails; otherwise it
            // returns a stream over a fresh temp copy of the file.
            string deviceId = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    string strOutPath = object_mtp.Name;
                    // A new GUID names each temp copy and the original extension is kept, so
                    // "song.mp3" becomes <temp><guid>.mp3 and parallel reads never share a file.
                    string strTargetPath = tempPath + Guid.NewGuid().ToString() + Path.GetExtension(strOutPath);  //防止并发时候，文件覆写
                    // The signed-text object id is turned back into the uint the library expects.
                    uint obj_id = (uint)int.Parse(object_mtp.ObjectID);
                    // The file is copied to disk in one blocking call with no progress callback; a
                    // return of 0 means success.
                    int nRet = LibMtpApi.LIBMTP_Get_File_To_File(ref currentDevice[deviceId].Device, obj_id,
                        strTargetPath, null, IntPtr.Zero);
                    AutoDelFileStream fs = null;
                    if (0 == nRet)
                    {
                        // The file is opened only after a successful copy; the caller owns the
                        // returned stream and disposes it when done.
                        fs = new AutoDelFileStream(strTargetPath, FileMode.Open);
                    }
                    return fs;
                }
            }
            return null;
        }


        /// <summary>
        /// 把流写入设备，wav等格式先校验媒体信息，校验失败则不写入
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <param name="task"></param>
        /// <param name="sourceStream"></param>
        /// <param name="objid"></param>
        /// <returns></returns>
        public static bool WriteMtpFile(MtpObject object_mtp, AsyncTask task, Stream sourceStream, out string objid)//objid 要透传出去，还可能作为基类的内容
        {
            // objid starts empty, so the result can be derived from it on every path.
            objid = string.Empty;
            string deviceId = (string)(object_mtp.MTPDevice.Device);
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    // Only WAV names take this check; other formats go straight to the upload.
                    if (needConvertMultimedia(object_mtp.Name))
                    {
                        IRemoteMediaInfo remoteMediaInfo = null;
                        // The media info service reads the source stream through a COM stream
                        // wrapper named after the object's file name.
                        remoteMediaInfo = RemoteMediaInfoHelper.CreateInstance();
                        ComStreamSource keySourceTag = new ComStreamSource(sourceStream, object_mtp.Name);
                        IMediaFileInfo fileInfo = remoteMediaInfo.GetMediaInfo(object_mtp.Name, keySourceTag);
                        // If no media information can be read, the file is rejected before
                        // anything is sent.
                        if (null == fileInfo)
                        {
                            Loger.WriteLine("获取媒体信息失败" + object_mtp.Name, LogLevel.Info);
                            return false;
                        }
                        // The probe may have read from the stream, so it is rewound to the start;
                        // this path therefore needs a seekable stream.
                        sourceStream.Seek(0L, SeekOrigin.Begin);
                    }
                    // The upload needs the object's Parent to be set and the device to be in the
                    // open table; objid receives the new item id text, or stays empty on failure.
                    FileUploader uploader = new FileUploader(deviceId, object_mtp, sourceStream);
                    objid = uploader.Upload(task);
                }
            }


            // Success is judged only by getting back a non-empty object id.
            return !string.IsNullOrEmpty(objid);
        }

        /// <summary>
        /// 删除指定文件，目前未实现，直接返回false
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <returns></returns>
        public static bool DelMtpFile(MtpObject object_mtp)
        {
            return false;
        }

        /// <summary>
        /// 获取到某个mtp文件的大小
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <returns></returns>
        public static long GetMtpFileSize(MtpObject object_mtp)
        {
            //新库中还没有此方法
            return 0L;
        }


        /// <summary>
        /// Creates the playlist object_mtp names (in its parent folder) on the device with the tracks,
        /// given by their object ids; newId is the new playlist's object id. (MtpPlayList.)
        /// </summary>
        public static bool CreatePlaylist(MtpObject object_mtp, List<string> tracks, out string newId)
        {
            // newId stays null unless creation succeeds; it then holds the library-assigned
            // playlist id as signed int text, the same form as ObjectID.
            newId = null;
            uint playlistId;
            bool created = WritePlaylist(object_mtp, tracks, true, out playlistId);
            if (created)
            {
                newId = ((int)playlistId).ToString();
            }
            return created;
        }

        /// <summary>
        /// Replaces the tracks of the playlist object_mtp on the device.
        /// </summary>
        public static bool UpdatePlaylist(MtpObject object_mtp, List<string> tracks)
        {
            // The playlist to replace is chosen by object_mtp.ObjectID, and the id handed back is
            // ignored.
            uint playlistId;
            return WritePlaylist(object_mtp, tracks, false, out playlistId);
        }

        /// <summary>
        /// Shared by create and update. It builds a native playlist record from the object and the
        /// track ids, sends it, and frees the unmanaged memory it allocated, even when a track id
        /// fails to parse.
        /// </summary>
        private static bool WritePlaylist(MtpObject object_mtp, List<string> tracks, bool create, out uint playlistId)
        {
            playlistId = 0;
            string deviceId = (string)(object_mtp.MTPDevice.Device);
            // An empty id or an unopened device gives false before any memory is allocated.
            if (string.IsNullOrEmpty(deviceId) || !currentDevice.ContainsKey(deviceId))
            {
                return false;
            }
            LIBMTP_playlist_struct playlist = new LIBMTP_playlist_struct();
            if (!create)
            {
                // On create the id stays 0 and the library assigns one; on update the existing id
                // selects the playlist whose tracks are replaced.
                playlist.playlist_id = (uint)int.Parse(object_mtp.ObjectID);
            }
            // A playlist object without a parent gets parent id 0.
            playlist.parent_id = object_mtp.Parent != null ? (uint)int.Parse(object_mtp.Parent.ObjectID) : 0;
            // The name is copied as ANSI text into unmanaged memory, which is freed in finally.
            playlist.pname = Marshal.StringToHGlobalAnsi(object_mtp.Name);
            playlist.no_tracks = (uint)tracks.Count;
            // Track ids are 32-bit, 4 bytes each, so 3 tracks take 12 bytes at offsets 0, 4 and 8.
            // At least 4 bytes are allocated so an empty list still gets a valid block, while
            // no_tracks stays 0.
            playlist.pTracks = Marshal.AllocHGlobal(Math.Max(tracks.Count, 1) * 4);
            try
            {
                for (int i = 0; i < tracks.Count; i++)
                {
                    // Each track must be signed int text, as ObjectID holds; a bad value throws
                    // here, and finally still frees both blocks.
                    Marshal.WriteInt32(playlist.pTracks, i * 4, int.Parse(tracks[i]));
                }
                // The record is passed by ref so the library can write back into it, such as the
                // playlist_id read on the next line.
                int ret = create
                    ? LibMtpApi.LIBMTP_Create_New_Playlist(ref currentDevice[deviceId].Device, ref playlist)
                    : LibMtpApi.LIBMTP_Update_Playlist(ref currentDevice[deviceId].Device, ref playlist);
                playlistId = playlist.playlist_id;
                // Only a return of 0 counts as success.
                return ret == 0;
            }
            finally
            {
                // Both blocks are freed as soon as the call returns, so neither pointer is valid
                // afterwards.
                Marshal.FreeHGlobal(playlist.pname);
                Marshal.FreeHGlobal(playlist.pTracks);
            }
        }

        /// <summary>
        /// 加载每个list文件中包含的具体的音乐文件列表
        /// </summary>
        /// <param name="object_mtp"></param>
        /// <returns></returns>
        public static List<string> ReadPlaylistFile(MtpObject object_mtp)
        {
            // Returns the playlist's track ids as signed int text, in the order the device gives
            // them; the list is empty when the device is not opened or the playlist cannot be
            // read.
            List<string> plalist = new List<string>();
            plalist.Clear();
            string deviceId = (string)(object_mtp.MTPDevice.Device);
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (currentDevice.ContainsKey(deviceId))
                {
                    IntPtr mptlist_ptr = IntPtr.Zero;
                    uint obj_Id = (uint)int.Parse(object_mtp.ObjectID);
                    // Fetches one playlist by its object id; the returned record is copied, and
                    // its track array is read from native memory.
                    mptlist_ptr = LibMtpApi.LIBMTP_Get_Playlist(ref currentDevice[deviceId].Device, obj_Id);
                    if (IntPtr.Zero != mptlist_ptr)
                    {
                        LIBMTP_playlist_struct obj_temp = (LIBMTP_playlist_struct)Marshal.PtrToStructure(mptlist_ptr, typeof(LIBMTP_playlist_struct));
                        int temp_event_id = 0;
                        for (int i = 0; i < obj_temp.no_tracks; i++)
                        {
                            // Each track id is a 32-bit value 4 bytes after the previous one and
                            // is printed signed, the same form ObjectID uses, so it can be matched
                            // against object ids directly.
                            temp_event_id = Marshal.ReadInt32(obj_temp.pTracks, i * 4);
                            plalist.Add(temp_event_id.ToString());
                        }
                    }
                }
            }
            return plalist;
        }


        /// <summary>
        /// 根据文件扩展名得到对应的文件类型
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private static LIBMTP_filetype_t GetFormatBySourceFormat(string strPath)
        {
            // Maps a file name's extension to a libmtp file type: "Song.MP3" gives ".MP3", then
            // "MP3" without the dot, then "mp3", which selects the MP3 type.
            string source_format = System.IO.Path.GetExtension(strPath);
            // A name without an extension is UNKNOWN; for the others, the first matching branch
            // below wins.
            if (string.IsNullOrEmpty(source_format))
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_UNKNOWN;
            }
            source_format = source_format.Substring(1); //去点

            // ToLower follows the current culture, and the compares below are exact matches on the
            // lowered text.
            source_format = source_format.ToLower();//转为小写
            if (string.Compare(source_format, "wav") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WAV;
            }
            else if (string.Compare(source_format, "mp3") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_MP3;
            }
            else if (string.Compare(source_format, "wma") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WMA;
            }
            else if (string.Compare(source_format, "ogg") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_OGG;
            }
            else if (string.Compare(source_format, "mp4") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_MP4;
            }
            else if (string.Compare(source_format, "wmv") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WMV;
            }
            else if (string.Compare(source_format, "avi") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_AVI;
            }
            else if (string.Compare(source_format, "mpeg") == 0 || string.Compare(source_format, "mpg") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_MPEG;
            }
            else if (string.Compare(source_format, "asf") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_ASF;
            }
            else if (string.Compare(source_format, "mov") == 0 || string.Compare(source_format, "qt") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_QT;
            }
            else if (string.Compare(source_format, "wma") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WMA;
            }
            else if (string.Compare(source_format, "jpeg") == 0
                || string.Compare(source_format, "jpg") == 0 || string.Compare(source_format, "jpe") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_JPEG;
            }
            else if (string.Compare(source_format, "jfif") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_JFIF;
            }
            else if (string.Compare(source_format, "tif") == 0
                || string.Compare(source_format, "tiff") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_TIFF;
            }
            else if (string.Compare(source_format, "bmp") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_BMP;
            }
            else if (string.Compare(source_format, "gif") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_GIF;
            }
            else if (string.Compare(source_format, "pic") == 0
                || string.Compare(source_format, "pict") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_PICT;
            }
            else if (string.Compare(source_format, "png") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_PNG;
            }
            else if (string.Compare(source_format, "wmf") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WINDOWSIMAGEFORMAT;
            }
            else if (string.Compare(source_format, "vcs") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_VCALENDAR2;
            }
            else if (string.Compare(source_format, "bin") == 0
                || string.Compare(source_format, "dll") == 0
                || string.Compare(source_format, "scr") == 0
                || string.Compare(source_format, "com") == 0
                || string.Compare(source_format, "exe") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_WINEXEC;
            }
            else if (string.Compare(source_format, "aac") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_AAC;
            }
            else if (string.Compare(source_format, "mp2") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_MP2;
            }
            else if (string.Compare(source_format, "flac") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_FLAC;
            }
            else if (string.Compare(source_format, "m4a") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_M4A;
            }
            else if (string.Compare(source_format, "doc") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_DOC;
            }
            else if (string.Compare(source_format, "xml") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_XML;
            }
            else if (string.Compare(source_format, "xls") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_XLS;
            }
            else if (string.Compare(source_format, "ppt") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_PPT;
            }
            else if (string.Compare(source_format, "mht") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_MHT;
            }
            else if (string.Compare(source_format, "jp2") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_JP2;
            }
            else if (string.Compare(source_format, "jpx") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_JPX;
            }
            else if (string.Compare(source_format, "bin") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_FIRMWARE;
            }
            else if (string.Compare(source_format, "vcf") == 0)
            {
                return LIBMTP_filetype_t.LIBMTP_FILETYPE_VCARD3;
            }
            // Any extension not listed ends here; Upload still sends the file, with the unknown
            // type.
            return LIBMTP_filetype_t.LIBMTP_FILETYPE_UNKNOWN;
        }


        /// <summary>
        /// 通过流的形式把文件写入设备
        /// </summary>
        private class FileUploader
        {
            /// <summary>
            /// Holds one upload: the open device id, the target object, the source stream and the
            /// callbacks the library invokes during the send. currentProgress is never reset, so an
            /// instance serves a single Upload call.
            /// </summary>
            string deviceId;
            MtpObject object_mtp;
            Stream sourceStream;

            /// <summary>
            /// The delegates are kept in fields for the object's lifetime, so the garbage collector
            /// cannot reclaim them while native code still calls through them.
            /// </summary>
            LIBMTP_DataGetFunc _DataGetFunc;
            LIBMTP_progressfunc_t _LibProgress;
            /// <summary>
            /// Staging buffer between the managed stream and the library's buffer: 128 * 128 =
            /// 16384 bytes, which caps each chunk handed over.
            /// </summary>
            byte[] content_type;
            AsyncTask _task;
            /// <summary>
            /// 创建一个写入通道，必须使用流的形式进行传送
            /// </summary>
            /// <param name="deviceId"></param>
            /// <param name="object_mtp"></param>
            /// <param name="fileStream"></param>
            public FileUploader(string deviceId, MtpObject object_mtp, Stream fileStream)
            {
                this.deviceId = deviceId;
                this.object_mtp = object_mtp;
                this.sourceStream = fileStream;
                // Each callback is created once per uploader and bound to this instance, so it
                // reads this uploader's stream and task.
                _DataGetFunc = new LIBMTP_DataGetFunc(DataGetFunc);
                _LibProgress = new LIBMTP_progressfunc_t(LibProgress);
                content_type = new byte[128 * 128];

            }

            /// <summary>
            /// Last percent reported; starting at -1 lets the first call be reported, even at 0%.
            /// </summary>
            int currentProgress = -1;
            /// <summary>
            /// 传输进度回调，返回1表示取消
            /// </summary>
            /// <param name="transferred"></param>
            /// <param name="total"></param>
            /// <param name="user_data"></param>
            private int LibProgress(Int64 transferred, Int64 total, IntPtr user_data)
            {
                // Without a task no progress is reported and the transfer is never cancelled from
                // here.
                int cancel = 0;
                if (null != _task)
                {
                    if (total > 0)
                    {
                        // Integer percent: 512 of 2048 bytes gives 25. The multiplication by 100
                        // is done in 64-bit, and a total of 0 skips the division.
                        int percent = (int)(transferred * 100 / total);
                        // Only increases are passed on, so the task hears each percent at most
                        // once.
                        if (percent > currentProgress)
                        {
                            currentProgress = percent;
                            _task.OnProgress(percent);
                        }
                    }

                    // Returning 1 asks the library to stop the transfer.
                    if (_task.IsCancelled)
                    {
                        cancel = 1;
                    }
                }
                return cancel;

            }


            /// <summary>
            /// 数据读取回调，从源流中读取数据拷贝给库
            /// </summary>
            /// <param name="user_data"></param>
            /// <param name="priv"></param>
            /// <param name="wantlen"></param>
            /// <param name="data"></param>
            /// <param name="gotLength"></param>
            private Int16 DataGetFunc(IntPtr user_data, IntPtr priv, Int32 wantlen, IntPtr data, out Int32 gotLength)
            {
                // A request larger than the staging buffer is cut down: if 65536 bytes are wanted,
                // at most 16384 are read in this call.
                wantlen = Math.Min(content_type.Length, wantlen);
                // gotLength is the number of bytes actually read, which may be fewer than asked,
                // and 0 at the end of the stream.
                gotLength = sourceStream.Read(content_type, 0, wantlen);

                if (gotLength > 0)
                {
                    // Only the bytes read are copied into the library's buffer, and nothing is
                    // copied on a zero read.
                    Marshal.Copy(content_type, 0, data, gotLength);
                }
                return (Int16)(gotLength < 0 ? 1 : 0);
            }

            /// <summary>
            /// Sends the whole stream as one file into object_mtp's parent folder and returns the
            /// new item id as signed int text, or an empty string on failure.
            /// </summary>
            public string Upload(AsyncTask task)
            {
                _task = task;
                string ret = string.Empty;
                //获取文件名
                string file_path = object_mtp.Name;
                Console.WriteLine("正在写入的文件信息：" + object_mtp.Name);

                LIBMTP_file_struct fileData = new LIBMTP_file_struct();
                // The size comes from sourceStream.Length, so the stream must report a length, and
                // that many bytes are expected from its current position.
                fileData.filesize = (ulong)sourceStream.Length;
                // The file name goes to the library as ANSI text in unmanaged memory, freed after
                // the send.
                fileData.pfilename = Marshal.StringToHGlobalAnsi(file_path);
                fileData.filetype = GetFormatBySourceFormat(file_path);//数据格式转换
                // object_mtp.Parent must be set; its signed-text id is turned back into the id of
                // the folder the file goes into.
                fileData.parent_id = (uint)int.Parse(object_mtp.Parent.ObjectID);
                fileData.storage_id = 0;//这个不能给root_storage
                fileData.modificationdate = 0;
                // Blocks until the transfer ends; data is pulled through _DataGetFunc and progress
                // is pushed through _LibProgress.
                int nRet = LibMtpApi.LIBMTP_Send_File_From_Handler(ref currentDevice[deviceId].Device, _DataGetFunc, IntPtr.Zero, ref fileData, _LibProgress, IntPtr.Zero);



                if (nRet != 0)
                {
                    // On failure the library's error stack is cleared and the thread waits 5000 ms
                    // before the empty id is returned.
                    LibMtpApi.LIBMTP_Clear_Errorstack(ref currentDevice[deviceId].Device);
                    Console.WriteLine("写入失败1111：" + nRet.ToString() + object_mtp.Name);
                    System.Threading.Thread.Sleep(5000);
                }
                else
                {
                    //发送成功后，为了增加批量发送时候文件写入成功后的数据一致性，修改可用空间统计
                    object_mtp.MTPDevice.AvaiableSpace -= fileData.filesize;

                    // item_id is read from the record the library filled in during the send.
                    ret = ((int)(fileData.item_id)).ToString();
                    // The object is added to the device only after a successful send.
                    object_mtp.MTPDevice.AddChild(object_mtp);//必须保存，不然刷新空间的测试会不过
                }
                // The unmanaged file name is freed on both the success and the failure path.
                Marshal.FreeHGlobal(fileData.pfilename);

                return ret;
            }
        }

    }
}
