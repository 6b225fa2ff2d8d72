/*
 * Takes a snapshot of media information and metadata tags into plain managed objects, either from
 * the native media-info COM interfaces or from another IMediaFileInfo. The media has programs, and
 * each program has video, audio and sub-picture stream lists. All of them are copied when the
 * object is built, so the native object can be released afterwards. The first program acts as the
 * default. GetDecodeParam turns that default program into decoder parameters. MediaDecodeManager
 * calls it to fill in parameters a caller did not give.
 */
using System;
using System.Collections.Generic;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    public class MediaFileInfo : IMediaFileInfo, Syromex.Multimedia.Interfaces.IMetaDataInfo
    {
        /// <summary>
        /// Stays null when the constructor receives a null media info; every accessor below reads
        /// it.
        /// </summary>
        private MediaProgramInfos programInfos;
        private string title;
        private string artist;
        private string trackNumber;
        private string album;
        private string year;
        private string genre;
        private string publisher;
        private ImageData attachPic;
        /// <summary>
        /// Raw picture bytes that only the Windows Media tag path fills; no member in this class
        /// returns them.
        /// </summary>
        private byte[] cover;

        public MediaFileInfo(IMediaInfo mediaInfo)
            : this(mediaInfo, string.Empty)
        {
        }
        /// <summary>
        /// Copies the scalar values and the program tree, then takes tags from the media object if
        /// it implements the metadata interface. Otherwise, when a path is given, tags are read
        /// from the file.
        /// </summary>
        public MediaFileInfo(IMediaInfo mediaInfo, string path)
        {

            if (mediaInfo != null)
            {
                FourCC = mediaInfo.GetFourCC();
                FileName = mediaInfo.GetFileName();
                Description = mediaInfo.GetDescription();
                Bitrate = mediaInfo.GetBitrate();
                Length = mediaInfo.GetMediaLength();
                programInfos = new MediaProgramInfos(mediaInfo.GetPrograms());

                Syromex.Multimedia.Interfaces.IMetaDataInfo metaMediaInfo = mediaInfo as Syromex.Multimedia.Interfaces.IMetaDataInfo;
                if (metaMediaInfo != null)
                {
                    title = metaMediaInfo.GetTitle();
                    artist = metaMediaInfo.GetArtist();
                    trackNumber = metaMediaInfo.GetTrackNumber();
                    album = metaMediaInfo.GetAlbum();
                    year = metaMediaInfo.GetYear();
                    genre = metaMediaInfo.GetGenre();
                    publisher = metaMediaInfo.GetPublisher();
                    attachPic = metaMediaInfo.GetAttachPic();
                }
                else if (!string.IsNullOrEmpty(path))
                {//WindowsMedia的特殊处理，其他TAG也可以读到artist、album等信息但图像读不到
                    // Tags are read by field name through WMMetaDataReader, and the reader is
                    // disposed as soon as every field has been read.
                    using (WMMetaDataReader mediaReader = new WMMetaDataReader(path))
                    {
                        title = mediaReader.GetFieldByName(Ws.STR_WM_Title);
                        artist = mediaReader.GetFieldByName(Ws.STR_WM_AlbumArtist);
                        album = mediaReader.GetFieldByName(Ws.STR_WM_AlbumTitle);
                        trackNumber = mediaReader.GetFieldByName(Ws.STR_WM_TrackNumber);
                        genre = mediaReader.GetFieldByName(Ws.STR_WM_Genre);
                        publisher = mediaReader.GetFieldByName(Ws.STR_WM_Producer);
                        year = mediaReader.GetFieldByName(Ws.STR_WM_Year);

                        // On this path the picture is kept as raw bytes in cover, not as
                        // ImageData, so GetAttachPic returns the default value.
                        attachPic = default(ImageData);

                        string mimeType;
                        cover = mediaReader.GetBinaryFieldName(Ws.STR_WM_Picture, out mimeType);
                    }
                }
            }
        }

        /// <summary>
        /// Copies values from another IMediaFileInfo, deep-copying the program tree. The attached
        /// picture and cover are not carried over.
        /// </summary>
        public MediaFileInfo(IMediaFileInfo mediaInfo)
        {
            if (mediaInfo != null)
            {
                FourCC = mediaInfo.FourCC;
                FileName = mediaInfo.FileName;
                Description = mediaInfo.Description;
                Bitrate = mediaInfo.Bitrate;
                Length = mediaInfo.Length;
                programInfos = new MediaProgramInfos(mediaInfo.Programs);

                title = mediaInfo.Title;
                artist = mediaInfo.Artist;
                trackNumber = mediaInfo.TrackNumber;
                album = mediaInfo.Album;
                year = mediaInfo.Year;
                genre = mediaInfo.Genre;
                publisher = mediaInfo.Publisher;
            }
        }
       

        /// <summary>
        /// Builds decoder parameters from the first program. The first video stream with its first
        /// sub-picture stream feeds the video parameter, and the first audio stream feeds the audio
        /// one. Only a ref argument that is still null is created, so values the caller supplied
        /// are never overwritten. For example, program ID 3 with video stream Id 0 and no
        /// sub-pictures gives ProgramID 3, Track 0 and SubTrack -1.
        /// </summary>
        public void GetDecodeParam(ref DecParam videoDecParam, ref DecParam audioDecParam)
        {
            IMediaProgramInfo pinfo = DefaultProgramInfo;
            if (pinfo != null)
            {
                IMediaVideoInfo vinfo = DefaultVideoStream;
                if (vinfo != null && videoDecParam == null)
                {
                    videoDecParam = new DecParam();
                    // Size is set to the marshalled size of the structure, so the native side
                    // receives a byte size instead of a managed one.
                    videoDecParam.Size = Marshal.SizeOf(videoDecParam);
                    videoDecParam.ProgramID = pinfo.ID;
                    // Both tracks start at -1, so SubTrack stays -1 when the program has no
                    // sub-picture stream.
                    videoDecParam.Track = -1;
                    videoDecParam.SubTrack = -1;
                    videoDecParam.Track = vinfo.Id;
                    IMediaSubPicInfo spinfo = DefaultSubPicStream;
                    if (spinfo != null)
                    {
                        videoDecParam.SubTrack = spinfo.Id;
                    }
                }

                IMediaAudioInfo ainfo = DefaultAudioStream;
                // Audio is checked on its own, so a file with audio only still gets an audio
                // parameter even though the video one stays null.
                if (ainfo != null && audioDecParam == null)
                {
                    audioDecParam = new DecParam();
                    audioDecParam.Size = Marshal.SizeOf(audioDecParam);
                    audioDecParam.ProgramID = pinfo.ID;
                    audioDecParam.Track = -1;
                    audioDecParam.SubTrack = -1;
                    audioDecParam.Track = ainfo.Id;
                }
            }
        }


        #region 属性


        public UInt32 FourCC
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public int Bitrate
        {
            get;
            private set;
        }

        public double Length
        {
            get;
            private set;
        }

        public IMediaProgramInfos Programs
        {
            get
            {
                return programInfos;
            }
        }
        /// <summary>
        /// The first program, or null when the list is empty.
        /// </summary>
        public IMediaProgramInfo DefaultProgramInfo
        {
            get
            {
                if (programInfos.Count > 0)
                {
                    return programInfos[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first non-null entry, because stream lists keep null slots for entries of
        /// another type. For example, source entries [audio, video] give [null, video], and index 1
        /// is returned.
        /// </summary>
        public IMediaVideoInfo DefaultVideoStream
        {
            get
            {
                if (programInfos.Count > 0)
                {
                    for (int i = 0; i < programInfos[0].VideoStreams.Count; i++)
                    {
                        if (programInfos[0].VideoStreams[i] != null)
                        {
                            return programInfos[0].VideoStreams[i];
                        }
                    }
                }
                return null;
            }
        }

        public IMediaAudioInfo DefaultAudioStream
        {
            get
            {
                if (programInfos.Count > 0)
                {
                    for (int i = 0; i < programInfos[0].AudioStreams.Count; i++)
                    {
                        if (programInfos[0].AudioStreams[i] != null)
                        {
                            return programInfos[0].AudioStreams[i];
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns slot 0 without scanning, because the sub-picture list fills every slot.
        /// </summary>
        public IMediaSubPicInfo DefaultSubPicStream
        {
            get
            {
                if (programInfos.Count > 0)
                {
                    if (programInfos[0].SubPicStreams != null)
                    {
                        if (programInfos[0].SubPicStreams.Count > 0)
                        {
                            return programInfos[0].SubPicStreams[0];
                        }
                    }
                }
                return null;
            }
        }

        #endregion

        #region IMetaDataInfo 成员

        public string Title
        {
            get { return this.title; }
        }

        public string Artist
        {
            get { return this.artist; }
        }

        public string Album
        {
            get { return this.album; }
        }

        public string TrackNumber
        {
            get { return this.trackNumber; }
        }

        public string Genre
        {
            get { return this.genre; }
        }

        public string Year
        {
            get { return this.year; }
        }

        public string Publisher
        {
            get { return this.publisher; }
        }
        #endregion

        #region Implement IMetaDataInfo
        /// <summary>
        /// The Get methods mirror the properties above so this class can serve as an IMetaDataInfo
        /// source as well.
        /// </summary>
        public string GetArtist()
        {
            return this.artist;
        }

        public string GetTitle()
        {
            return this.title;
        }

        public string GetTrackNumber()
        {
            return this.trackNumber;
        }

        public string GetAlbum()
        {
            return this.album;
        }

        public string GetYear()
        {
            return this.year;
        }

        public string GetGenre()
        {
            return this.genre;
        }

        public string GetPublisher()
        {
            return this.publisher;
        }

        public ImageData GetAttachPic()
        {
            return this.attachPic;
        }
        #endregion
    }

	/// <summary>
	/// A fixed-size array of program copies, filled once in the constructor; Count is the array
	/// length.
	/// </summary>
	public class MediaProgramInfos : IMediaProgramInfos
    {
        private MediaProgramInfo[] m_list;

        /// <summary>
        /// Wraps each native program at its own index, so indexes match the native list.
        /// </summary>
        public MediaProgramInfos(IProgramInfos programs)
        {
            int count = programs.GetCount();
            this.m_list = new MediaProgramInfo[count];
            for (int i = 0; i < count; i++)
            {
                this.m_list[i] = new MediaProgramInfo(programs.GetItem(i));
            }
        }
        /// <summary>
        /// Copies another program list element by element.
        /// </summary>
        public MediaProgramInfos(IMediaProgramInfos programs)
        {
            int count = programs.Count;
            this.m_list = new MediaProgramInfo[count];
            for (int i = 0; i < count; i++)
            {
                this.m_list[i] = new MediaProgramInfo(programs[i]);
            }
        }

        #region ICollection 成员

        public int Count
        {
            get { return this.m_list.Length; }
        }

        #endregion

        #region IList 成员

        public IMediaProgramInfo this[int index]
        {
            get
            {
                return this.m_list[index];
            }
        }
        #endregion

    }
    public class MediaProgramInfo : IMediaProgramInfo
    {
        /// <summary>
        /// Reads the scalar values, then fetches the video, audio and sub-picture stream lists
        /// through the same out variable, one after the other. Each list is wrapped before the next
        /// call overwrites the variable.
        /// </summary>
        public MediaProgramInfo(IProgramInfo programInfo)
        {
            ID = programInfo.GetID();
            Length = programInfo.GetMediaLength();
            Bitrate = programInfo.GetBitrate();
            IStreamInfos iStreamInfos;
            programInfo.GetVideoStreamInfos(out iStreamInfos);
            VideoStreams = new MediaVideoInfos(iStreamInfos);
            programInfo.GetAudioStreamInfos(out iStreamInfos);
            AudioStreams = new MediaAudioInfos(iStreamInfos);
            programInfo.GetSubPicStreamInfos(out iStreamInfos);
            SubPicStreams = new MediaSubPicInfos(iStreamInfos);
        }
        /// <summary>
        /// Deep-copies another program, including its three stream lists.
        /// </summary>
        public MediaProgramInfo(IMediaProgramInfo programInfo)
        {
            ID = programInfo.ID;
            Length = programInfo.Length;
            Bitrate = programInfo.Bitrate;
            VideoStreams = new MediaVideoInfos(programInfo.VideoStreams);
            AudioStreams = new MediaAudioInfos(programInfo.AudioStreams);
            SubPicStreams = new MediaSubPicInfos(programInfo.SubPicStreams);
           
        }


        #region IMediaProgramInfo 成员

        public int ID { get; private set; }

        public double Length { get; private set; }

        public int Bitrate { get; private set; }

        public IMediaVideoInfos VideoStreams { get; private set; }

        public IMediaAudioInfos AudioStreams { get; private set; }

        public IMediaSubPicInfos SubPicStreams { get; private set; }
        #endregion
    }

	/// <summary>
	/// Keeps the native indexes: the array is as long as the source list, and only video entries
	/// are filled.
	/// </summary>
	public class MediaVideoInfos : IMediaVideoInfos
    {
        private IMediaVideoInfo[] m_list;

        /// <summary>
        /// A null source list gives an empty collection. A non-video entry is skipped and its slot
        /// stays null, so callers must check each element.
        /// </summary>
        public MediaVideoInfos(IStreamInfos streamInfos)
        {
            int count = 0;
            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }

            this.m_list = new MediaVideoInfo[count];

            for (int i = 0; i < count; i++)
            {
                IStreamInfo info = streamInfos.GetItem(i);

                AV_STREAM_TYPE type = info.GetType();
                if (type != AV_STREAM_TYPE.VIDEO)
                {
                    continue;
                }
                IntPtr videoInfoPtr = info.GetVideoInfo();
                // The native video description is copied into a managed structure, so later reads
                // do not depend on the native buffer.
                CWSVideoInfo videoInfo = (CWSVideoInfo)Marshal.PtrToStructure(videoInfoPtr, typeof(CWSVideoInfo));
                this.m_list[i] = new MediaVideoInfo(info, videoInfo);
            }
        }
        /// <summary>
        /// Copies another video list slot by slot; the new list has the same count.
        /// </summary>
        public MediaVideoInfos(IMediaVideoInfos streamInfos)
        {
            int count = 0;
            if (streamInfos != null)
            {
                count = streamInfos.Count;
            }

            this.m_list = new MediaVideoInfo[count];

            for (int i = 0; i < count; i++)
            {
                this.m_list[i] = new MediaVideoInfo(streamInfos[i]);
            }
        }
        #region ICollection 成员

        public int Count
        {
            get { return this.m_list.Length; }
        }

        #endregion

        #region IList 成员

        public IMediaVideoInfo this[int index]
        {
            get
            {
                return this.m_list[index];
            }
        }
        #endregion

        #region IMediaStreamInfos 成员

        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return this.m_list[index]; }
        }

        #endregion
    }
	/// <summary>
	/// Same layout as the video list: slots for entries that are not audio stay null, and Count
	/// counts every slot.
	/// </summary>
	public class MediaAudioInfos : IMediaAudioInfos
    {
        private IMediaAudioInfo[] m_list;

        /// <summary>
        /// The native audio description is copied out with PtrToStructure, and each slot keeps its
        /// source index.
        /// </summary>
        public MediaAudioInfos(IStreamInfos streamInfos)
        {
            int count = 0;
            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }

            this.m_list = new MediaAudioInfo[count];
            for (int i = 0; i < count; i++)
            {
                IStreamInfo info = streamInfos.GetItem(i);

                AV_STREAM_TYPE type = info.GetType();
                if (type != AV_STREAM_TYPE.AUDIO)
                {
                    continue;
                }
                IntPtr audioInfoPtr = info.GetAudioInfo();
                CWSAudioInfo audioInfo = (CWSAudioInfo)Marshal.PtrToStructure(audioInfoPtr, typeof(CWSAudioInfo));
                this.m_list[i] = new MediaAudioInfo(info, audioInfo);
            }
        }
        /// <summary>
        /// Copies another audio list slot by slot; unlike the video copy, this does not check the
        /// source for null.
        /// </summary>
        public MediaAudioInfos(IMediaAudioInfos streamInfos)
        {
            int count = 0;

            count = streamInfos.Count;

            this.m_list = new MediaAudioInfo[count];

            for (int i = 0; i < count; i++)
            {
                this.m_list[i] = new MediaAudioInfo(streamInfos[i]);
            }
        }
        #region ICollection 成员

        public int Count
        {
            get { return this.m_list.Length; }
        }

        #endregion

        #region IList 成员

        public IMediaAudioInfo this[int index]
        {
            get
            {
                return this.m_list[index];
            }
        }
        #endregion

        #region IMediaStreamInfos 成员

        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return this.m_list[index]; }
        }

        #endregion
    }

	/// <summary>
	/// Unlike the video and audio lists, this one has no type filter, so every slot holds an entry.
	/// </summary>
	public class MediaSubPicInfos : IMediaSubPicInfos
    {
        private IMediaSubPicInfo[] m_list;

        public MediaSubPicInfos(IStreamInfos streamInfos)
        {
            int count = 0;
            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }
            this.m_list = new MediaSubPicInfo[count];

            for (int i = 0; i < count; i++)
            {
                IStreamInfo info = streamInfos.GetItem(i);

                // Uses the richer sub-picture interface when the entry has it and otherwise wraps
                // the plain stream information.
                ISubPicStreamInfo subPicInfo = info as ISubPicStreamInfo;
                if (subPicInfo != null)
                {
                    this.m_list[i] = new MediaSubPicInfo(subPicInfo);
                }
                else
                {
                    this.m_list[i] = new MediaSubPicInfo(info);
                }
            }
        }
        /// <summary>
        /// Copies another sub-picture list slot by slot, keeping its count.
        /// </summary>
        public MediaSubPicInfos(IMediaSubPicInfos streamInfos)
        {
            int count = 0;

            count = streamInfos.Count;
            this.m_list = new MediaSubPicInfo[count];

            for (int i = 0; i < count; i++)
            {
                this.m_list[i] = new MediaSubPicInfo(streamInfos[i]);
            }
        }
        #region ICollection 成员

        public int Count
        {
            get { return this.m_list.Length; }
        }

        #endregion

        #region IList 成员

        public IMediaSubPicInfo this[int index]
        {
            get
            {
                return this.m_list[index];
            }
        }
        #endregion

        #region IMediaStreamInfos 成员

        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return this.m_list[index]; }
        }

        #endregion
    }
}
