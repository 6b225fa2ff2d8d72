using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter is used to capture current video frame.
	/// </summary>
	public class VideoPreview : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoPreview interface.
		/// </summary>
		private IVideoPreview intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoPreview object.
		/// </summary>
		/// <param name="source"></param>
		public VideoPreview(IVideoSource source)
		{
			// The source is held only. It is connected when the output stream is first requested.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoPreview, null,
				0, mmids.IID_IVideoPreview, out o);
			// Construction throws with the native code if the preview object cannot be created.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoPreview Failed!", hr);
			}

			intf = (IVideoPreview)o;
		}

		/// <summary>
		/// Dispose object.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && intf != null)
			{
				object o = intf;
				// intf is nulled first, so later VideoStream calls return null and GetFrame throws
				// NullReferenceException.
				intf = null;
				Marshal.FinalReleaseComObject(o);
			}

			base.Dispose (disposing);
		}

		/// <summary>
		/// Initialize the input for the intf.
		/// </summary>
		/// <returns></returns>
		protected bool InitInput()
		{
			// This connects once. It returns false after Dispose.
			if (!inputInited)
			{
				if (intf != null)
				{
					IMediaStream stream = null;
					if (source != null)
					{
						stream = source.VideoStream;
					}

					IVideoInput input = intf as IVideoInput;
					if (input != null)
					{
						input.SetVideoInput(stream);
						// The flag is set once input is handed over. The HRESULT is not checked.
						inputInited = true;
					}
					if (stream != null)
					{
						// This releases the upstream stream reference after handing it on.
						Marshal.ReleaseComObject(stream);
					}
				}
			}

			return inputInited;
		}

		#region IVideoSource Members

		/// <summary>
		/// The source for this object.
		/// </summary>
		public IVideoSource Source
		{
			get
			{
				return source;
			}
			set
			{
				// This compares references. The input is replaced only if already connected.
				if(value != source)
				{
					source = value;
					if(inputInited)
					{
						inputInited = false;
						InitInput();
					}
				}
			}
		}

		/// <summary>
		/// The output stream.
		/// </summary>
		public IMediaStream VideoStream
		{
			get
			{
				if(InitInput())
				{
					IMediaStream stream = null;
					IVideoOutput output = intf as IVideoOutput;
					if(output != null)
					{
						// This returns a new reference per call, owned by the caller.
						stream = output.GetVideoOutput();
					}

					return stream;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Get current frame.
		/// </summary>
		/// <returns>the frame data.</returns>
		public IDibImage GetFrame()
		{
			// This returns the native frame object directly. Its content depends on what has
			// passed through the chain.
			return intf.GetFrame();
		}
	}
}
