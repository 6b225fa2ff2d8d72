/*
 * Holds the metadata of one media track as a mutable record: numeric, date and flag values live in
 * private fields behind plain get/set properties, while text tags such as Name, Album and Artist
 * live in a keyed PropertyDictionary. The text getters read through GetPropertyOrEmpty, so an
 * absent tag comes back as an empty string rather than an exception, and each text setter writes
 * into the same store that Properties exposes. No property validates, converts or cross-checks its
 * value, so values that look related, such as MediaType and MediaKind or Location and FilePath,
 * change independently. No call order is required, and unset values keep their type defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace App.Media
{
     internal class MediaMetaInfo : IMediaMetaInfo, IBaseMetaInfo
     {
          #region Private members

          /// <summary>
          /// Every field starts at its type default until a setter runs: 0 for numbers, false for
          /// flags, null for strings and syncSource, DateTime.MinValue for dates and an empty Size
          /// for artworkSize.
          /// </summary>
          private long persistentId;
          private DateTime dateReleased;
          private DateTime datePurchased;
          private Int32 rating;
          private Int32 season;
          private Int32 year;
          private double albumGain;
          /// <summary>
          /// Shared backing store for all string tags. Properties hands out this same object, not a
          /// copy, so adding or removing a tag through it changes what Name, Album and the other
          /// text getters return. Because it is protected, subclasses read and write it directly.
          /// </summary>
          protected PropertyDictionary PropertyStore = new PropertyDictionary();
          /// <summary>
          /// Kept apart from mediaKind: MediaType is an enum and MediaKind an Int32, and setting
          /// one leaves the other untouched.
          /// </summary>
          private FileMediaKind mediaType;
          private AccessFlags format;
          private DateTime dateAdded;
          private DateTime dateModified;
          private Int64 fileSize;
          private Size artworkSize;
          private Int32 playCountUser;
          private Int32 playCountRecent;
          private Int32 sampleRate;
          private Int32 bitrate;
          private Int32 bpm;
          private Int32 trackNumber;
          private Int32 trackCount;
          private Int32 discNumber;
          private Int32 discCount;
          private Int32 episodeNumber;
          private Int32 skipCountUser;
          private Int32 skipCountRecent;
          private Int32 volume;
          private DateTime lastPlayDate;
          private DateTime lastSkipDate;
          private Int32 mediaKind;
          private Int32 albumRating;
          private Int32 skipWhenShuffling;
          private Int32 rememberPlaybackPosition;
          /// <summary>
          /// Reference to another instance, null by default. Source stores and returns it as is, so
          /// changes made through either reference are seen by both holders.
          /// </summary>
          private MediaMetaInfo syncSource;
          private bool isProtected;
          private bool compilation;
          /// <summary>
          /// location and filePath are plain fields, not entries in PropertyStore, so they never
          /// appear when the tags are enumerated through Properties.
          /// </summary>
          private string location;
          private string filePath;
          #endregion

          /// <summary>
          /// The track's persistent id, stored as given with no conversion or range check.
          /// </summary>
          public Int64 PersistentId { get { return persistentId; } set { persistentId = value; } }

          public DateTime ReleasedDate { get { return dateReleased; } set { dateReleased = value; } }
     
          public DateTime PurchasedDate { get { return datePurchased; } set { datePurchased = value; } }
     
          public Int32 Rating { get { return rating; } set { rating = value; } }
     
          public Int32 Season { get { return season; } set { season = value; } }
     
          public Int32 Year { get { return year; } set { year = value; } }

          public double Gain { get { return albumGain; } set { albumGain = value; } }

          public IMediaPropertyDictionary Properties { get { return PropertyStore;} }

          public FileMediaKind MediaType
          {
               get { return mediaType; }
               set { mediaType = value; }
          }

          public AccessFlags Format
          {
               get { return format; }
               set { format = value; }
          }

          public DateTime DateAdded
          {
               get { return dateAdded; }
               set { dateAdded = value; }
          }

          public DateTime DateModified
          {
               get { return dateModified; }
               set { dateModified = value; }
          }

          public Int64 FileSize2
          {
               get { return fileSize; }
               set { fileSize = value; }
          }

          public Size ArtworkSize2
          {
               get { return artworkSize; }
               set { artworkSize = value; }
          }

          /// <summary>
          /// The getter returns string.Empty when no Name tag exists, and the setter overwrites any
          /// earlier value. Storing null is accepted, and a later read then returns null, because
          /// GetPropertyOrEmpty substitutes the empty string only when the key is missing, not when
          /// its value is null.
          /// </summary>
          public string Name
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Name); }
               set { PropertyStore[MediaPropertyKind.Name] = value; }
          }

          public string Description
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Description); }
               set { PropertyStore[MediaPropertyKind.Description] = value; }
          }

          /// <summary>
          /// Same pattern as Name, keyed by MediaPropertyKind.Grouping.
          /// </summary>
          public string Grouping2
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Grouping); }
               set { PropertyStore[MediaPropertyKind.Grouping] = value; }
          }

          public string Composer
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Composer); }
               set { PropertyStore[MediaPropertyKind.Composer] = value; }
          }

          public string ShowName
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.ShowName); }
               set { PropertyStore[MediaPropertyKind.ShowName] = value; }
          }

          public string Album
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Album); }
               set { PropertyStore[MediaPropertyKind.Album] = value; }
          }

          public string Artist
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Artist); }
               set { PropertyStore[MediaPropertyKind.Artist] = value; }
          }

          public string AlbumArtist
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.AlbumArtist); }
               set { PropertyStore[MediaPropertyKind.AlbumArtist] = value; }
          }

          public string Genre
          {
               get { return PropertyStore.GetPropertyOrEmpty(MediaPropertyKind.Genre); }
               set { PropertyStore[MediaPropertyKind.Genre] = value; }
          }

          /// <summary>
          /// The user and recent play counts are separate fields, so changing one does not touch
          /// the other. The setters accept any Int32, including negative values.
          /// </summary>
          public Int32 PlayCountUser { get { return playCountUser; } set { playCountUser = value; } }
     
          public Int32 PlayCountRecent { get { return playCountRecent; } set { playCountRecent = value; } }
          #region IMediaMetaInfo implementation
          public Int32 SampleRate { get { return sampleRate; } set { sampleRate = value; } }

          public Int32 Bitrate { get { return bitrate; } set { bitrate = value; } }

          public Int32 BPM { get { return bpm; } set { bpm = value; } }
     
          public Int32 TrackNumber { get { return trackNumber; } set { trackNumber = value; } }
     
          public Int32 TrackCount { get { return trackCount; } set { trackCount = value; } }
     
          public Int32 DiscNumber { get { return discNumber; } set { discNumber = value; } }

          public Int32 DiscCount { get { return discCount; } set { discCount = value; } }
     
          public Int32 EpisodeNumber { get { return episodeNumber; } set { episodeNumber = value; } }
     
          public Int32 SkipCountUser { get { return skipCountUser; } set { skipCountUser = value; } } 
     
          public Int32 SkipCountRecent { get { return skipCountRecent; } set { skipCountRecent = value; } }

          public Int32 Volume { get { return volume; } set { volume = value; } }
     
          public DateTime LastPlayDate { get { return lastPlayDate; } set { lastPlayDate = value; } }
     
          public DateTime LastSkipDate { get { return lastSkipDate; } set { lastSkipDate = value; } }
     
          public Int32 MediaKind { get { return mediaKind; } set { mediaKind = value; } }
     
          public Int32 AlbumRating { get { return albumRating; } set { albumRating = value; } }

          /// <summary>
          /// Stored as an Int32 rather than a bool, so any integer passes through unchanged.
          /// </summary>
          public Int32 SkipWhenShuffling
          {
               get { return skipWhenShuffling; }
               set { skipWhenShuffling = value; }
          }

          public Int32 RememberPlaybackPosition
          {
               get { return rememberPlaybackPosition; }
               set { rememberPlaybackPosition = value; }
          }

          public MediaMetaInfo Source
          {
               get { return syncSource; }
               set { syncSource = value; }
          }

          public bool IsProtected
          {
               get { return isProtected; }
               set { isProtected = value; }
          }

          public bool Compilation
          {
               get { return compilation; }
               set { compilation = value; }
          }

          public string Location
          {
               get { return location; }
               set { location = value; }
          }

          /// <summary>
          /// The track file's path on the device.
          /// </summary>
          public string FilePath
          {
               get { return filePath; }
               set { filePath = value; }
          }

          /// <summary>
          /// Always false: the getter reads no field, so setting ArtworkSize2 does not change it.
          /// </summary>
          public bool HasArtwork
          {
               get { return false; }
          }
          #endregion

          /// <summary>
          /// Lets subclasses read any tag, including kinds with no dedicated property. It follows
          /// the same missing-means-empty rule as the public getters.
          /// </summary>
          protected string GetProperty(MediaPropertyKind kind)
          {
               return PropertyStore.GetPropertyOrEmpty(kind);
          }

          /// <summary>
          /// Wraps a Dictionary keyed by MediaPropertyKind, holding one string per kind, and
          /// exposes it through the non-generic ICollection surface plus typed lookup methods.
          /// </summary>
          protected class PropertyDictionary : IMediaPropertyDictionary, ICollection, IEnumerable
          {
               private Dictionary<MediaPropertyKind, string> properties = new Dictionary<MediaPropertyKind, string>();

               /// <summary>
               /// Keys and Values are live views of the inner dictionary, not snapshots: a tag
               /// added later appears in a collection obtained earlier, and changing the dictionary
               /// while enumerating one of them throws.
               /// </summary>
               public ICollection Keys
               {
                    get { return properties.Keys; }
               }

               public ICollection Values
               {
                    get { return properties.Values; }
               }

               /// <summary>
               /// The getter throws KeyNotFoundException for a missing kind, unlike
               /// GetPropertyOrEmpty. The setter adds or overwrites, so it never fails on a
               /// duplicate.
               /// </summary>
               public string this[MediaPropertyKind key]
               {
                    get { return properties[key]; }
                    set { properties[key] = value; }
               }

               public int Count
               {
                    get { return properties.Count; }
               }

               /// <summary>
               /// The inner Dictionary reports false here. SyncRoot gives callers an object to lock
               /// on if they share one instance across threads.
               /// </summary>
               public bool IsSynchronized
               {
                    get { return ((ICollection)properties).IsSynchronized; }
               }

               public object SyncRoot
               {
                    get { return ((ICollection)properties).SyncRoot; }
               }

               /// <summary>
               /// Example: with only Artist set, GetPropertyOrEmpty(Album) finds no key.
               /// TryGetValue leaves value null, and the method replaces it with string.Empty.
               /// </summary>
               internal string GetPropertyOrEmpty(MediaPropertyKind kind)
               {
                    string value;
                    if (!TryGetValue(kind, out value))
                    {
                         value = string.Empty;
                    }
                    return value;
               }

               public bool TryGetValue(MediaPropertyKind key, out string value)
               {
                    return properties.TryGetValue(key, out value);
               }

               /// <summary>
               /// Unlike the indexer, Add throws ArgumentException if the kind is already present.
               /// A second Add for Name fails, where a second assignment through the indexer would
               /// overwrite.
               /// </summary>
               public void Add(MediaPropertyKind kind, string value)
               {
                    properties.Add(kind, value);
               }

               public bool Contains(MediaPropertyKind key)
               {
                    return properties.ContainsKey(key);
               }

               /// <summary>
               /// Yields DictionaryEntry items with the kind boxed as Key, and a foreach over a
               /// PropertyDictionary variable uses this method. Through the IEnumerable interface
               /// the items are KeyValuePair&lt;MediaPropertyKind, string&gt; instead, so code that
               /// casts Current must match how it reached the object.
               /// </summary>
               public IDictionaryEnumerator GetEnumerator()
               {
                    return ((IDictionary)properties).GetEnumerator();
               }

               /// <summary>
               /// The dictionary's bool result is dropped, so removing an absent kind does nothing
               /// and reports nothing.
               /// </summary>
               public void Remove(MediaPropertyKind key)
               {
                    properties.Remove(key);
               }

               /// <summary>
               /// Delegates to the dictionary's ICollection copy, which writes Count entries
               /// starting at index. It throws if the array is too short or its element type cannot
               /// hold the entries.
               /// </summary>
               public void CopyTo(Array array, int index)
               {
                    ((ICollection)properties).CopyTo(array, index);
               }

               IEnumerator IEnumerable.GetEnumerator()
               {
                    return ((IEnumerable)properties).GetEnumerator();
               }
          }
     }
}
