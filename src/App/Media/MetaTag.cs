using System;
using System.Globalization;

namespace App.Media
{
    /// <summary>
    /// A file's Apple (MP4) or ID3v2 tag, for the podcast feed and the release and purchase dates
    /// that TagLib's common tag doesn't carry: the Apple boxes purl, ©day and purd, the ID3v2
    /// frames WFED and TDRL. A date that is absent or unreadable is DateTime.MinValue.
    /// </summary>
    internal class MetaTag
    {
        private readonly TagLib.Tag tag;

        private MetaTag(TagLib.Tag tag)
        {
            this.tag = tag;
        }

        public static implicit operator MetaTag(TagLib.Tag tag)
        {
            return tag == null ? null : new MetaTag(tag);
        }

        public string FeedUrl
        {
            get { return GetText("purl", "WFED"); }
        }

        public DateTime ReleaseDate
        {
            get { return ToDate(GetText("\u00a9day", "TDRL")); }
        }

        public DateTime PurchaseDate
        {
            get { return ToDate(GetText("purd", null)); }
        }

        private string GetText(string appleBox, string id3Frame)
        {
            TagLib.Mpeg4.AppleTag apple = tag as TagLib.Mpeg4.AppleTag;
            if (apple != null)
            {
                foreach (TagLib.Mpeg4.AppleDataBox box in apple.DataBoxes(TagLib.ByteVector.FromString(appleBox, TagLib.StringType.Latin1)))
                    return box.Data.ToString(TagLib.StringType.UTF8);
                return null;
            }
            TagLib.Id3v2.Tag id3 = tag as TagLib.Id3v2.Tag;
            if (id3 != null && id3Frame != null)
                return id3.GetTextAsString(TagLib.ByteVector.FromString(id3Frame, TagLib.StringType.Latin1));
            return null;
        }

        private static DateTime ToDate(string text)
        {
            DateTime date;
            if (text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
