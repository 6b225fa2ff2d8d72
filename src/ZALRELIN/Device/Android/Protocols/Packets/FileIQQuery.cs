/*
 * File-transfer requests: FileStreamQuery carries mode, action, port, path and length under one
 * namespace, and MMSFileStreamQuery adds a media id. Three constructors derive the action from the
 * mode. The fourth takes the action directly and leaves fileMode at its default.
 * MMSFileStreamQuery builds on that fourth constructor, and MediaThumbnailQuery builds on the
 * first.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using App.Sms;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class FileStreamQuery : IQQuery
    {
        internal const string filestreamns = "filestream";
        /// <summary>
        /// Android端文件传输模式（Receive 接收文件，Send 发送文件）
        /// </summary>
        public FileStreamMode fileMode;
        /// <summary>
        /// 文件动作
        /// </summary>
        public FileAction action;
        /// <summary>
        /// Windows端的传输端口
        /// </summary>
        [DefaultValue(0)]
        public int port;
        /// <summary>
        /// 文件路径
        /// </summary>
        public string path;
        /// <summary>
        /// 文件大小
        /// </summary>
        [DefaultValue(0)]
        public long length;
        /// <summary>
        /// The only constructor that sets mode, path, port and length together.
        /// </summary>
        public FileStreamQuery(string path, FileStreamMode fileMode, int port, long length)
            : base(EmbeddedStrings.DecodeString(6641))
        {
            // For example, FileStreamMode.create yields FileAction.create. A mode outside these
            // three cases skips the switch and leaves action at its enum default.
            switch (fileMode)
            { 
                case FileStreamMode.read:
                    action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    action = FileAction.write;
                    break;
            }
            this.fileMode = fileMode;
            this.path = path;
            this.port = port;
            this.length = length;
        }
        /// <summary>
        /// Same as the first constructor but without a port, so port stays 0.
        /// </summary>
        public FileStreamQuery(string path, FileStreamMode fileMode, long length)
            : base(EmbeddedStrings.DecodeString(6641))
        {
            switch (fileMode)
            {
                case FileStreamMode.read:
                    action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    action = FileAction.write;
                    break;
            }
            this.path = path;
            this.length = length;
            this.fileMode = fileMode;
        }
        /// <summary>
        /// Sets only the mode and the action; path stays null, and port and length stay 0.
        /// </summary>
        public FileStreamQuery(FileStreamMode fileMode) : base(EmbeddedStrings.DecodeString(6641))
        {
            switch (fileMode)
            {
                case FileStreamMode.read:
                    action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    action = FileAction.write;
                    break;
            }
            this.fileMode = fileMode;
        }
        /// <summary>
        /// Skips the mode mapping, so actions with no matching mode, such as thumbnail or remove,
        /// can be sent; fileMode keeps its default.
        /// </summary>
        public FileStreamQuery(string path, FileAction fileAction, int port, long length) : base(EmbeddedStrings.DecodeString(6641))
        {
            this.action = fileAction;
            this.path = path;
            this.port = port;
            this.length = length;
        }
    }

    /// <summary>
    /// Identifies the file by media id instead of by path: both constructors pass a null path and
    /// port 0 to the action-based base constructor.
    /// </summary>
    public class MMSFileStreamQuery : FileStreamQuery
    {
        public int mediaid;

        public MMSFileStreamQuery(int mediaId, FileAction fileAction)
            : base(null, fileAction, 0, 0)
        {
            this.mediaid = mediaId;
        }

        /// <summary>
        /// Argument order differs from the other constructor, with the media id last and a length
        /// passed through.
        /// </summary>
        public MMSFileStreamQuery(FileAction fileAction, long length, int mediaId)
            : base(null, fileAction, 0, length)
        {
            this.mediaid = mediaId;
        }
    }
    #endregion
}
