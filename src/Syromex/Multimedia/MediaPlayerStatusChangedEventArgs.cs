using System;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Provides data for the MediaPlayer.StatusChanged event.
	/// </summary>
	public class MediaPlayerStatusChangedEventArgs : EventArgs
	{
		private MediaPlayerStatus m_newStatus;
		private MediaPlayerStatus m_oldStatus;

		/// <summary>
		/// Constructor
		/// </summary>
		public MediaPlayerStatusChangedEventArgs(MediaPlayerStatus oldStatus, MediaPlayerStatus newStatus)
		{
			m_oldStatus = oldStatus;
			m_newStatus = newStatus;
		}

		/// <summary>
		/// Gets the old status of media player.
		/// </summary>
		public MediaPlayerStatus OldStatus
		{
			get
			{
				// The status held before the change; it always differs from NewStatus when raised
				// by the player.
				return m_oldStatus;
			}
		}

		/// <summary>
		/// Gets the new status of media player.
		/// </summary>
		public MediaPlayerStatus NewStatus
		{
			get
			{
				return m_newStatus;
			}
		}
	}
}
