/*
 * Moves one media file to the destination, optionally downloading it to a local cache and
 * converting it first. TransferMedia drives the sequence: CheckConvertMedia prepares a converted
 * or cached file, then the chosen source is uploaded with destMedia.Put. stepCount and currentStep
 * split progress into equal phases for download, conversion and upload. Outside a transaction the
 * upload is awaited and the stream is disposed on return; inside one the stream stays in
 * uploadSource until SafeUploadComplete closes it on the main thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;
using DORLAVIO.Localization;
using MonoMac.Foundation;
using MonoMac.AppKit;
using ZALRELIN.Conversion;
using ZALRELIN.Configuration.MT;

namespace MobileTrans
{
	public class TransferMediaDetailItem : TransferDetailItem
	{
		public TransferMediaDetailItem(TransferListItem parentItem, int nItemID, string strTitle, int nOwnerID, object transferObject) 
			:base(parentItem, nItemID, strTitle, nOwnerID, transferObject)
		{
		}

		/// <summary>
		/// Returns false only when downloading a non-local source fails. A failed conversion is not
		/// an error: convertedFileName then falls back to the cached file, or to empty for a local
		/// file whose path is missing, which later selects the device stream.
		/// </summary>
		private bool CheckConvertMedia(IRootTransferTask rootTask, IMobileDevice sourceDevice,
			IFileMedia sourceMedia, string sourcefileName, IMediaCapacitability destMediaMgr, bool needConvert, out string convertedFileName)
		{
			convertedFileName = null;
			if (needConvert)
			{
                string srcCachedFile = string.Empty;

				// Each phase adds one to stepCount: conversion here and download below, with the
				// upload counted by the caller's initial 1.
				++stepCount;
				if (sourceMedia.StoreMedium == StoreMedium.Local)
				{
					string fileName = sourceMedia.Path;
					if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
					{
						srcCachedFile = fileName;
					}
				}
				else
				{
					++stepCount;
					
					srcCachedFile = TransferUtils.GetCacheFile(rootTask.TransferCachePath, sourcefileName);
					curTask = sourceMedia.Get(new FileStorage(srcCachedFile), null, this);
					curTask.ProgressChanged += OnMediaProgress;
					// A failed download marks the item Failed and stops; TransferMedia's finally
					// block then rolls back the destination.
					if (!curTask.WaitDone())
					{
						curTask = null;
						Step = DetialStepStates.Failed;
						FailToolTip = ML.GetText("INF_Transfer_Error_File","Error file!");
						return false;
					}
					curTask = null;
					++currentStep;
				}
				Step = DetialStepStates.Converting;
				var task = StartConvertFile(sourceMedia, srcCachedFile, destMediaMgr);
				task.ProgressChanged += OnMediaProgress;
				curTask = task;
				if (task.WaitDone())
				{
					++currentStep;
					convertedFileName = task.OutputFileName;
				}
				else
				{
					++currentStep;
					convertedFileName = srcCachedFile;
				}

				curTask = null;
                return true;
			}
			else
				return true;
		}

		public bool TransferMedia(IRootTransferTask rootTask, IMobileDevice sourceDevice, IMobileDevice destDevice,
			IFileMedia sourceMedia, IFileMedia destMedia,
			string sourcefileName, string destFileName, IMediaCapacitability destMediaMgr, bool needConvert, bool inTransaction)
		{
			if (rootTask != null && !rootTask.IsDevicesOnline)
			{
				System.Console.WriteLine("sourceDevice or destDevice is removed...");
				PhoneTransferTrace.Log("sourceDevice or destDevice is removed...");
				Step = DetialStepStates.Failed;
				return false;
			}
			IFileStreamSource uploadSource = null;
			try
			{
				Step = DetialStepStates.Start;
				IMobileAssignable assignTarget = destMedia as IMobileAssignable;
				if (assignTarget != null)
				{
					assignTarget.Assign(sourceMedia);
				}
				currentStep = 0;
				stepCount = 1;

				string convertedFile;
				if (!CheckConvertMedia(rootTask, sourceDevice, sourceMedia, sourcefileName, destMediaMgr, 
					needConvert, out convertedFile))
					return false;

				// The converted or cached file is uploaded when it exists on disk; otherwise data
				// streams from the source device.
				if (!string.IsNullOrEmpty(convertedFile) && File.Exists(convertedFile))
				{
					uploadSource = new FileSource(convertedFile);
                }
                else
				{
					uploadSource = new DeviceStreamSource(sourceMedia, true);
				}

				if (rootTask != null && rootTask.IsCanceled)
					return false;

				if (uploadSource != null)
				{
					//if be called by backup, all the operation should be transaction
					if (inTransaction)
						this.uploadSource = uploadSource;
					// In a transaction the call does not wait: OnUploadCompleted later finishes
					// the item, and currentStep is not advanced here.
					curTask = destMedia.Put(uploadSource, OnUploadCompleted, null);
					if (curTask != null)
					{
						curTask.ProgressChanged += OnUploadProgress;
					}
					if (!inTransaction)
					{
						if (curTask != null)
						{
							curTask.WaitDone();
						}
						++currentStep;
						curTask = null;
					}
				}
				else
				{
					if (uploadSource != null)
					{
						uploadSource.Dispose();
						uploadSource = null;
					}
					CloseUploadStream();
					Step = DetialStepStates.Failed;
					FailToolTip = ML.GetText("INF_Transfer_Error_File", "Error file!");
				}
			}
			catch (Exception exc)
			{
				Step = DetialStepStates.Failed;
				FailToolTip = exc.Message;
				Loger.Write("TransferMedia Error: ", exc);
			}
			finally
			{
				if (!inTransaction)//not in transaction, dispose stream here, otherwise, in OnUploadCompleted
				{
					if ( uploadSource != null)
					{
						uploadSource.Dispose();
					}
					// Outside a transaction, any Step other than Finish at this point rolls back
					// the destination's pending changes.
					if (Step != DetialStepStates.Finish)
					{
						destMedia.RejectChanges();
					}
				}
				else
				{
					// Inside a transaction, only a failure or cancellation already recorded is
					// rolled back here; success is left to the completion callback.
					if (Step == DetialStepStates.Failed || Step == DetialStepStates.Cancelled)
					{
						destMedia.RejectChanges();
						StepProgress();
						CloseUploadStream();
					}
				}
            }

			// A transactional call reports only that nothing has failed yet, since the upload may
			// still be running.
			if (!inTransaction)
			{
				return Step == DetialStepStates.Finish;
			}
			else
			{
				return Step != DetialStepStates.Failed && Step != DetialStepStates.Cancelled;
			}
		}
		internal int stepCount = 0;
		internal int currentStep = 0;
		/// <summary>
		/// Set only for transactional uploads, so the completion callback can release the stream.
		/// </summary>
		private IStreamSource uploadSource;

		public void OnMediaProgress(object sender, ProgressChangedEventArgs e)
		{
			// Each finished phase counts 100 and the running phase adds its percentage, all
			// divided by the phase count. Example: a remote source with conversion has stepCount
			// 3, so conversion at 50% after the download gives (100 + 50) / 3 = 50.
			int percent = (currentStep * 100 + e.ProgressPercentage) / stepCount;
			OnSaveProgress(this, new ProgressChangedEventArgs(percent, this));
		}

		protected void OnUploadProgress(object sender, ProgressChangedEventArgs e)
		{
			// In batch mode the first upload progress switches the item to Uploading; later calls
			// change nothing because Step ignores equal values.
			if (IsBatch)
			{
				Step = DetialStepStates.Uploading;
			}
			int percent = (currentStep * 100 + e.ProgressPercentage) / stepCount;
			OnSaveProgress(this, new ProgressChangedEventArgs(percent, this));
		}

		public override void Cancel()
		{
			base.Cancel();
		}

		internal void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				SafeUploadComplete(sender, e);
			});
		}

		private void SafeUploadComplete(object sender, SyncCompletedEventArgs e)
		{
			// Runs on the main thread, and the stream is released first whatever the result.
			CloseUploadStream();
			//free memory
			switch (e.Result)
			{
				case SyncResult.Success:
					OnSaveProgress(this, new ProgressChangedEventArgs(100, this));
					Step = DetialStepStates.Finish;
					break;
				case SyncResult.Cancelled:
					Step = DetialStepStates.Cancelled;
					break;
				default:
					Step = DetialStepStates.Failed;
					FailToolTip = e.ErrorText;
                    System.Console.WriteLine("Media uploadComplete with error: " + e.ErrorText + " and error code: " + e.ErrorCode);
					break;
			}
			// Any non-success result rolls back the transfer object, which must implement
			// IDataItem.
			if (e.Result != SyncResult.Success)
			{
				((IDataItem)TransferObject).RejectChanges();
			}

			// A batch item also advances its group's progress by one step through the parent.
			if (IsBatch)
			{
				ShowProgressStep(1);
			}
		}

		private void StepProgress()
		{

		}

		private void CloseUploadStream()
		{
			IDisposable disposable = uploadSource as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
				uploadSource = null;
			}
		}

		#region Conversion

		/// <summary>
		/// Encoding parameters come from the destination's media manager. A cache file name makes
		/// the converter read that file, while an empty name makes it read from the device stream.
		/// The task is started before it is returned, so callers attach progress handlers
		/// afterwards.
		/// </summary>
		public static ConversionTaskItem StartConvertFile(IFileMedia sourceMedia, string cacheFileName, IMediaCapacitability destMediaMgr)
		{
			var encodeParams = destMediaMgr.EncodeParams;
			IConvertSettings convertSettings = new ConvertSettings(encodeParams);

            convertSettings.OutputLocation = ZalrelinConfig.AppConfig.Converter.OutputDir;

		    ConversionTaskItem conversion;
            if (!string.IsNullOrEmpty(cacheFileName))
            {
                conversion = new ConversionTaskItem(cacheFileName, convertSettings);
            }
            else
		    {
		        conversion = new ConversionTaskItem(new DeviceStreamSource(sourceMedia, true), sourceMedia.FileName, convertSettings);
		    }

			conversion.Start();
			return conversion;
		}

		/// <summary>
		/// Always converts from the device stream by passing an empty file name.
		/// </summary>
		public static ConversionTaskItem StartConvertFile(IFileMedia sourceMedia, IMediaCapacitability destMediaMgr)
		{
			return StartConvertFile(sourceMedia, String.Empty, destMediaMgr);
		}
		#endregion
	}
}
