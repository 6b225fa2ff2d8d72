using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter slides the input audio to adjust the correct position..
	/// </summary>
	public class AudioSlider : DisposableObject, IAudioSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		protected IAudioSource source = null;

		/// <summary>
		/// The IAudioSlider interface.
		/// </summary>
		protected IAudioSlider intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		protected bool inputInited = false;

		/// <summary>
		/// Construct a AudioSlider object.
		/// </summary>
		/// <param name="source"></param>
		public AudioSlider(IAudioSource source)
		{
			// The source is held only. It is attached on the first AudioStream request.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CAudioSlider, null,
				0, mmids.IID_IAudioSlider, out o);
			// Construction fails with the native code if the slider cannot be created.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CAudioSlider Failed!", hr);
			}

			intf = (IAudioSlider)o;
		}

		/// <summary>
		/// Initialize the input for the intf.
		/// </summary>
		/// <returns></returns>
		protected bool InitInput()
		{
			// This connects at most once per source. It returns false after Dispose.
			if (!inputInited)
			{
				if (intf != null)
				{
					IMediaStream stream = null;
					if (source != null)
					{
						stream = source.AudioStream;
					}

					IAudioInput input = intf as IAudioInput;
					if (input != null)
					{
						input.SetAudioInput(stream);
						// The flag is set once input is handed over. The HRESULT is not used.
						inputInited = true;
					}
					if (stream != null)
					{
						// This drops the upstream stream reference after passing it to the native
						// slider.
						Marshal.ReleaseComObject(stream);
					}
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
			if(disposing)
			{
				if (intf != null)
				{
					object o = intf;
					// intf is nulled before the final release, so later output requests return
					// null.
					intf = null;
					Marshal.FinalReleaseComObject(o);
				}
			}

			base.Dispose (disposing);
		}

		#region IAudioSource Members

		/// <summary>
		/// The source for this object.
		/// </summary>
		public IAudioSource Source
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
		public IMediaStream AudioStream
		{
			get
			{
				if(InitInput())
				{
					IMediaStream stream = null;
					IAudioOutput output = intf as IAudioOutput;
					if(output != null)
					{
						// This returns a new reference per call, which the caller releases.
						stream = output.GetAudioOutput();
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
		/// Align time of first audio frame to the video.
		/// </summary>
		public bool AlignHead
		{
			get
			{
				return intf.GetAlignHead();
			}
			set
			{
				// The flag goes straight to the native slider. It throws NullReferenceException
				// after Dispose.
				intf.SetAlignHead(value);
			}
		}
	}
}
