using System.Collections.Generic;

namespace ZALRELIN.Device.MtpPlatform
{
	/// <summary>
	/// A playlist object on an MTP device: the object ids of its tracks, read from the device and
	/// written back through MethodAdape.
	/// </summary>
	public class MtpPlayList : MtpObject
	{
		private List<string> tracks = new List<string>();

		/// <summary>
		/// A playlist found on the device.
		/// </summary>
		public MtpPlayList(MtpObject playlist)
			: base(playlist.MTPDevice, playlist.Parent, playlist.FullPath, playlist.ObjectID, false)
		{
			mfile_type = MTP_File_Type.MTP_playlist;
		}

		/// <summary>
		/// A playlist named name in the folder parent; objectId is null until it is created.
		/// </summary>
		public MtpPlayList(MtpDevice device, MtpObject parent, string name, string objectId)
			: base(device, parent, name, objectId, false)
		{
			mfile_type = MTP_File_Type.MTP_playlist;
		}

		/// <summary>
		/// The object ids of the tracks, in playlist order, as the device holds them.
		/// </summary>
		public List<string> readMtpPlayList()
		{
			tracks = MethodAdape.ReadPlaylistFile(this);
			return new List<string>(tracks);
		}

		/// <summary>
		/// The tracks that the next update writes.
		/// </summary>
		public void addPlayListItem(List<string> trackIds)
		{
			tracks = new List<string>(trackIds);
		}

		/// <summary>
		/// Creates the playlist on the device with the tracks; its object id is the new object's.
		/// </summary>
		public bool createPlayList(List<string> trackIds)
		{
			tracks = new List<string>(trackIds);
			string newId;
			bool created = MethodAdape.CreatePlaylist(this, tracks, out newId);
			if (created)
			{
				objectid = newId;
			}
			return created;
		}

		/// <summary>
		/// Writes the tracks to the playlist on the device.
		/// </summary>
		public bool updatePlayList()
		{
			return MethodAdape.UpdatePlaylist(this, tracks);
		}
	}
}
