using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter converts the input audio format to the output audio format.
	/// </summary>
	public class AudioProcess : DisposableObject, IAudioSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		protected IAudioSource source = null;

		/// <summary>
		/// The IAudioProcess interface.
		/// </summary>
		protected IAudioProcess intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		protected bool inputInited = false;

		/// <summary>
		/// Construct a AudioProcess object.
		/// </summary>
		/// <param name="source"></param>
		public AudioProcess(IAudioSource source)
		{
			// The source is stored only. The audio input is connected on the first AudioStream
			// request.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CAudioProcess, null,
				0, mmids.IID_IAudioProcess, out o);
			// A nonzero result throws, so intf is set in every constructed object.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CAudioProcess Failed!", hr);
			}

			intf = (IAudioProcess)o;
		}

		/// <summary>
		/// Initialize the input for the intf.
		/// </summary>
		/// <returns></returns>
		protected bool InitInput()
		{
			// This connects once. It returns false once disposed, because intf is null.
			if (!inputInited && intf != null)
			{
				IMediaStream stream = null;
				if(source != null)
				{
					stream = source.AudioStream;
				}
				
				IAudioInput input = intf as IAudioInput;
				if (input != null)
				{
					input.SetAudioInput(stream);
					// The flag is set once input is handed over, regardless of SetAudioInput's
					// result.
					inputInited = true;
				}
				if(stream != null)
				{
					// This releases the reference returned by the upstream AudioStream getter.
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
				// intf is cleared before release, so AudioStream returns null afterwards.
				intf = null;
				Marshal.FinalReleaseComObject(o);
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
				// A new source is wired in at once only if the old input was connected. Otherwise
				// it is wired lazily.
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
						// Each call returns a fresh stream reference that the caller must release.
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
		/// Get / set output sample rate.
		/// </summary>
		public int SampleRate
		{
			get
			{
				return intf.GetSampleRate();
			}
			set
			{
				// The value is passed unchecked to the native object. It throws
				// NullReferenceException after Dispose.
				intf.SetSampleRate(value);
			}
		}

		/// <summary>
		/// Get / Set if the output is mono or stereo.
		/// </summary>
		public int Channels
		{
			get
			{
				return intf.GetChannels();
			}
			set
			{
				intf.SetChannels(value);
			}
		}
	}
}
