using System;
using App.Embedded;




namespace ZALRELIN.Device
{
#region Mobile Too Many Open Files Exception

/// <summary>
/// Thrown when are too many files are open.
/// </summary>
public class MobileTooManyOpenFilesException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileTooManyOpenFilesException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileTooManyOpenFilesException(string message, int errorCode) : base(message)
		{
		// HResult is set here because the base constructor was given only the message.
		HResult = errorCode;
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileTooManyOpenFilesException" /> class.
	/// </summary>
	public MobileTooManyOpenFilesException() : base(ResourceStrings.GetString(792), (int)MobileFileErrorCode.TooManyOpenFiles)
		{
		}
	}
#endregion

}
