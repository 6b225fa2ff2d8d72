using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Represent a media playback engine.
	/// </summary>
	public class MediaPlayer : DisposableObject
	{
		/// <summary>
		/// Held in a field so the delegate passed to the native player stays alive while the player
		/// can still call it; a collected delegate would leave the native side with a dangling
		/// pointer.
		/// </summary>
		private PlayerCallback m_Callback;

		/// <summary>
		/// Changed only through the Status setter, so every transition raises StatusChanged once.
		/// </summary>
		private MediaPlayerStatus m_pstatus;
		private string m_strFilename;
		private double m_dbBeginPlayTime;
		private double m_dbPlayLength;
		private double m_dbCurTime;
		private int m_nCurProc;

		private bool m_bMute;
		private IMediaPlayer m_IPlayer;
		private IVideoSource m_IVidSource;
		private IAudioSource m_IAudSource;
		private AudioVolumeAdjustment m_IVolumeAdj;
		/// <summary>
		/// Remembered separately from the adjuster so unmuting can restore it; starts at 100.
		/// </summary>
		private int m_nVolumeValue = 100;
		private CWSVideoInfo m_vidInfo;
		private CWSAudioInfo m_audInfo;
		
		private EventHandlerList	m_events = new EventHandlerList();
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public MediaPlayer()
		{
			//Create a new COM player control
			IntPtr penginePtr;
			Guid clsid = mmids.CLSID_CMediaPlayer;
			int hr = WSInterfaceFactory.CreateInstance(
				clsid,
				null,
				(int) CLSCTX.INPROC_SERVER,
				mmids.IID_IMediaPlayer,
				out penginePtr);
			// Anything other than S_OK, including other success codes, is treated as a failure.
			if (hr != (int) HResult.S_OK)
				throw new CreateInterfaceException(clsid, hr);

			//get player interface instance
			m_IPlayer = (IMediaPlayer) Marshal.GetObjectForIUnknown(penginePtr);
			Marshal.Release(penginePtr);

			//set the callback.
			m_Callback = new PlayerCallback(this.DoCallback);
			// Must follow creation of the player and precede the view collection, which reads
			// views from this same player instance.
			m_IPlayer.SetCallBack(m_Callback, IntPtr.Zero);

			// Built last because its constructor reads the view manager from m_IPlayer.
			m_Views = new MediaPlayerViewCollection(this);
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		/// <param name="disposing">Indicate whether to dispose the interop instance immediately.</param>
		protected override void Dispose(bool disposing)
		{
			// Close runs before the callback is cleared and the player released, because Close
			// still calls into the player.
			if (disposing)
			{
				//close
				this.Close();

				//clear callback
				m_IPlayer.SetCallBack(null, IntPtr.Zero);

				if (m_Views != null)
				{
					m_Views.Dispose();
					m_Views = null;
				}

				//call interop release & dispose
				if (m_IVolumeAdj != null)
				{
					m_IVolumeAdj.Dispose();
					m_IVolumeAdj = null;
				}

				if (m_IPlayer != null)
				{
					// Releases every runtime reference at once; the player must not be used after
					// this point.
					Marshal.FinalReleaseComObject(m_IPlayer);
					m_IPlayer = null;
				}
			}

			//base
			base.Dispose(disposing);
		}

		

		

		/// <summary>
		/// Callback procedure.
		/// </summary>
		private int DoCallback(IntPtr content, int message, IntPtr senderPtr, IntPtr param)
		{
			// The message kind arrives in senderPtr, not in message; param points to the payload.
			PlayerMessage messageKind = (PlayerMessage) senderPtr.ToInt32();
			switch (messageKind)
			{
				case PlayerMessage.Progress:
					//PlayTime
					double dbPlayTime = (double) Marshal.PtrToStructure(param, typeof(double));
					// Play length grows to the largest time reported, so the percentage never
					// exceeds 100 when the stream runs longer than its reported length.
					if (dbPlayTime > m_dbPlayLength)
						m_dbPlayLength = dbPlayTime;
					m_dbCurTime = dbPlayTime;

					//Calculate the progress percent
					int nProgress = 0;
					// With an unknown length (zero) progress stays 0 instead of dividing by zero.
					if (m_dbPlayLength > 0)
						nProgress = (int)System.Math.Round(dbPlayTime*100/m_dbPlayLength);

					// ProgressChanged fires only when the rounded percent changes, not on every
					// tick.
					if (nProgress != m_nCurProc)
					{
						m_nCurProc = nProgress;
						//fire the ProgressChanged event
						OnProgressChanged(new ProgressChangedEventArgs(nProgress, null));
					}
					break;
				case PlayerMessage.Finish:
					// A final 100 is always reported, even if the last Progress message rounded
					// lower.
					OnProgressChanged(new ProgressChangedEventArgs(100, null));
					// Status moves to Stop before Completed fires, so handlers see the stopped
					// state.
					Status = MediaPlayerStatus.Stop;
					OnCompleted(EventArgs.Empty);
					break;
			}
			return 0;
		}

		#region Members calling by client
		/// <summary>
		/// Close current media source.
		/// </summary>
		public void Close()
		{
			// Stop first so the player no longer reads the streams being detached below.
			this.Stop();
					
			if (m_IPlayer != null)
			{
				if (m_IVolumeAdj != null)
					m_IVolumeAdj.Source = null;

				// Detaching inputs before disposing the sources keeps the player from holding
				// streams of a disposed source.
				m_IPlayer.SetInputVideoStream(null);
				m_IPlayer.SetInputAudioStream(null);
			}
			
			//dispose the source.
			if (m_IVidSource == m_IAudSource && m_IVidSource != null)
				COMHelper.DisposeComObject(m_IVidSource);
			else if (m_IVidSource != null)
				COMHelper.DisposeComObject(m_IVidSource);
			else if (m_IAudSource != null)
				COMHelper.DisposeComObject(m_IAudSource);
			m_IVidSource = null;
			m_IAudSource = null;

			m_strFilename = string.Empty;
			m_dbPlayLength = 0;
			// Status goes to None last, after the sources are gone.
			Status = MediaPlayerStatus.None;
		}

		/// <summary>
		/// Open a media file
		/// </summary>
		public bool OpenFile(string fileName)
		{
			return OpenFile(fileName, DEC_MODEL.AVDEC, null, null);
		}

		/// <summary>
		/// Open a media file
		/// </summary>
		public bool OpenFile(string fileName, DEC_MODEL decModel, DecParam vidParam, DecParam audParam)
		{
			// Any previous source is fully closed before a new decoder is created.
			this.Close();

			//create the video source object
			MediaDecoder engine = new MediaDecoder(fileName, FILE_TYPE.MEDIA_FILE, vidParam, audParam, decModel);
			if (engine != null)
			{
				m_strFilename = fileName;
				return SetMediaSource(engine);
			}
			return false;
		}

		/// <summary>
		/// Open a media file
		/// </summary>
		public bool OpenFile(string fileName, IComStreamSource stream, DEC_MODEL decModel, DecParam vidParam, DecParam audParam)
		{
			this.Close();

			//create the video source object
			MediaDecoder engine = new MediaDecoder(fileName, stream, FILE_TYPE.MEDIA_FILE, vidParam, audParam, decModel);
			if (engine != null)
			{
				m_strFilename = fileName;
				return SetMediaSource(engine);
			}
			return false;
		}

		/// <summary>
		/// Open a media source directly
		/// </summary>
		public bool SetMediaSource(IMediaSource mediaSource)
		{
			// One object serves as both the video and the audio source; Close disposes it only
			// once in that case.
			return SetMediaSource(mediaSource, mediaSource);
		}

		/// <summary>
		/// Open a media source directly
		/// </summary>
		public virtual bool SetMediaSource(IVideoSource videoSource, IAudioSource audioSource)
		{
			if (m_IPlayer == null)
				return false; //the COM object is not created
			
			// Captured before stopping so playback can be restarted on the new source.
			bool playing = (this.Status == MediaPlayerStatus.Playing);

			this.m_dbBeginPlayTime = 0;
			this.m_dbPlayLength = 0;

			//Stop the current video if it is playing
			if(m_pstatus == MediaPlayerStatus.Playing || 
				m_pstatus == MediaPlayerStatus.Pause)
				m_IPlayer.Stop();

			//Set the audio stream for the current video.
			if (audioSource != null)
			{
				m_IAudSource = audioSource;
				// One volume adjuster is kept across sources; only its source is swapped.
				if (m_IVolumeAdj == null)
				{
					this.m_IVolumeAdj = new AudioVolumeAdjustment(audioSource);
					this.m_IVolumeAdj.Volume = m_bMute ? 0 : m_nVolumeValue;
				}
				else
					this.m_IVolumeAdj.Source = audioSource;

				IMediaStream audioStream = m_IVolumeAdj.AudioStream;
				// The player receives the adjuster's stream rather than the raw audio, so Volume
				// and Mute apply.
				m_IPlayer.SetInputAudioStream(audioStream);

				IStreamInfo info = audioStream.GetStreamInfo();
				if (info != null)
				{
					//the play length
					m_dbPlayLength = info.GetLength();
				
					//the audio information.
					IntPtr audInfoPtr = info.GetAudioInfo();
					// Copies the native structure into a managed value while info is still alive.
					m_audInfo = (CWSAudioInfo) Marshal.PtrToStructure(audInfoPtr, typeof(CWSAudioInfo));
					
					Marshal.ReleaseComObject(info);
				}
				Marshal.ReleaseComObject(audioStream);
			}

			//Set the video stream for the current video.
			if (videoSource != null)
			{
				IMediaStream videoStream = videoSource.VideoStream;
				if (videoStream != null)
				{
					// Only recorded as the video source when it actually has a video stream.
					m_IVidSource = videoSource;

					//video source's information.
					IStreamInfo info = videoStream.GetStreamInfo();
					if (info != null)
					{
						double dbLength = info.GetLength();
						if (dbLength > m_dbPlayLength)
							this.m_dbPlayLength = dbLength;

						//the video information.
						IntPtr streamInfoPtr = info.GetVideoInfo();
						m_vidInfo = (CWSVideoInfo) Marshal.PtrToStructure(streamInfoPtr, typeof(CWSVideoInfo));
						Marshal.ReleaseComObject(info);
					}

					//set the video stream to player.
					m_IPlayer.SetInputVideoStream(videoStream);
					Marshal.ReleaseComObject(videoStream);
				}
			}

			//Check the play status and resume it.
			if (m_IVidSource != null || m_IAudSource != null)
			{
				this.Status = MediaPlayerStatus.Loaded;
				if (playing)
					this.Play();
				return true;
			}
			return false;
		}

		

		/// <summary>
		/// Play media from start.
		/// </summary>
		public void Play()
		{
			Play(0, 0);
		}

		/// <summary>
		/// Play media from the specified position.
		/// </summary>
		/// <param name="begin">A value that specify where to begin to play.</param>
		/// <param name="length">A value that specify the length to play.</param>
		public void Play(double begin, double length)
		{
			if (m_IPlayer != null)
			{
				//Resume is status is "Pause"
				if (m_pstatus == MediaPlayerStatus.Pause)
				{
					Resume();
				}
				//Play for "Stop" and "Loaded"
				else if (m_pstatus == MediaPlayerStatus.Loaded || 
						 m_pstatus == MediaPlayerStatus.Stop)
				{
					//the play length is invalid
					if (length <= 0)
					{
						double movieLength = m_IPlayer.GetMovieLength();
						if (movieLength > 0)
							length = System.Math.Max(movieLength - begin, 1);
						else
							length = m_dbPlayLength;
					}

					//set the video play setting to interface
					m_IPlayer.SetPlayTime(begin, length);

					this.m_dbBeginPlayTime = begin;
					// PlayLength now holds the requested range, which the progress percentage is
					// measured against.
					this.m_dbPlayLength = length;

					// Play is ignored in the None, Playing and Pause states, except that Pause
					// resumes.
					m_IPlayer.Play();
					this.Status = MediaPlayerStatus.Playing;
				}
			}
		}

		/// <summary>
		/// Pause the current video if it is playing
		/// </summary>
		public void Pause()
		{
			if (m_IPlayer != null)
			{
				if (m_pstatus == MediaPlayerStatus.Playing)
				{
					// Only a Playing player is paused; other states are left unchanged.
					m_IPlayer.Pause(false);
					this.Status = MediaPlayerStatus.Pause;
				}
			}
		}

		/// <summary>
		/// Resume the current video if it is paused.
		/// </summary>
		public void Resume()
		{
			if (m_IPlayer != null)
			{
				if (m_pstatus == MediaPlayerStatus.Pause)
				{
					m_IPlayer.Resume(false);
					this.Status = MediaPlayerStatus.Playing;
				}
			}
		}

		/// <summary>
		/// Stop current video playing.
		/// </summary>
		public void Stop()
		{
			if (m_IPlayer != null)
			{
				//Stop the playing
				if (m_pstatus == MediaPlayerStatus.Pause || m_pstatus == MediaPlayerStatus.Playing)
				{
					m_IPlayer.Stop();
					this.Status = MediaPlayerStatus.Stop;
				}
			}
		}

		/// <summary>
		/// Seek to a new position in current video
		/// </summary>
		/// <param name="time">Seek time.</param>
		/// <param name="accurate">Accurate seek.</param>
		public void Seek(double time, bool accurate)
		{
			if (m_IPlayer != null)
			{
				// Status and the cached play time are not changed here; they follow later Progress
				// messages.
				m_IPlayer.Seek(time, accurate);
			}
		}

		/// <summary>
		/// Seek to a new position in current video.
		/// </summary>
		/// <param name="time">Seek time.</param>
		/// <param name="accurate">Accurate seek.</param>
		public void SyncSeek(double time, bool accurate)
		{
			if (m_IPlayer != null)
			{
				m_IPlayer.Seek(time, accurate);
			}
		}

		/// <summary>
		/// Forward play.
		/// </summary>
		public bool Forward()
		{
			if (m_IPlayer != null)
			{
				m_IPlayer.Forward();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Forward play.
		/// </summary>
		public bool SyncForward()
		{
			if (m_IPlayer != null)
			{
				m_IPlayer.Forward();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Capture current playing image to specified path.
		/// </summary>
		/// <param name="pImageInfo">Specify the capture setting.</param>
		/// <param name="filePath">Specify the target file path.</param>
		/// <remarks>only support video stream.</remarks>
		public void CaptureCurrentImage(CaptureImageInfo pImageInfo, string filePath)
		{
			if (m_IPlayer != null)
			{
				m_IPlayer.CaptureCurrentImage(pImageInfo, filePath);
			}
		}

		/// <summary>
		/// Update view
		/// </summary>
		public void Update(bool force)
		{
			if (this.m_IPlayer != null)
			{
				m_IPlayer.Update(force);
			}
		}

		/// <summary>
		/// Raise the MediaPlayer.StatusChanged event.
		/// </summary>
		/// <param name="e">An object of type MediaPlayerStatusChangedEventArgs that contains event data.</param>
		protected virtual void OnPlayStatusChanged(MediaPlayerStatusChangedEventArgs e)
		{
			MediaPlayerStatusChangedEventHandler handler = (MediaPlayerStatusChangedEventHandler) 
				m_events[EVT_StatusChanged];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raise the MediaPlayer.ProgressChanged event.
		/// </summary>
		/// <param name="e">An object of type ProgressChangedEventArgs that contains event data.</param>
		protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
		{
			ProgressChangedEventHandler handler = (ProgressChangedEventHandler) 
				m_events[EVT_ProgressChanged];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raise the MediaPlayer.Completed event.
		/// </summary>
		/// <param name="e">An object of type EventArgs that contains event data.</param>
		protected virtual void OnCompleted(EventArgs e)
		{
			EventHandler handler = (EventHandler)m_events[EVT_Completed];
			if (handler != null)
			{
				handler(this, e);
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Get current playing video.
		/// </summary>
		public string PlayingFileName
		{
			get
			{
				return m_strFilename;
			}
		}

		/// <summary>
		/// Get the start pos of the current video
		/// </summary>
		public double PlayBegin
		{
			get
			{
				return m_dbBeginPlayTime;
			}
		}

		/// <summary>
		/// Get the playing length of the current video
		/// </summary>
		public double PlayLength
		{
			get
			{
				return m_dbPlayLength;
			}
		}
		
		/// <summary>
		/// Get the playing tiem of current videos.
		/// </summary>
		public double PlayTime
		{
			get
			{
				return m_dbCurTime;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the Playing or Paused.
		/// </summary>
		public bool IsPlayingOrPause
		{
			get
			{
				return m_pstatus == MediaPlayerStatus.Playing || 
					m_pstatus == MediaPlayerStatus.Pause;
			}
		}

		/// <summary>
		/// Get the current play status of current video.
		/// </summary>
		public MediaPlayerStatus Status
		{
			get
			{
				return m_pstatus;
			}
			private set
			{
				MediaPlayerStatus oldstatus = m_pstatus;
				// Setting the same status raises no event.
				if (m_pstatus != value)
				{
					m_pstatus = value;
					//fire the PlayStatusChanged event.
					OnPlayStatusChanged(new MediaPlayerStatusChangedEventArgs(oldstatus, value));
				}
			}
		}

		/// <summary>
		/// Set the mute for the audio playing.
		/// </summary>
		public bool Mute
		{
			get
			{
				return m_bMute;
			}
			set
			{
				if (value != m_bMute)
				{
					m_bMute = value;
					if (m_IVolumeAdj != null)
					{
						// Muting sets the adjuster to 0 but keeps m_nVolumeValue, so unmuting
						// restores the previous level.
						if (value)
							m_IVolumeAdj.Volume = 0;
						else
							m_IVolumeAdj.Volume = m_nVolumeValue;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets Volume value of the video player.
		/// </summary>
		public int Volume
		{
			get
			{
				return m_nVolumeValue;
			}
			set
			{
				if (value != m_nVolumeValue)
				{
					// The value is stored even with no adjuster and applied when a source is set;
					// while muted, the new value reaches the adjuster at once.
					m_nVolumeValue = value;
					if (m_IVolumeAdj != null)
					{
						m_IVolumeAdj.Volume = value;
					}
				}
			}
		}

		private MediaPlayerViewCollection m_Views;
		/// <summary>
		/// Get views which bound to the current player.
		/// </summary>
		public MediaPlayerViewCollection Views
		{
			get
			{
				return m_Views;
			}
		}

		/// <summary>
		/// Get a audio infomation of current video
		/// </summary>
		public CWSAudioInfo AudioInfo
		{
			get{ return m_audInfo; }
		}

		/// <summary>
		/// Get a video infomation of current video
		/// </summary>
		public CWSVideoInfo VideoInfo
		{
			get{ return m_vidInfo; }
		}


		/// <summary>
		/// Occurs when the play status changes.
		/// </summary>
		public event MediaPlayerStatusChangedEventHandler StatusChanged
		{
			add
			{
				m_events.AddHandler(EVT_StatusChanged, value);
			}
			remove
			{
				m_events.RemoveHandler(EVT_StatusChanged, value);
			}
		}
		
		/// <summary>
		/// Occurs when the play progress changes.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged
		{
			add
			{
				m_events.AddHandler(EVT_ProgressChanged, value);
			}
			remove
			{
				m_events.RemoveHandler(EVT_ProgressChanged, value);
			}
		}
		
		/// <summary>
		/// Occurs when the playing is finished.
		/// </summary>
		public event EventHandler Completed
		{
			add
			{
				m_events.AddHandler(EVT_Completed, value);
			}
			remove
			{
				m_events.RemoveHandler(EVT_Completed, value);
			}
		}
		#endregion
		
		/// <summary>
		/// Keys for the shared handler list; each event has its own key.
		/// </summary>
		private static readonly object EVT_StatusChanged = new object();
		private static readonly object EVT_ProgressChanged = new object();
		private static readonly object EVT_Completed = new object();

		#region inner classes
		/// <summary>
		/// A collection of views which are bound to the player.
		/// </summary>
		public class MediaPlayerViewCollection : 
			DisposableObject,
			System.Collections.IList
		{
			private MediaPlayer m_parent;
			private IPlayerViewMgr m_pvMgr;
			private ArrayList m_collection;

			internal MediaPlayerViewCollection(MediaPlayer parent)
			{
				m_parent = parent;

				//view manager object
				m_pvMgr = parent.m_IPlayer.GetPlayerViewMgr();

				//views objects.
				int vcount = m_pvMgr.GetCount();
				m_collection = new ArrayList(vcount);
				if (vcount > 0)
				{
					//instance every views
					for (int i=0; i<vcount; ++i)
					{
						IPlayerView IPview = m_pvMgr.GetItem(i);
						MediaPlayerView mpview = new MediaPlayerView(parent, IPview);
						m_collection.Add(mpview);
					}
					//the first view is source view.
					this[0].IsSourceView = true;
				}
			}
			
			/// <summary>
			/// Release unmanaged resources.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// The parent link is dropped even when called from the finalizer.
				m_parent = null;

				if (disposing)
				{
					this.Clear();
				}

				//release the view manager instance.
				if (m_pvMgr != null)
				{
					Marshal.FinalReleaseComObject(m_pvMgr);
					m_pvMgr = null;
				}

				base.Dispose(disposing);
			}
		
			#region public operations
			/// <summary>
			/// Add a view into the view collection.
			/// </summary>
			/// <param name="parentWnd">Parent window handle.</param>
			/// <param name="rect">A struct designating the view bounds.</param>
			public MediaPlayerView Add(IntPtr parentWnd, RECT rect)
			{
				//create a new view via COM interface, and
				//bind it with client wnd.
				IPlayerView IPview = m_pvMgr.CreatePlayView(parentWnd, ref rect);

				//new view.
				MediaPlayerView mpview = new MediaPlayerView(m_parent, IPview);
				// The first view added to an empty collection becomes the source view.
				if (this.Count == 0)
					mpview.IsSourceView = true;
				m_collection.Add(mpview);
				return mpview;
			}
			/// <summary>
			/// Add a view into the view collection.
			/// </summary>
			/// <param name="parentWnd">Parent window handle.</param>
			public MediaPlayerView Add(IntPtr parentWnd, int left, int top, int width, int height)
			{
				RECT rect = RECT.FromXYWH(left, top, width, height);

				//create a new view via COM interface, and
				//bind it with client wnd.
				IPlayerView IPview = m_pvMgr.CreatePlayView(parentWnd, ref rect);

				//new view.
				MediaPlayerView mpview = new MediaPlayerView(m_parent, IPview);
				if (this.Count == 0)
					mpview.IsSourceView = true;
				m_collection.Add(mpview);
				return mpview;
			}

			/// <summary>
			/// Not supported.
			/// </summary>
			int System.Collections.IList.Add(object value)
			{
				throw new System.NotSupportedException();
			}
			
			/// <summary>
			/// Remove all views.
			/// </summary>
			public void Clear()
			{
				// remove all item from tail to head.
				for (int i = m_collection.Count-1; i >= 0; i--)
				{
					MediaPlayerView mpview = (MediaPlayerView) m_collection[i];

					//remove it from interop
					m_pvMgr.Remove(i);
					m_collection.RemoveAt(i);

					//release the interop instance at last.
					mpview.Dispose();
				}
				m_collection.Clear();
			}

			bool System.Collections.IList.Contains(object value)
			{
				return m_collection.Contains(value);
			}
			
			int System.Collections.IList.IndexOf(object value)
			{
				return m_collection.IndexOf(value);
			}
			
			/// <summary>
			/// Not supported
			/// </summary>
			void System.Collections.IList.Insert(int index, object value)
			{
				throw new System.NotSupportedException();
			}
			
			bool System.Collections.IList.IsFixedSize
			{
				get{ return false; }
			}
			
			bool System.Collections.IList.IsReadOnly
			{
				get{ return false; }
			}
			
			void System.Collections.IList.Remove(object value)
			{
				Remove((MediaPlayerView) value);
			}

			/// <summary>
			/// Determines the index of a specific media player view in the list.
			/// </summary>
			/// <param name="value">The object to locate in the list.</param>
			/// <returns>The index of value if it was found; otherwise -1.</returns>
			public int IndexOf(MediaPlayerView value)
			{
				return m_collection.IndexOf(value);
			}

			/// <summary>
			/// Determines whether the list contains a specific media player view.
			/// </summary>
			public bool Contains(MediaPlayerView value)
			{ 
				return m_collection.Contains(value);
			}

			/// <summary>
			/// Removes the given media player view from list.
			/// </summary>
			/// <param name="value">The view to be removed.</param>
			public void Remove(MediaPlayerView value)
			{
				int index = m_collection.IndexOf(value);
				if (index >= 0)
					this.RemoveAt(index);
			}
			
			/// <summary>
			/// Removes the specified media player view from the list.
			/// </summary>
			/// <param name="index">The zero-based index of the media player view to remove.</param>
			public void RemoveAt(int index)
			{
				MediaPlayerView mpview = (MediaPlayerView) m_collection[index];
				// Local and native lists are removed at the same index, so both must stay in the
				// same order.
				m_collection.RemoveAt(index);

				//remove it from interop
				m_pvMgr.Remove(index);

				//release the interop instance at last.
				mpview.Dispose();
			}
			#endregion
			
			/// <summary>
			/// Gets media player by index, readonly
			/// </summary>
			public MediaPlayerView this[int index]
			{
				get
				{
					return (MediaPlayerView) m_collection[index];
				}
				set
				{
					throw new System.NotSupportedException();
				}
			}
			/// <summary>
			/// Gets media player by index, readonly
			/// </summary>
			object System.Collections.IList.this[int index]
			{
				get
				{
					return m_collection[index];
				}
				set
				{
					throw new System.NotSupportedException();
				}
			}
			public void CopyTo(Array array, int index)
			{
				m_collection.CopyTo(array, index);
			}
			
			/// <summary>
			/// Get the number of items
			/// </summary>
			public int Count
			{
				get
				{ 
					return m_collection.Count;
				}
			}
			
			/// <summary>
			/// Get a value indicating whether the ICollection is synchronized. 
			/// </summary>
			public bool IsSynchronized 
			{
				get{ return m_collection.IsSynchronized; }
			}

			/// <summary>
			/// Get a object for synchronized the collection.
			/// </summary>
			public object SyncRoot
			{
				get{ return m_collection.SyncRoot; }
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return m_collection.GetEnumerator();
			}
		}
		#endregion
	}
}
