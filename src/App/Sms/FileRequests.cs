/*
 * Static helpers that turn each file operation on the device into one request packet sent through
 * a DeviceSession. The operations covered are file and folder operations, transfer, cancel,
 * listing, search, thumbnail and port binding. Each method builds a query object that carries the
 * action and its arguments. It then sends that query as a get request (MD5, receive, properties,
 * listing, search, thumbnail) or a set request (all others), and returns the IIQAsyncResult from
 * SendAsync without waiting. Results come back only through the supplied callbacks. Listing and
 * search also register a page callback, a completion callback and a user token. No state is kept
 * between calls.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
	internal static class FileRequests
	{
        /// <summary>
        /// 计算文件MD5
        /// </summary>
        /// <param name="session"></param>
        /// <param name="path">设备上的文件路径</param>
        /// <param name="registeredClientCallback">用来处理结果的回调</param>
        public static IIQAsyncResult QueryFileMd5(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {
            // Sends the md5 action for the path as a get request and passes null as the last
            // SendAsync argument, as the other single-response helpers here do.
            return session.SendAsync(IQPacketType.get,
                new QueryFileMd5Query(path), registeredClientCallback, null);
        }
        /// <summary>
        /// 修改虚拟路径ID
        /// </summary>
        /// <param name="session"></param>
        /// <param name="uid"></param>
        /// <param name="path"></param>
        /// <param name="registeredClientCallback"></param>
        /// <returns></returns>
        public static IIQAsyncResult UpdateUid(DeviceSession session, int uid, string path, IQResponseEventHandler registeredClientCallback)
        {
            // Sends the updateid action with the new uid and the path as a set request;
            // UpdateUIdQurey builds its own namespace rather than deriving from FileQuery.
            return session.SendAsync(IQPacketType.set, new UpdateUIdQurey(uid, path), registeredClientCallback, null);
        }
        /// <summary>
		/// 创建新文件
		/// </summary>
		/// <param name="session"></param>
		/// <param name="path">设备上的路径</param>
		/// <param name="isDirectory">如果为文件夹为true，否则为false</param>
		/// <param name="registeredClientCallback">用来处理结果的回调</param>
		public static IIQAsyncResult CreateFile(DeviceSession session, string path, bool isDirectory, IQResponseEventHandler registeredClientCallback)
		{
            // isDirectory is sent as the isdir field, so one create action covers both files and
            // folders; CreateDirectory is this same query with isdir fixed to true.
            return session.SendAsync(IQPacketType.set, new CreateFileQuery(path, isDirectory), registeredClientCallback, null);
		}
        /// <summary>
        /// 发送文件：电脑-->>设备
        /// </summary>
        /// <param name="session"></param>
        /// <param name="path"></param>
        /// <param name="length"></param>
        /// <param name="port"></param>
        /// <param name="registeredClientCallback"></param>
        /// <returns></returns>
        public static IIQAsyncResult SendFile(DeviceSession session, string path, long length, int port, IQResponseEventHandler registeredClientCallback)
        {
            // SendFileQuery adds the length and the port to a write-action query, so the transfer
            // port travels inside the request itself.
            return session.SendAsync(IQPacketType.set, new SendFileQuery(path, length, port), registeredClientCallback, null);
        }
        /// <summary>
        /// Stops a PC-to-device transfer with the terminate action and operation write; the length
        /// sent is always 0, whatever was already transferred.
        /// </summary>
        public static IIQAsyncResult CancelSend(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {
            return session.SendAsync(IQPacketType.set, new CancelSendQuery(path, 0), registeredClientCallback, null);
        }
        /// <summary>
        /// 接收文件：设备-->>电脑
        /// </summary>
        /// <param name="session"></param>
        /// <param name="path"></param>
        /// <param name="port"></param>
        /// <param name="registeredClientCallback"></param>
        /// <returns></returns>
        public static IIQAsyncResult ReceiveFile(DeviceSession session, string path, int port, IQResponseEventHandler registeredClientCallback)
        {
            // Unlike SendFile this is a get request, and it carries only the read action, the path
            // and the port, with no length.
            return session.SendAsync(IQPacketType.get, new ReceiveFileQuery(path, port), registeredClientCallback, null);
        }

        /// <summary>
        /// Uses the same terminate action as CancelSend, but with operation read and no length
        /// field; the operation value is the only thing that tells the two cancels apart.
        /// </summary>
        public static IIQAsyncResult CancelReceive(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {
            return session.SendAsync(IQPacketType.set, new CancelReceiveQuery(path), registeredClientCallback, null);
        }

        public static IIQAsyncResult RequestFileReceive(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {
            // Sends the receivefile action with only a path as a set request; ReceiveFile, by
            // contrast, uses get, the read action and a port.
            return session.SendAsync(IQPacketType.set,
                new FileQuery(FileAction.receivefile, path), registeredClientCallback, null);
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="session"></param>
        /// <param name="path">设备上的文件路径</param>
        /// <param name="registeredClientCallback">用来处理结果的回调</param>
        public static IIQAsyncResult DeleteFile(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {
            // A plain FileQuery with the del action; the path-only shape is shared with properties
            // and receivefile.
            return session.SendAsync(IQPacketType.set,
                new FileQuery(FileAction.del, path), registeredClientCallback, null);
        }
		/// <summary>
		/// 重命名
		/// </summary>
		/// <param name="session"></param>
		/// <param name="path">设备上的文件的路径</param>
		/// <param name="newName">新文件名</param>
		/// <param name="registeredClientCallback">用来处理结果的回调</param>
        public static IIQAsyncResult RenameFile(DeviceSession session, string path, string newName, IQResponseEventHandler registeredClientCallback)
		{			
            // The original path stays in path and the new name travels separately in newname.
            return session.SendAsync(IQPacketType.set,
                new RenameFileQuery(path, newName), registeredClientCallback, null);
		}
		/// <summary>
		/// 读取文件或文件夹的属性
		/// </summary>
		/// <param name="session"></param>
		/// <param name="path">设备上的文件或文件夹的路径</param>
		/// <param name="registeredClientCallback">用来处理的回调</param>
        public static IIQAsyncResult GetFileProperties(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback)
        {       
            // Reads properties with the prop action as a get request, again with only the path.
            return session.SendAsync(IQPacketType.get,
                new FileQuery(FileAction.prop, path), registeredClientCallback, null);
        }

        /// <summary>
        /// 在设备上创建文件夹
        /// </summary>
        /// <param name="session"></param>
        /// <param name="path">设备上的文件夹路径</param>
        /// <param name="registeredClientCallback">用来处理的回调</param>
        public static IIQAsyncResult CreateDirectory(DeviceSession session, string path, IQResponseEventHandler registeredClientCallback, SyncCompletedHandler completedCallback, object userTokenObj)
        {
            // Same create query as CreateFile with isdir true, but this overload forwards a
            // completion callback and a user token to SendAsync instead of null.
            return session.SendAsync(IQPacketType.set, new CreateFileQuery(path, true), registeredClientCallback, completedCallback, userTokenObj);
        }

        public static IIQAsyncResult ListDirectory(DeviceSession session, int pageSize, string path, FileSearchOption option, bool recursive,
            IQResponseEventHandler registeredClientCallback, SyncPageReadHandler pageCallback,
            SyncCompletedHandler completedCallback, object userTokenObj)
        {
            // Builds the IQPacket itself so it can use the SendAsync overload with a page
            // callback. pageSize goes to the query base, and recursive becomes the haschild flag,
            // e.g. true gives haschild=1.
            return session.SendAsync(
                new IQPacket(IQPacketType.get, 
                    new FileQuery(FileAction.dir, pageSize, path, recursive, option)), 
                registeredClientCallback, pageCallback, completedCallback, userTokenObj);
        }

        public static IIQAsyncResult SearchFiles(DeviceSession session, int pageSize, string path, string keyWord,
           IQResponseEventHandler registeredClientCallback, SyncPageReadHandler pageCallback,
           SyncCompletedHandler completedCallback, object userTokenObj)
        {
            // Same paged send path as ListDirectory, but with the search action and the keyword in
            // searchvalue; there is no recursion flag or search option.
            return session.SendAsync(
                new IQPacket(IQPacketType.get,
                    new FileSearchQuery(FileAction.search, pageSize, path, keyWord)),
                registeredClientCallback, pageCallback, completedCallback, userTokenObj);
        }

        public static IIQAsyncResult GetMediaThumbnail(DeviceSession session, int pageSize, string path, ThumbnailType type, int width, int height,
            int thumbtime, IQResponseEventHandler completedCallback, object userTokenObj)
        {
            // Uses the short SendAsync form, so completedCallback here is the response handler and
            // userTokenObj fills the slot the other single-response calls leave null; the query
            // constructor takes thumbtime before type, width and height.
            return session.SendAsync(IQPacketType.get, 
                new MediaThumbnailQuery(pageSize, path, thumbtime, type, width, height), completedCallback, userTokenObj);
        }
        /// <summary>
        /// 与设备进行端口绑定
        /// </summary>
        /// <param name="session"></param>
        /// <param name="port"></param>
        /// <param name="registeredClientCallback"></param>
        /// <returns></returns>
        public static IIQAsyncResult BindPort(DeviceSession session, int port, bool newStreamMode, IQResponseEventHandler registeredClientCallback)
        {
            // newStreamMode selects FileNSV2 instead of FileNS as the namespace, and the
            // two-argument BindPortQuery constructor fixes the action to bind.
            return session.SendAsync(IQPacketType.set, new BindPortQuery(port, newStreamMode), registeredClientCallback, null);
        }

        public static IIQAsyncResult BindMms(DeviceSession session, int port, bool newStreamMode, IQResponseEventHandler registeredClientCallback)
        {
            // Same packet as BindPort except that the action is bindmms.
            return session.SendAsync(IQPacketType.set, new BindPortQuery(port, FileAction.bindmms, newStreamMode), registeredClientCallback, null);
        }

        public static IIQAsyncResult UnbindPort(DeviceSession session, int port, bool newStreamMode, IQResponseEventHandler registeredClientCallback)
        {
            // Uses the unbind action; newStreamMode picks the namespace exactly as in BindPort.
            return session.SendAsync(IQPacketType.set, new BindPortQuery(port, FileAction.unbind, newStreamMode), registeredClientCallback, null);        
        }

    }
}
