using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter drops or inserts the input video to adjust the output frame rate.
	/// </summary>
	public class VideoSlider : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoSlider interface.
		/// </summary>
		private IVideoSlider intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoSlider object.
		/// </summary>
		/// <param name="source"></param>
		public VideoSlider(IVideoSource source)
		{
			// The source is stored only. It is connected on the first VideoStream request.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoSlider, null,
				0, mmids.IID_IVideoSlider, out o);
			// A nonzero result throws, so intf is never null in a constructed object.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoSlider Failed!", hr);
			}

			intf = (IVideoSlider)o;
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
				// intf is nulled first, so InitInput returns false and VideoStream returns null
				// after disposal.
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
			// The input is connected once. Later calls just report whether that happened.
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
					// The flag records that the input was handed over. The HRESULT from SetVideoInput
					// is not used.
					inputInited = true;
				}
				if(stream != null)
				{
					// This releases the stream reference obtained from the upstream getter right
					// after passing it on.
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
				// This is a reference comparison. A new source replaces the old input only if the
				// input was already connected.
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
						// This returns a new stream reference each call, which the caller owns and
						// releases.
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
		/// Output output frame rate.
		/// </summary>
		public double OutputFrameRate
		{
			set
			{
				// The rate is passed to the native slider unchanged. It throws
				// NullReferenceException after Dispose.
				intf.SetOutputFrameRate(value);
			}
			get
			{
				return intf.GetOutputFrameRate();
			}
		}

		/// <summary>
		/// Align time of first video frame to the audio.
		/// </summary>
		public bool AlignHead
		{
			set
			{
				intf.SetAlignHead(value);
			}
			get
			{
				return intf.GetAlignHead();
			}
		}
	}
}
