using System;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	/// <summary>
	/// View object which is bound to media player.
	/// </summary>
	public class MediaPlayerView : DisposableObject
	{
		MediaPlayer m_player;
		IPlayerView m_IPlayView;

		bool m_sourceView;

		/// <summary>
		/// The view takes ownership of the interop object and releases it on Dispose.
		/// </summary>
		internal MediaPlayerView(MediaPlayer player, IPlayerView view)
		{
			m_player = player;
			m_IPlayView = view;
		}
		
		protected override void Dispose(bool disposing)
		{
			//release the interop instance.
			if (m_IPlayView != null)
			{
				// After this, Hwnd, ParentHwnd and Bounds can no longer be used.
				Marshal.FinalReleaseComObject(m_IPlayView);
				m_IPlayView = null;
			}

			base.Dispose (disposing);
		}

		/// <summary>
		/// Get player object which bound by this view.
		/// </summary>
		public MediaPlayer Player
		{
			get
			{
				return m_player;
			}
		}

		/// <summary>
		/// Get the current bound window handle.
		/// </summary>
		public IntPtr Hwnd
		{
			get
			{
				return m_IPlayView.GetWND();
			}
		}
		
		/// <summary>
		/// Parent window handle
		/// </summary>
		public IntPtr ParentHwnd
		{
			get
			{
				return m_IPlayView.GetParentWND();
			}
		}

		/// <summary>
		/// Get current layout rect.
		/// </summary>
		public RECT Bounds
		{
			get
			{
				return m_IPlayView.GetRect();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether view is the source view .
		/// </summary>
		public bool IsSourceView
		{
			get
			{
				return m_sourceView;
			}
			set
			{
				// Only a local flag; the native view is not told.
				m_sourceView = value;
			}
		}
	}
}
