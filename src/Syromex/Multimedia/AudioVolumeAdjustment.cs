using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter sets the volume of the input audio.
	/// </summary>
	public class AudioVolumeAdjustment : DisposableObject, IAudioSource
	{
		private IAudioSource source = null;
		private IVolumeSetting intf = null;
		private bool inputInited = false;

		public AudioVolumeAdjustment(IAudioSource source)
		{
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVolumeSetting, null,
				0, mmids.IID_IVolumeSetting, out o);
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVolumeSetting Failed!", hr);
			}

			intf = (IVolumeSetting)o;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && intf != null)
			{
				object o = intf;
				intf = null;
				Marshal.FinalReleaseComObject(o);
			}

			base.Dispose (disposing);
		}

		protected bool InitInput()
		{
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
					inputInited = true;
				}
				if(stream != null)
				{
					Marshal.ReleaseComObject(stream);
				}
			}

			return inputInited;
		}

		public IAudioSource Source
		{
			get
			{
				return source;
			}
			set
			{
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

		public IMediaStream AudioStream
		{
			get
			{
				if(InitInput())
				{
					IAudioOutput output = intf as IAudioOutput;
					return output != null ? output.GetAudioOutput() : null;
				}
				return null;
			}
		}

		/// <summary>
		/// Volume in percent; 100 keeps the input level and 0 silences it.
		/// </summary>
		public int Volume
		{
			get
			{
				return intf.GetVolume();
			}
			set
			{
				intf.SetVolume(value);
			}
		}
	}
}
