using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Fields hold only what was assigned. fileName, extension and fileSize are not filled from
    /// path, so they can disagree with it.
    /// </summary>
    public class BaseAttachmentRecord : DataRecord
    {
        //
        // 摘要:
        //     记录Id。
        public int id;
        //
        // 摘要:
        //     媒体文件的相对路径。
        public string path;
        //
        // 摘要:
        //     媒体文件名。
        public string fileName;
        //
        // 摘要:
        //     媒体文件的扩展名。
        public string extension;
        //
        // 摘要:
        //     媒体文件关联的 MIME 类型。
        public string mimeType;
        //
        // 摘要:
        //     媒体文件包含的文本内容。可以提供对文档进行搜索。
        public string text;
        //
        // 摘要:
        //     媒体文件的创建时间。
        public DateTime createTime;
        //
        // 摘要:
        //     媒体文件的最后修改时间。
        public DateTime modifiedTime;
        //
        // 摘要:
        //     媒体文件的大小。
        public long fileSize;
        //
        // 摘要:
        //     获取彩信附件类型。
        public MediaType mediaType;
    }
}
