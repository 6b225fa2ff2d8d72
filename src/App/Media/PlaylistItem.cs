/*
 * Describes one playlist entry. Identity, path, title, dates, flags and image bytes are fixed by
 * the constructor and exposed read-only, while playback state (shuffle, repeat, order, index,
 * pause, start and end positions) stays writable afterwards. The playback values are held in
 * public fields that the matching properties only wrap, so a write through either route is seen by
 * the other.
 */
using System;

namespace App.Media
{
     internal class PlaylistItem : IPlaylistInfo
     {
          #region Private members

          private long pid;
          private string path;
          private string title; 
          private DateTime dateAdded;
          private bool isRepeating;
          private bool isCompressed;
          private bool isLocked;
          /// <summary>
          /// The constructor keeps the caller's arrays by reference, and Artwork and Thumbnail
          /// return them as is. Changes to their bytes by any holder are visible everywhere, and
          /// null is stored unchanged.
          /// </summary>
          private byte[] artwork;
          private byte[] thumbnail;
          private ItemAction playlist;
          private DateTime dateModified;
          /// <summary>
          /// The constructor does not set these, so both positions start at 0 until assigned.
          /// Nothing checks that the start comes before the end.
          /// </summary>
          private long positionStart;
          private long positionEnd;
          #endregion

          /// <summary>
          /// Public backing fields for the playback properties below. The constructor never sets
          /// them, so they start as false or 0.
          /// </summary>
          public bool ShuffledState;
          public bool RepeatState;
          public int PlayOrderValue;
          public bool ShuffleItemsState;
          public int PlayIndexValue;
          public bool PausedState;

          /// <summary>
          /// Each argument is stored without validation. Note that the parameter order puts
          /// isLocked before isCompressed, so swapping two bool arguments at a call site still
          /// compiles.
          /// </summary>
          public PlaylistItem(long pid, string path, string title, DateTime dateAdded, 
               DateTime dateModified, bool isRepeating, bool isLocked, bool isCompressed, byte[] artwork, byte[] thumbnail, ItemAction playlist)
          {
               this.pid = pid;
               this.path = path;
               this.title = title;
               this.dateAdded = dateAdded;
               this.dateModified = dateModified;
               this.isRepeating = isRepeating;
               this.isCompressed = isCompressed;
               this.isLocked = isLocked;
               this.artwork = artwork;
               this.playlist = playlist;
               this.thumbnail = thumbnail;
          }

          /// <summary>
          /// Returns the pid given to the constructor. There is no setter, so the id cannot change
          /// after creation.
          /// </summary>
          public long Id 
          { 
               get { return pid; } 
          }

          public string Path 
          { 
               get { return path; } 
          }
     
          public string Title 
          { 
               get { return title; } 
          }
          
          public DateTime DateAdded 
          {
               get { return dateAdded; } 
          }
          
          public DateTime DateModified 
          {
               get { return dateModified ; } 
          }
     
          public bool IsRepeating 
          { 
               get { return isRepeating; } 
          }
     
          public bool IsCompressed 
          { 
               get { return isCompressed; } 
          }
     
          public byte[] Artwork 
          { 
               get { return artwork; } 
          }

          public byte[] Thumbnail 
          { 
               get { return thumbnail; } 
          }
     
          public ItemAction Playlist 
          { 
               get { return playlist; } 
          }

          public bool IsLocked 
          { 
               get { return isLocked; } 
          }

          public bool Shuffled
          {
               get { return ShuffledState; }
               set { ShuffledState = value; }
          }

          public bool Repeat
          {
               get { return RepeatState; }
               set { RepeatState = value; }
          }

          /// <summary>
          /// PlayOrder and PlayIndex are independent integers with no range check. Either may be
          /// set to any value, including negative ones.
          /// </summary>
          public int PlayOrder
          {
               get { return PlayOrderValue; }
               set { PlayOrderValue = value; }
          }

          public bool ShuffleItems
          {
               get { return ShuffleItemsState; }
               set { ShuffleItemsState = value; }
          }

          public int PlayIndex
          {
               get { return PlayIndexValue; }
               set { PlayIndexValue = value; }
          }

          public bool Paused
          {
               get { return PausedState; }
               set { PausedState = value; }
          }

          public long PositionStart
          {
               get { return positionStart; }
               set { positionStart = value; }
          }

          public long PositionEnd
          {
               get { return positionEnd; }
               set { positionEnd = value; }
          }
     }
}
