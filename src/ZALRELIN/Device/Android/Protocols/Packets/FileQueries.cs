/*
 * Query packets for the device's file protocol, each serialized into an IQ request. FileQuery
 * carries an action and a path and is the base for the single-file operations: send, receive,
 * cancel, rename, create and MD5. Each of these fixes its own action and adds fields such as
 * length, port, newname or isdir. Paged listing and search pass a page size to the IQQuery base.
 * BindPortQuery and UpdateUIdQurey are not FileQuery subclasses and set the namespace directly;
 * BindPortQuery switches between FileNSV2 and FileNS by stream mode.
 */
using ZALRELIN.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region 文件系统查询数据包
	/// <summary>
	/// 文件
	/// </summary>
	public class FileQuery : IQQuery
	{
		#region 常量
		public const string NameSpaceFile="file";
		#endregion

        #region 字段
		//操作
		public FileAction action;
		//文件地址
		public string path;
		//是否拥有子目录
		[DefaultValue(0)]
		public int haschild;
		/// <summary>
		/// option is omitted from the XML while it is none, and haschild likewise while it is 0.
		/// </summary>
		[DefaultValue(FileSearchOption.none)]
        public FileSearchOption option;
        #endregion

        #region 构造函数
		//文件
		public FileQuery(FileAction action,string path):base(FileNS)
		{
			ns = FileNS;
			this.action = action;
			this.path = path;
		}

        /// <summary>
        /// 带分页功能的文件操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="pageSize"></param>
        /// <param name="path"></param>
        /// <param name="hasChild"></param>
        public FileQuery(FileAction action, int pageSize, string path, bool hasChild, FileSearchOption option)
            : base(FileNS, pageSize)
        {
            this.action = action;
            this.path = path;
            // The protocol uses an int flag: true gives haschild=1, false gives 0, which is then
            // left out by its default value.
            this.haschild = hasChild ? 1 : 0;
            this.option = option;
        }
        #endregion
    }

    public class FileSearchQuery : IQQuery
    {
        #region 常量
        public const string NameSpaceFile = "file";
        #endregion

        #region 字段
        //操作
        public FileAction action;
        //文件地址
        public string path;
        //搜索关键字
        public string searchvalue;
        #endregion

        #region 构造函数
        //文件
        public FileSearchQuery(FileAction action, string path,string key)
            : base(FileNS)
        {
            ns = FileNS;
            this.action = action;
            this.path = path;
            this.searchvalue = key;
        }

        /// <summary>
        /// 带分页功能的文件操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="pageSize"></param>
        /// <param name="path"></param>
        public FileSearchQuery(FileAction action, int pageSize, string path,string key)
            : base(FileNS, pageSize)
        {
            this.action = action;
            this.path = path;
            // Search has no haschild or option fields; the keyword is sent as searchvalue next to
            // the path.
            this.searchvalue = key;
        }
        #endregion
    }
	/// <summary>
	/// 发送文件
	/// </summary>
	public class SendFileQuery : FileQuery
	{
		#region 字段
		public long length;
		public int port;
		#endregion
		
		#region 构造
		/// <summary>
		/// Adds length and port to a write-action query.
		/// </summary>
		public SendFileQuery(string path,long length,int port):base(FileAction.write,path)
		{
			this.length = length;
			this.port = port;
		}
        #endregion
	}
    public class CancelSendQuery : FileQuery
    {
        #region 字段
        public TransferWay operation;
        public long length;
        #endregion

        #region 构造
        /// <summary>
        /// Uses terminate with operation write for the sending side; length is written as given,
        /// and FileRequests.CancelSend passes 0.
        /// </summary>
        public CancelSendQuery(string path, long length)
            : base(FileAction.terminate, path)
        {
            this.operation = TransferWay.write;
            this.length = length;
        }
        #endregion
    }

    /// <summary>
    /// 取消接收
    /// </summary>
    public class CancelReceiveQuery : FileQuery
    {
        #region 字段
        public TransferWay operation;
        #endregion

        #region 构造
        public CancelReceiveQuery(string path)
            : base(FileAction.terminate, path)
        {
            // operation read marks the receiving side; the action is the same terminate as
            // CancelSendQuery, so operation is what distinguishes them.
            operation = TransferWay.read;
        }
        #endregion

    }

	/// <summary>
	/// 重命名
	/// </summary>
	public class RenameFileQuery:FileQuery
	{
		#region 字段
		public string newname;
		#endregion
		
		#region 构造
		/// <summary>
		/// The rename action keeps the source in path and the new name in newname.
		/// </summary>
		public RenameFileQuery(string path,string newname):base(FileAction.rename,path)
		{
			this.newname = newname;
		}
        #endregion
	}

    public class CopyFileQuery : IQQuery
    {
        #region 常量
        public const string NameSpaceFile = "file";
        #endregion

        #region 字段
        public FileAction action;
        [XmlElement("file")]
        public FileNode file;
        #endregion

        #region 构造
        /// <summary>
        /// Uses the parameterless base constructor and sets ns itself; file is a struct field, so
        /// srcpath and destpath can be assigned without creating it first.
        /// </summary>
        public CopyFileQuery(FileAction action, string srcPath, string destPath)
        {
            ns = FileNS;
            this.action = action;
            this.file.srcpath = srcPath;
            this.file.destpath = destPath;
        }
        #endregion

        /// <summary>
        /// Serialized as a file element holding srcpath and destpath children.
        /// </summary>
        public struct FileNode
        {
            public string srcpath;
            public string destpath;
        }
    }

    /// <summary>
    /// 计算文件MD5
    /// </summary>
    public class QueryFileMd5Query : FileQuery
    {
        /// <summary>
        /// Only the md5 action and the path are sent; there are no extra fields.
        /// </summary>
        public QueryFileMd5Query(string path)
            : base(FileAction.md5, path)
        { }

    }
	/// <summary>
	/// 创建文件或目录
	/// </summary>
	public class CreateFileQuery:FileQuery
	{
		#region 字段
		public bool isdir;
		#endregion
		
		#region 构造
		public CreateFileQuery(string path,bool isdir):base(FileAction.create,path)
		{
			this.isdir = isdir;
		}

        /// <summary>
        /// Lets the caller choose the action while keeping the isdir flag; the other constructor
        /// always uses create.
        /// </summary>
        public CreateFileQuery(FileAction action, string path, bool isdir)
            : base(action, path)
        {
            this.isdir = isdir;
        }
        #endregion
	}

	/// <summary>
	/// 接收文件
	/// </summary>
	public class ReceiveFileQuery:FileQuery
	{
		#region 字段
		//设备上为该数据绑定的端口
		public int port;
		#endregion
		
		#region 构造
		public ReceiveFileQuery(string path, int port) : base(FileAction.read, path)
		{
            //由Windows客户端产生端口
            this.port = port;
		}
        #endregion
	}
    #endregion

    #region 媒体系统查询数据包
    /// <summary>
    /// 绑定端口
    /// </summary>
    public class BindPortQuery : IQQuery
    {
        #region 字段
        public FileAction action;
        public int port;
        #endregion

        #region 构造
        /// <summary>
        /// newStreamMode true gives the FileNSV2 namespace and false gives FileNS; the action is
        /// always bind.
        /// </summary>
        public BindPortQuery(int port, bool newStreamMode)
        {
            if (newStreamMode == true)
            {
                ns = FileNSV2;
            }
            else
            {
                ns = FileNS;
            }
            this.action = FileAction.bind;
            this.port = port;
        }

        /// <summary>
        /// Same namespace rule, with the caller supplying the action, such as bindmms or unbind
        /// from FileRequests.
        /// </summary>
        public BindPortQuery(int port, FileAction action, bool newStreamMode)
        {
            if (newStreamMode == true)
            {
                ns = FileNSV2;
            }
            else
            {
                ns = FileNS;
            }
            this.action = action;
            this.port = port;
        }
        #endregion
    }

    /// <summary>
    /// 绑定端口
    /// </summary>
    public class BindPortResponse : IQResponse
    {
        #region 字段
        /// <summary>
        /// Port value read back from the device's reply.
        /// </summary>
        public int port;
        #endregion

        #region 构造
        public BindPortResponse() : base() { }
        #endregion
    }

    /// <summary>
    /// 更新虚拟路径ID
    /// </summary>
    public class UpdateUIdQurey : IQQuery
    {
        public const string NameSpaceFile = "file";

        public FileAction action;
        public int uid;
        public string path;
        /// <summary>
        /// Always sends the updateid action together with the uid and the path.
        /// </summary>
        public UpdateUIdQurey(int uid, string path)
            : base(FileNS)
        {
            ns = FileNS;
            action = FileAction.updateid;
            this.path = path;
            this.uid = uid;
        }
    }


    #endregion
}
