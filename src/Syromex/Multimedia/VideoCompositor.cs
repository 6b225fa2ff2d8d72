using System;
using System.Collections.Generic;
using Syromex.Multimedia.Interfaces;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// This filter composes the input video frames.
	/// </summary>
	public class VideoCompositor : DisposableObject, IVideoSource
	{
		/// <summary>
		/// The source for this object.
		/// </summary>
		private IVideoSource source = null;

		/// <summary>
		/// The IVideoCompositor interface.
		/// </summary>
		private IVideoCompositor intf = null;

		/// <summary>
		/// Whether the input has been initied.
		/// </summary>
		private bool inputInited = false;

		/// <summary>
		/// Construct a VideoCompositor object.
		/// </summary>
		/// <param name="source"></param>
		public VideoCompositor(IVideoSource source)
		{
			// The source is stored only. The compositor input is connected on the first
			// VideoStream request.
			this.source = source;

			object o = null;
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CVideoCompositor, null,
				0, mmids.IID_IVideoCompositor, out o);
			// A nonzero result aborts construction with that code.
			if(hr != 0)
			{
				throw new CreateInterfaceException("Create Interface Object CLSID_CVideoCompositor Failed!", hr);
			}

			intf = (IVideoCompositor)o;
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
				// intf is cleared first, so stream requests return null after disposal. Item
				// methods throw NullReferenceException.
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
			// The input is connected at most once per source. A disposed object never connects.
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
						// The flag is set once input is handed over. The HRESULT is not examined.
						inputInited = true;
					}
					if (stream != null)
					{
						// This releases the reference from the upstream getter. The compositor
						// keeps no managed copy.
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
				// This compares references. Rewiring happens only if the input was already
				// connected.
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
						// Each access returns a new stream reference that the caller must release.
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
		/// Add a composition item from a media stream.
		/// </summary>
		/// <param name="iMediaStream">the media stream.</param>
		/// <returns>the added item.</returns>
		public IVideoCompositonItem AddByMediaStream(IMediaStream iMediaStream)
		{
			// Items are added to the native compositor directly. The returned item comes straight
			// from it.
			return intf.AddByMediaStream(iMediaStream);
		}

		/// <summary>
		/// Add a composition item from a file.
		/// </summary>
		/// <param name="fileName">the file name.</param>
		/// <returns>the added item.</returns>
		public IVideoCompositonItem AddByFileName(string fileName)
		{
			return intf.AddByFileName(fileName);
		}

		/// <summary>
		/// Add a composition item from a bitmap.
		/// </summary>
		/// <param name="iDibImage">the bitmap.</param>
		/// <returns>the added item.</returns>
		public IVideoCompositonItem AddByBitmap(IDibImage iDibImage)
		{
			return intf.AddByBitmap(iDibImage);
		}

		/// <summary>
		/// Get the count of composition items.
		/// </summary>
		/// <returns>the item count.</returns>
		public int GetCount()
		{
			return intf.GetCount();
		}

		/// <summary>
		/// Get the composition item at the index.
		/// </summary>
		/// <param name="nIndex">the item index.</param>
		/// <returns>the item.</returns>
		public IVideoCompositonItem GetItem(int nIndex)
		{
			// The index is passed through unchecked. Its valid range is whatever GetCount reports.
			return intf.GetItem(nIndex);
		}

		/// <summary>
		/// Remove a composition item.
		/// </summary>
		/// <param name="iVideoCompositonItem">the item to remove.</param>
		/// <returns>the result code.</returns>
		public int Remove(IVideoCompositonItem iVideoCompositonItem)
		{
			// The native result code is returned as is, not turned into an exception.
			return intf.Remove(iVideoCompositonItem);
		}
	}
}
