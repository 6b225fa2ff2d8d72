using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter calls back before or after the input video decoded.
	/// </summary>
	public class VideoCopy : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoCopy interface.
		/// </summary>
		private IVideoCopy intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoCopy object.
		/// </summary>
		/// <param name="source"></param>
		public VideoCopy(IVideoSource source)
		{
			// The source is held only. It is attached on the first VideoStream request.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoCopy, null,
				0, mmids.IID_IVideoCopy, out o);
			// Construction fails with the native result code if the copy object cannot be created.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoCopy Failed!", hr);
			}

			intf = (IVideoCopy)o;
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
				// intf is cleared before the final release, so later stream requests return null.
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
			// This runs once. It returns false once disposed.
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
					// The flag is set once input is handed over, whatever SetVideoInput returns.
					inputInited = true;
				}
				if(stream != null)
				{
					// This releases the reference taken from source.VideoStream. This object keeps
					// none.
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
				// This compares references. The input is rebuilt only if it was already connected.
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
						// Each call yields a new stream reference. The caller is responsible for
						// releasing it.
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
		/// Whether need copy frame data.
		/// </summary>
		public bool NeedCopyFrame
		{
			set
			{
				intf.SetNeedCopyFrame(value);
			}
			get
			{
				return intf.GetNeedCopyFrame();
			}
		}
	}
}
