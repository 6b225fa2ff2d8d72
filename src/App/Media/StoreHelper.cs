/*
 * Static helpers that locate the file store service and use it on media paths and streams.
 */
using System;

namespace App.Media {
    static class StoreHelper {

        public static IFileStore ResolveStore() {
            // The as cast gives null when the service is missing or of another type.
            IFileStore store = ServiceProvider.GetService(typeof(IFileStore)) as IFileStore;            
            return store;
        }

        /// <summary>
        /// FilePath must not be null; the path gets the prefix unless it already starts with it,
        /// and a zero return code counts as success.
        /// </summary>
        public static bool FileExists(IFileStore store, MediaMetaInfo info) {
            string path = string.Empty;
            if (info.FilePath.StartsWith(StringTable.ReadString(2256))) {
                path = info.FilePath;
            } else {
                path = StringTable.ReadString(2256);
                path += info.FilePath; 
            }
            return store.Open(path) == 0;
        }

        public static bool DirectoryExists(IFileStore store, MediaMetaInfo info) {
            string path = string.Empty;
            if (info.FilePath.StartsWith(StringTable.ReadString(2256))) {
                path = info.FilePath;
            } else {
                path = StringTable.ReadString(2256);
                path += info.FilePath; 
            }
            return store.Create(path) == 0;
        }

        /// <summary>
        /// Reads the whole store content into one buffer of the reported size; an empty file or a
        /// non-zero return code gives false.
        /// </summary>
        public static bool WriteFileToStream(IFileStore store, System.IO.Stream output) {
            long size = 0;
            bool ok = store.GetSize(out size) == 0;
            if (!ok) {
                return false;
            }
            byte[] buffer = new byte[size];
            ok = store.Read(buffer, size) == 0;
            if (!ok) {
                return false;
            }
            if (buffer.Length != 0) {
                output.Write(buffer, 0, (int)size);
                return true;
            }
            return false;
        }
    }
}
