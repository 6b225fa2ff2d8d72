/*
 * Declares two disposable session contracts that expose IsOpen and counts: one returns playlists,
 * albums and asset records, some filtered by folder or album, and the other returns threads,
 * messages, attachments and file names. IIntIdItem adds a settable integer Id to the data item
 * interfaces.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

using Syromex.IOSDatabase.SMS;

namespace App.Contacts
{
    internal interface IDeviceSession : IDisposable
    {
        bool IsOpen { get; }

        int CountItems();

        IList<MediaFolder.Playlist2> GetPlaylists();

        IList<AlbumSource.Album> GetAlbums();

        IList<MediaItem.MediaRecord> GetAssetsInFolder(MediaFolder folder);

        IList<FavoriteItem.ItemRecord> GetAssetsInAlbum(AlbumSource album);

        MediaItem.MediaRecord GetItemById(Guid itemGuid);
    }

    internal interface IIntIdItem : IDataItem, IIntIdKeyDataItem
    {
        int Id { get; set; }
    }

    internal interface IMessageSession : IDisposable
    {
        bool IsOpen { get; }

        int CountThreads();

        IList<IOSThreadRecord> GetThreads();

        IList<IOSSmsRecord> GetMessages();

        IList<IOSSmsRecord> GetMessages(SmsThread thread);

        IList<IOSAttachmentRecord> GetAttachments(ThreadRef thread, string directory);

        IList<string> GetFileNames();
    }
}
