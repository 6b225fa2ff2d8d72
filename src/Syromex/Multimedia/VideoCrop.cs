using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter crops the input video frame to the user specified.
	/// </summary>
	public class VideoCrop : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoCrop interface.
		/// </summary>
		private IVideoCrop intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoCrop object.
		/// </summary>
		/// <param name="source"></param>
		public VideoCrop(IVideoSource source)
		{
			// The source is stored only. The native input is set on the first VideoStream access.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoCrop, null,
				0, mmids.IID_IVideoCrop, out o);
			// A nonzero result throws, so a constructed object always has intf.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoCrop Failed!", hr);
			}

			intf = (IVideoCrop)o;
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
				// intf is nulled before release, so InitInput reports false after disposal.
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
			// The connection is made once. It fails only if disposed or if the object lacks
			// IVideoInput.
			if (!inputInited && intf != null)
			{
				IMediaStream stream = null;
				if(source != null)
				{
					stream = source.VideoStream;
				}
				
				IVideoInput input = intf as IVideoInput;
				if (input != null)
				{
					input.SetVideoInput(stream);
					inputInited = true;
				}
				if(stream != null)
				{
					// This drops the upstream stream reference after handing it to the native
					// crop.
					Marshal.ReleaseComObject(stream);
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
				// A new source is wired in immediately only if the old one was already connected.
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
						// This returns a fresh reference each call, for the caller to release.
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
		/// Crop rectangle from source
		/// </summary>
		public Rectangle CropRect
		{
			set
			{
				// The Rectangle is converted to the native RECT layout before the call. The getter
				// converts it back.
				RECT rect = new RECT(value);
				intf.SetCropRect(rect);
			}
			get
			{
				return intf.GetCropRect().ToRectangle();
			}
		}
	}
}
