using System;
using ZALRELIN.Common;
using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The transfer as its groups see it: the controller that runs them (ZALRELIN.Control.TransferController).
	/// </summary>
	public interface IRootTransferTask
	{
		void Cancel();
		bool CleanBeforeTransfer { get; }
		bool IsCanceled { get; }
		bool IsDevicesOnline { get; }
		string TransferCachePath { get; }
		Transface TransferUI { get; }
		/// <summary>Adds step finished items to the group's count.</summary>
		void UpdateProgress(int groupID, int step);
	}

	/// <summary>A group's state, shown on the transfer window as TransferGroupState.</summary>
	public enum StepStates
	{
		Normal,
		Loading,
		Loaded,
		Start,
		Synchron,
		Finish,
		Failed,
	}

	/// <summary>A group item's state.</summary>
	public enum DetialStepStates
	{
		Normal,
		Start,
		Converting,
		Uploading,
		Finish,
		Cancelled,
		Failed,
	}

	/// <summary>An alert's answer: NSAlert's default button is 1; the alternate (0) and other (-1) buttons are below OK.</summary>
	public enum ModalResult
	{
		OK = 1,
	}

	public enum TransferAlertResult
	{
	}

	/// <summary>A statistics item's load state.</summary>
	public enum UpdateState
	{
		None,
		Loading,
		Loaded,
	}

	public delegate void iTunesDBErrorHandler(object sender, iTunesDBErrorEventArgs e);

	/// <summary>
	/// The names of the steps the device managers raise while they check or prepare a save
	/// (IAsyncTaskStepEventArgs.Name).
	/// </summary>
	public static class TransferSteps
	{
		public const string BackupWillEncrypt = "BackupWillEncrypt";
		public const string ChangeBackupPassword = "ChangeBackupPassword";
		/// <summary>Android's default messaging app is being changed (App.Sms's DefaultSmsAppTask).</summary>
		public const string ChangeSmsApp = "SetSmsApp";
		public const string FindMyiPhone = "FindMyiPhone";
	}

	/// <summary>The phone transfer's trace lines, in the program's log.</summary>
	public static class PhoneTransferTrace
	{
		public static void Log(string message)
		{
			Loger.WriteLine(message, LogLevel.Info);
		}
	}
}
