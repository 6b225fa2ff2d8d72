/*
 * Holds counts and sizes for twelve categories of device data, one StatItem each, handed out
 * read-only as IStatItem. Reset raises the version, sets the state back to None and clears every
 * category in place. Load reads nothing from the device and only reports completion through a
 * dummy task. The object declares read support and the Load method only.
 */
using ZALRELIN.Device;

namespace MobileSync
{
	internal class MobileStatistics : IDataStatistics, IMobileReadSync
	{
		private BackupMobileDevice device;

		private SyncState syncState;

		/// <summary>
		/// Raised by every Reset, so a caller holding an older value can tell the figures were
		/// cleared since it read them.
		/// </summary>
		private int syncVersion;

		private StatItem contacts;

		private StatItem sms;

		private StatItem mms;

		private StatItem photos;

		private StatItem musics;

		private StatItem movies;

		private StatItem appInfo;

		private StatItem calllog;

		private StatItem events;

		private StatItem medias;

		private StatItem playlists;

		private StatItem books;

		/// <summary>
		/// Every category starts from the parameterless StatItem, so it is zero and marked dirty
		/// until filled.
		/// </summary>
		internal MobileStatistics(BackupMobileDevice device)
			: base()
		{
			this.device = device;
			this.contacts = new StatItem();
			this.sms = new StatItem();
			this.mms = new StatItem();
			this.photos = new StatItem();
			this.movies = new StatItem();
			this.musics = new StatItem();
			this.appInfo = new StatItem();
			this.events = new StatItem();
			this.calllog = new StatItem();
			this.medias = new StatItem();
			this.playlists = new StatItem();
			this.books = new StatItem();
		}

		internal void Reset()
		{
			// The first Reset moves the version from 0 to 1. The value wraps on overflow, because
			// the code runs unchecked.
			this.syncVersion++;
			this.syncState = SyncState.None;
			this.contacts.Reset();
			this.sms.Reset();
			this.mms.Reset();
			this.photos.Reset();
			this.movies.Reset();
			this.musics.Reset();
			this.appInfo.Reset();
			this.events.Reset();
			this.calllog.Reset();
			this.medias.Reset();
			this.playlists.Reset();
			this.books.Reset();
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			// No device read happens; the callback and user state go to a DummyAsyncTask.
			return new DummyAsyncTask(false, callback, userState);
		}

		public SyncState SyncState
		{
			get
			{
				return this.syncState;
			}
		}

		public int SyncVersion
		{
			get
			{
				return this.syncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Read;
			}
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.Load;
			}
		}

		/// <summary>
		/// Each property returns the live StatItem rather than a copy, so a Reset shows through to
		/// callers that already hold it.
		/// </summary>
		public IStatItem Contacts
		{
			get
			{
				return this.contacts;
			}
		}

		public IStatItem Sms
		{
			get
			{
				return this.sms;
			}
		}

		public IStatItem MMS
		{
			get
			{
				return this.mms;
			}
		}

		public IStatItem AppInfo
		{
			get
			{
				return this.appInfo;
			}
		}

		public IStatItem Photos
		{
			get
			{
				return this.photos;
			}
		}

		public IStatItem Musics
		{
			get
			{
				return this.musics;
			}
		}

		public IStatItem Movies
		{
			get
			{
				return this.movies;
			}
		}

		public IStatItem Calllog
		{
			get
			{
				return this.calllog;
			}
		}

		public IStatItem Events
		{
			get
			{
				return this.events;
			}
		}

		public IStatItem Playlists
		{
			get
			{
				return this.playlists;
			}
		}

		public IStatItem Medias
		{
			get
			{
				return this.medias;
			}
		}

		public IStatItem Books
		{
			get
			{
				return this.books;
			}
		}
	}
}
