/*
 * Declares playlists and their items. A playlist has a kind, smart, folder and shuffle flags, a
 * parent id, a play order, added and modified times, raw smart-rule bytes and its item list. Each
 * item points at media by id and has its own order and checked state. The playlist list and each
 * item also take part in mobile sync.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ZALRELIN.Device
{
    public enum PlaylistKind
    {
        Normal = 0,
        /// <summary>
        /// Has the same value 0 as Normal, so the two are one kind. Comparisons can't tell them
        /// apart, and turning 0 into a name may give either.
        /// </summary>
        Customer = 0,
        Smart = 1,
        /// <summary>The device's library playlist, which holds every track.</summary>
        Master = 2,
    }

    public interface IPlaylist : IBaseFolder
    {
        PlaylistKind Kind { get; }
        bool IsSmart { get; }
        bool IsFolder { get; }
        bool Shuffled { get; }
        bool ShuffleItems { get; }
        object ParentId { get; }
        int PlayOrder { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        byte[] SmartCriteria { get; } 
        byte[] SmartInfo { get; }       
        IPlaylistItems Items { get; }
        bool IsAppleMusic { get; }
    }

    public interface IPlaylistItem : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        object MediaId { get; }
        int Order { get; set; }
        bool Checked { get; set; }
        IPlayableMedia Media { get; set; }
    }

    public interface IPlaylistItems : ICollection
    {
        IPlaylistItem Add(object mediaId);
        IPlaylistItem FindById(object id);
        bool Contains(IPlaylistItem value);
        void Clear();
        bool Remove(IPlaylistItem value);
        void RemoveAt(int index);
        bool RemoveById(object id);
        IPlaylistItem this[int index] { get; }
    }

    public interface IPlaylists : ICollection, IMobileListSync
    {
        IPlaylist Add(string name);
        IPlaylist Find(object id);
        bool Contains(IPlaylist value);
        void Clear();
        bool Remove(IPlaylist value);
        void RemoveAt(int index);
        IPlaylist this[int index] { get; }
    }

    public interface IPlaylistManager
    {
        IPlaylists Playlists { get; }
    }
}
