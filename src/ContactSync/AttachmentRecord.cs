/*
 * Plain record that FileAttachmentParser fills from one attachment record.
 */
namespace ContactSync {
    class AttachmentRecord {
        public string Path { get; set; }
        public long Size { get; set; }
        public string PathType { get; set; }
        public string LocalPath { get; set; }
    }
}
