using System;

namespace MobileTrans
{
	/// <summary>How far a content item's statistics have been loaded.</summary>
	public enum UpdateState
	{
		None,
		Loading,
		Loaded
	}

	/// <summary>The state of one transfer group (a content type), shown as its TransferGroupState.</summary>
	public enum StepStates
	{
		Normal,
		Loading,
		Loaded,
		Start,
		Synchron,
		Finish,
		Failed
	}

	/// <summary>The state of one item in a transfer group.</summary>
	public enum DetialStepStates
	{
		Normal,
		Start,
		Converting,
		Uploading,
		Finish,
		Cancelled,
		Failed
	}

	/// <summary>
	/// What an alert or sheet ended with: its default button answers 1, so the alternate (0) and
	/// the other (-1) buttons fall below OK.
	/// </summary>
	public enum ModalResult
	{
		OK = 1
	}

	/// <summary>The answer a TransferAlertHandler is given; nothing raises that handler.</summary>
	public enum TransferAlertResult
	{
	}

	/// <summary>Which of the program's recommendation windows suits a finished copy.</summary>
	public enum RecommendType
	{
		None,
		iOS,
		Android
	}
}
