using System;
using System.Diagnostics;


namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// MediaMetaInfo
    /// </summary>
    public class MediaMetaInfo : IMediaMetaInfo
    {
        public MediaMetaInfo()
        {
        }
        
        /// <summary>
        /// Writes each tag into its wide-character field in the native MetaDataInfo through
        /// ToWCharArray. How null strings, or strings longer than the destination field, are
        /// handled depends on that helper.
        /// </summary>
        public void AssignTo(ref MetaDataInfo metaInfo)
        {
            // The order of these calls does not matter, because each field is written
            // independently.
            System.StringUtils.ToWCharArray(Album, ref metaInfo.Album);
            System.StringUtils.ToWCharArray(Artist, ref metaInfo.Artist);
            System.StringUtils.ToWCharArray(Year, ref metaInfo.Year);
            System.StringUtils.ToWCharArray(Genre, ref metaInfo.Genre);
            System.StringUtils.ToWCharArray(Publisher, ref metaInfo.Publisher);
            System.StringUtils.ToWCharArray(Title, ref metaInfo.Title);
            // TrackNumber and Year are kept as strings, so they are passed on as text and never
            // parsed.
            System.StringUtils.ToWCharArray(TrackNumber, ref metaInfo.TrackNumber);
        }

        /// <summary>
        /// Media Artist
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Artist;
        /// <summary>
        /// Media Title
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Title;
        /// <summary>
        /// Media Track number
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_TrackNumber;
        /// <summary>
        /// The album of the media
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Album;
        /// <summary>
        /// The year of the media
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Year;
        /// <summary>
        /// The genre of the media
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Genre;
        /// <summary>
        /// The publisher of the media
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Publisher;
        /// <summary>
        /// Media Artist
        /// </summary>
        public String Artist
        {
            get { return m_Artist; }
            set { m_Artist = value; }
        }
        /// <summary>
        /// Media Title
        /// </summary>
        public String Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }
        /// <summary>
        /// Media Track number
        /// </summary>
        public String TrackNumber
        {
            get { return m_TrackNumber; }
            set { m_TrackNumber = value; }
        }
        /// <summary>
        /// The album of the media
        /// </summary>
        public String Album
        {
            get { return m_Album; }
            set { m_Album = value; }
        }
        /// <summary>
        /// The year of the media
        /// </summary>
        public String Year
        {
            get { return m_Year; }
            set { m_Year = value; }
        }
        /// <summary>
        /// The genre of the media
        /// </summary>
        public String Genre
        {
            get { return m_Genre; }
            set { m_Genre = value; }
        }
        /// <summary>
        /// The publisher of the media
        /// </summary>
        public String Publisher
        {
            get { return m_Publisher; }
            set { m_Publisher = value; }
        }
    }
}
