/*
 * Collects per-category item counts and byte sizes from an Android device and exposes each
 * category as a stat item. Load sends a request through the device session, and
 * GetStatistics_ResponseReceived handles the reply. That handler rebuilds each category from the
 * reply's nodes and derives combined message and media totals. SyncState reports whether the last
 * load succeeded, and SyncVersion rises on each successful reply and on each Reset so readers can
 * notice changes. StatItem holds one count, one size, two storage-specific sizes and a dirty flag
 * that stays set until the item is filled from a reply.
 */
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;

namespace App.Sms
{
    class DeviceStatisticsSync : IDataStatistics, IMobileReadSync
    {
		AndroidDevice _device;
		SyncState _syncstate;
		/// <summary>
		/// Incremented on every Reset and on every successful reply, so a reader holding an older
		/// value can tell the stat items have changed since.
		/// </summary>
		int _syncVersion;
		StatItem _statContacts;
		StatItem _statSms;
		StatItem _statMMS;
		StatItem _statMessages;
		StatItem _statAppInfo;
		StatItem _statPhotos;
		StatItem _statMusics;
		StatItem _statMovies;
		StatItem _statPlaylist;
		StatItem _statMedias;
		StatItem _statBooks;
		StatItem _statCalllog;
		StatItem _statEvents;

        const string XPATH_STATISTICS = "/msg/body[@ns='statistics']";

        internal DeviceStatisticsSync(AndroidDevice device)
        {
            _device = device;

			_statContacts = new StatItem();
            _statSms = new StatItem();
            _statMMS = new StatItem();
            _statMessages = new StatItem();
			_statPhotos = new StatItem();
            _statMovies = new StatItem();
            _statMusics = new StatItem();
            _statAppInfo = new StatItem();
            _statEvents = new StatItem();
            _statCalllog = new StatItem();
            _statMedias = new StatItem();
            _statPlaylist = new StatItem();
			_statBooks = new StatItem();

			// Registers a handler for statistics packets arriving on the session's dispatcher; the
			// reply to Load goes to GetStatistics_ResponseReceived instead.
			_device.Session.PacketDispatcher.AddHandler(PacketFactory.GetPacketTag(IQResponsePacket.RESPONSE_STATISTICS),
				new ReceivePacketHandler(Statistics_ResponseReceived));
        }


        void Statistics_ResponseReceived(object sender, XmlElement packet)
        {
            if (packet == null) return;
        }

		/// <summary>
		/// Zeroes every category in place, marks each one dirty and returns SyncState to NoSync;
		/// references handed out earlier therefore see the zeroed values.
		/// </summary>
		internal void Reset()
		{
			++_syncVersion;
			_syncstate = SyncState.NoSync;
			_statContacts.Reset();
			_statSms.Reset();
			_statMMS.Reset();
			_statMessages.Reset();
			_statPhotos.Reset();
			_statMovies.Reset();
			_statMusics.Reset();
			_statAppInfo.Reset();
			_statEvents.Reset();
			_statCalllog.Reset();
			_statMedias.Reset();
			_statPlaylist.Reset();
			_statBooks.Reset();
		}

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
			// GetMediaLength sends the request, the reply is delivered to
			// GetStatistics_ResponseReceived, and the caller's callback and userState are passed
			// along with it.
			return DeviceInfoRequests.GetMediaLength(_device.Session,
						new IQResponseEventHandler(GetStatistics_ResponseReceived), callback, userState);
        }

		void GetStatistics_ResponseReceived(object sender, IQResponseEventArgs e)
		{
			// Only a reply of type response is applied; any other state sets Failed and leaves the
			// version and stored values unchanged.
			if (e.State == IQResponseType.response)
			{
				StatisticsResponse result = e.GetResponse<StatisticsResponse>();

				// A reply without deviceinfo leaves every category as it was, yet still counts as
				// completed below.
				if (result.deviceinfo != null)
				{
					// These categories get new StatItem objects, so an IStatItem fetched before
					// the sync keeps the old numbers; read the properties again afterwards.
					_statContacts = new StatItem(result.deviceinfo.contact);
					_statSms = new StatItem(result.deviceinfo.sms);
					_statMMS = new StatItem(result.deviceinfo.mms);
					// Messages is a derived total updated in place: 10 SMS of 2,000 bytes and 3
					// MMS of 50,000 bytes give 13 items and 52,000 bytes.
					_statMessages.Count = _statSms.Count + _statMMS.Count;
					_statMessages.Size = _statSms.Size + _statMMS.Size;
					_statMessages.IsDirtied = false;

					_statPhotos = new StatItem(result.deviceinfo.image);
					_statMovies = new StatItem(result.deviceinfo.video);
					_statMusics = new StatItem(result.deviceinfo.audio);
					_statAppInfo = new StatItem(result.deviceinfo.allinstalledappinfo);
					_statEvents = new StatItem(result.deviceinfo.events);
					_statCalllog = new StatItem(result.deviceinfo.calllog);
					// Medias sums music and video only, so 200 songs plus 15 videos gives a count
					// of 215, with photos left out.
					_statMedias.Count = _statMusics.Count + _statMovies.Count;
					_statMedias.Size = _statMusics.Size + _statMovies.Size;
				}
				// The version rises on any successful reply, whether or not deviceinfo was
				// present.
				++_syncVersion;
				_syncstate = SyncState.Completed;
			}
			else
				_syncstate = SyncState.Failed;
		}

        public SyncState SyncState { get { return _syncstate; } }

		public int SyncVersion { get { return _syncVersion; } }

		public MobileSyncMethods SupportSyncMethods
		{
		    get { return MobileSyncMethods.Load; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.CriticalData; }
		}

		public IStatItem Contacts
        {
			get { return _statContacts; }
        }

		public IStatItem Sms
		{
			get { return _statSms; }
		}

		public IStatItem MMS
		{
			get { return _statMMS; }
		}

		public IStatItem Messages
		{
			get { return _statMessages; }
		}

		public IStatItem AppInfo
		{
			get { return _statAppInfo; }
		}

		public IStatItem Photos
        {
			get { return _statPhotos; }
        }

		public IStatItem Musics
		{
			get { return _statMusics; }
		}

		public IStatItem Movies
		{
			get { return _statMovies; }
		}

		public IStatItem Calllog
        {
			get { return _statCalllog; }
        }

		public IStatItem Events
		{
			get { return _statEvents; }
		}

		public IStatItem Playlists
		{
			get { return _statPlaylist; }
		}

		public IStatItem Medias
		{
			get { return _statMedias; }
		}

		public IStatItem Books
		{
			get { return _statBooks; }
		}

    }

	/// <summary>
	/// Holds one category's item count and total size in bytes, two further storage sizes read from
	/// the node, and a dirty flag.
	/// </summary>
	internal class StatItem : IStatItem, IstateItemEx
	{
        long _size; //Size in bytes.
        int _count; //count in numbers.
        long _sdsize;
        long _sdextsize;

        /// <summary>
        /// Starts true and only the node constructor clears it, so an item built empty or from a
        /// count and size alone reads as unsynced until IsDirtied is set false.
        /// </summary>
        bool _dirtied = true;
		
		public StatItem()
		{
		}

		public StatItem(StatisticsResponse.StatNode node)
		{
			_count = node.length;
			// The node size is already a long, so a large size in bytes does not overflow.
			_size = node.size;
			_sdsize = node.sdPathSize;
			_sdextsize = node.sdextPathSize;
			_dirtied = false;
		}

		/// <summary>
		/// Leaves both storage sizes at zero and the item dirty.
		/// </summary>
		public StatItem(int count, long size)
		{
			_count = count;
			_size = size;
		}

		/// <summary>
		/// Puts the item back in the same state as a new empty StatItem.
		/// </summary>
		public void Reset()
		{
			_count = 0;
			_size = 0;
			_sdsize = 0;
			_sdextsize = 0;
			_dirtied = true;
		}

		public long Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}

		public int Count
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
			}
        }

		public long SDSize
		{
			get
			{
				return _sdsize;
			}
			set
			{
				_sdsize = value;
			}
		}

		public long SDExtSize
		{
			get
			{
				return _sdextsize;
			}
			set
			{
				_sdextsize = value;
			}
		}

        public bool IsDirtied
        {
            get
            {
		        return _dirtied;
            }
			set
			{
				_dirtied = value;
			}
        }
    }
}
