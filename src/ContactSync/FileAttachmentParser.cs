/*
 * Parses one binary attachment record into an AttachmentRecord after the base class has read the
 * record header. The body is a run of chunks: path, size, type text and file data. File bytes
 * found in the buffer are written to a fresh folder under the transfer cache, and the record keeps
 * that local path. The method returns the buffer position where parsing stopped, which becomes the
 * next record's start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ContactSync {
    class FileAttachmentParser<TRecord> : ContactReaderBase<TRecord>
        where TRecord : class {
        /// <summary>
        /// Replaced with a new instance on every ParseRecord call; Record returns the latest one,
        /// or null before the first call.
        /// </summary>
        AttachmentRecord mmsRecord;

        public FileAttachmentParser(string name) : base(name) {
        }
        public override int ParseRecord(byte[] buffer, int position) {
            try {


                position = base.ParseRecord(buffer, position);

                // id counts bytes of the record already accounted for, starting at 7; the loop
                // runs until it reaches RecordLength.
                int id = 7;
                int chunkSize;
                long size = 0;
                mmsRecord = new AttachmentRecord();
                while (id < RecordLength) {
                    // Each chunk is a 16-bit length, a one-byte type and then the payload.
                    chunkSize = BitConverter.ToInt16(buffer, position);
                    position += 2;
                    byte type = buffer[position];
                    position++;
                    switch (type) {
                        case 0x01: // 路径
                            mmsRecord.Path = Encoding.UTF8.GetString(buffer, position, chunkSize).Trim(new char[] { '\0' });
                            break;
                        case 0x03: // 长度
                            mmsRecord.Size = BitConverter.ToInt32(buffer, position);
                            break;
                        case 0x05: // 类别
                            mmsRecord.PathType = Encoding.UTF8.GetString(buffer, position, chunkSize);
                            break;
                        case 0x07: // 文件
                            // A sized type 7 chunk carries the 64-bit file length. A type 7 chunk
                            // with length -1 is followed by the raw bytes, using the length saved
                            // from the earlier chunk; with no earlier chunk, size stays 0 and an
                            // empty file is written.
                            if (chunkSize == -1) {
                                if (size < 0 || size > buffer.Length - position)
                                    return position;
                                if (!string.IsNullOrEmpty(mmsRecord.Path)) {
                                    // Each attachment gets its own GUID-named folder, so
                                    // same-named files from different records don't overwrite each
                                    // other.
                                    string destPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.TransferCachePath, StringResources.Get(1946), Guid.NewGuid().ToString().Replace(StringResources.Get(1975), String.Empty));
                                    if (!Directory.Exists(destPath))
                                        Directory.CreateDirectory(destPath);
                                    destPath = System.IO.Path.Combine(destPath, System.IO.Path.GetFileName(mmsRecord.Path));
                                    if (File.Exists(destPath))
                                        File.Delete(destPath);
                                    using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.ReadWrite)) {
                                        byte[] data = new byte[size];
                                        Array.Copy(buffer, position, data, 0, data.Length);
                                        fs.Write(data, 0, data.Length);
                                        // Size is replaced with the count actually written,
                                        // overriding any type 3 value.
                                        mmsRecord.Size = size;
                                        mmsRecord.LocalPath = destPath;
                                    }
                                }
                            } else {
                                size = BitConverter.ToInt64(buffer, position);
                            }
                            break;
                        default:
                            break;
                    }
                    // Skip example: with RecordLength 100, id 40 at a -1 chunk and size 50, id
                    // becomes 93, position moves by 50 + 7 = 57 to the record's end, and id is set
                    // to 100 to end the loop.
                    if (chunkSize > 0) {
                        id += 3 + chunkSize;
                        position += chunkSize;
                    } else if (type == 0x07) {
                        id += 3 + (int)size;
                        position += (int)size + RecordLength - id;
                        id = RecordLength;
                    }
                }           
                return position;
            } catch (Exception ex) {
                // The error is traced and the position reached so far is returned, leaving the
                // record partly filled.
                Trace.WriteLine(StringResources.Get(1680) + ex.Message);
                return position;
            }
        }
        internal override TRecord Record
        {
            get
            {
                // Null when TRecord isn't compatible with AttachmentRecord.
                return mmsRecord as TRecord;
            }
        }
    }
}
