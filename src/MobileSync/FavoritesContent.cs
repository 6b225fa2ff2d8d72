/*
 * Describes music folders that point to media by Id: each MusicFolder lists FolderMediaEntry rows
 * pairing a folder Id with a media Id, and MusicFolderList wraps the folders.
 */
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    class FolderMediaEntry : DataRecord
    {
        public long Id;
        public long FolderId;
        public long MediaId;
    }

    class MusicFolderList
    {
        public MusicFolder[] Folders;
    }

    class MusicFolder : MediaFolder2
    {
        public long Id;
        public long DefaultFolderId;        
        public long CoverMediaId;

        public FavoriteSubClass SubClass;

        public FolderMediaEntry[] Items;
    }
}
