using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;
using System.Drawing;
using VideoZoomMode = ZALRELIN.Device.EPVideoResizeStyle;
using VideoInterpolationMode = ZALRELIN.Device.EPVideoInterpolationStyle;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter resize the input video by resample the input video.
	/// </summary>
	public class VideoResizer : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoResizer interface.
		/// </summary>
		private IVideoResizer intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoResizer object.
		/// </summary>
		/// <param name="source"></param>
		public VideoResizer(IVideoSource source)
		{
			// The source is only stored here. It is connected lazily on the first request for the
			// output stream, so building a chain in any order costs nothing native.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoResizer, null,
					0, mmids.IID_IVideoResizer, out o);
			// Any nonzero result aborts construction, so a constructed object always holds a
			// native resizer.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoResizer Failed!", hr);
			}

			intf = (IVideoResizer)o;
		}

		/// <summary>
		/// Initialize the input for the intf.
		/// </summary>
		/// <returns></returns>
		protected bool InitInput()
		{
			// This runs once per source. It returns false after Dispose, because intf is null by
			// then.
			if (!inputInited && intf != null)
			{
				IMediaStream stream = null;
				if(source != null)
				{
					// A null source still reaches SetVideoInput, as a null stream.
					stream = source.VideoStream;
				}
				
				IVideoInput input = intf as IVideoInput;
				if (input != null)
				{
					input.SetVideoInput(stream);
					// The flag is set whenever the interface accepts input. The result of
					// SetVideoInput is not checked.
					inputInited = true;
				}
				if(stream != null)
				{
					// This drops the reference that the upstream VideoStream getter handed out.
					// This wrapper keeps no managed hold on the upstream stream.
					Marshal.ReleaseComObject(stream);
				}
			}

			return inputInited;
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
				// intf is cleared before release, so later VideoStream calls return null instead
				// of touching a released object.
				intf = null;
				Marshal.FinalReleaseComObject(o);
			}

			base.Dispose (disposing);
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
				// This compares references. Rewiring happens only if the input was already
				// connected; otherwise the next VideoStream call picks up the new source.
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
						// Each call returns a fresh stream reference. The caller must release it,
						// as InitInput does for its own upstream.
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

		/// <summary>
		/// Zoomed bitmap size
		/// </summary>
		public Size OutputSize
		{
			set
			{
				// This goes straight to the native object and throws NullReferenceException after
				// Dispose.
				intf.SetOutputSize(value.Width, value.Height);
			}
			get
			{
				int cx = 0;
				int cy = 0;
				intf.GetOutputSize(out cx, out cy);
				return new Size(cx, cy);
			}
		}

		/// <summary>
		/// zoom quality level
		/// </summary>
		public VideoInterpolationMode InterpolationMode
		{
			set
			{
				intf.SetInterpolationMode(value);
			}
			get
			{
				return intf.GetInterpolationMode();
			}
		}

		/// <summary>
		/// zoom mode
		/// </summary>
		public VideoZoomMode ZoomMode
		{
			set
			{
				intf.SetResizeMode(value);
			}
			get
			{
				return intf.GetResizeMode();
			}
		}

		#endregion
	}
}
