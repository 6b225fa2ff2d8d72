namespace ZALRELIN.Control
{
	/// <summary>
	/// What a transfer copies (the contents chosen on the window) and whether the destination's
	/// contents of those kinds are cleared first.
	/// </summary>
	public class TransferParam
	{
		public bool CleanBeforeTransfer { get; set; }

		public bool ContactNeedTransfer { get; set; }

		public bool SMSNeedTransfer { get; set; }

		public bool CallLogNeedTransfer { get; set; }

		public bool CalendarNeedTransfer { get; set; }

		public bool PhotoNeedTransfer { get; set; }

		public bool MusicNeedTransfer { get; set; }

		public bool VideoNeedTransfer { get; set; }

		public bool AppNeedTransfer { get; set; }
	}

	/// <summary>A transfer's state: not started, running, or ended (done, failed or cancelled).</summary>
	public enum TransferWorkState
	{
		None,
		Working,
		Completed,
	}
}
