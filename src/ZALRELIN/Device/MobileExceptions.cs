using System;
using System.IO;
using App.Embedded;




namespace ZALRELIN.Device
{
#region Mobile Exception
/// <summary>
/// MobileException represents a method exception.
/// </summary>
public class MobileException : IOException
	{
	#region Constructor
	/// <summary>
	/// Initializes a new instance of the <see cref="T:MobileException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileException(string message, int errorCode) : base(message, errorCode)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="innerException">The inner exception.</param>
	public MobileException(string message, Exception innerException) : base(message, innerException)
		{
		}
	#endregion

	#region Properties
	/// <summary>
	/// Gets the error code.
	/// </summary>
	public int ErrorCode
		{
		get
			{
			// The error code is stored in HResult by the IOException(message, errorCode)
			// constructor, and read back from it here.
			return HResult;
			}
		}
	#endregion
	}
#endregion

#region Mobile Invalid Operation Exception
/// <summary>
/// Thrown when an operation cannot be performed.
/// </summary>
public class MobileInvalidOperationException : MobileException
	{
	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileInvalidOperationException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileInvalidOperationException(string message, int errorCode) : base(message, errorCode)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileInvalidOperationException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileInvalidOperationException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileInvalidOperationException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="innerException">The inner exception.</param>
	public MobileInvalidOperationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	#endregion
	}
#endregion

#region Mobile IO Exception
/// <summary>
/// Thrown when an IO operation cannot be performed.
/// </summary>
public class MobileIOException : MobileException
	{
	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileIOException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileIOException(string message, int errorCode) : base(message, errorCode)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileIOException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileIOException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileIOException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="innerException">The inner exception.</param>
	public MobileIOException(string message, Exception innerException) : base(message, innerException)
		{
		}
	#endregion

	#region Properties
	/// <summary>
	/// Gets or sets the error code.
	/// </summary>
	public MobileFileErrorCode ErrorCode
		{
		get
			{
			// The error code and HResult are the same field. Setting ErrorCode changes the HResult
			// the base exception reports.
			return (MobileFileErrorCode) HResult;
			}

		set
			{
			HResult = (int) value;
			}
		}
	#endregion
	}
#endregion

#region Mobile File Not Found Exception
/// <summary>
/// Thrown when a file is not found.
/// </summary>
public class MobileFileNotFoundException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileNotFoundException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileFileNotFoundException(string message, int errorCode) : base(message)
		{
		// The base constructor takes only the message, so the code is written to HResult
		// afterwards.
		HResult = errorCode;
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileNotFoundException" /> class.
	/// </summary>
	/// <param name="path">The path.</param>
	public MobileFileNotFoundException(string path) : this(string.Format(ResourceStrings.GetString(577), path), (int)MobileFileErrorCode.FileNotFound)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileNotFoundException" /> class.
	/// </summary>
	public MobileFileNotFoundException() : base(new FileNotFoundException().Message)
		{
		// The message is the platform's default FileNotFoundException text, paired with the
		// FileNotFound code.
		HResult = (int)MobileFileErrorCode.FileNotFound;
		}
	}
#endregion

#region Mobile File Create Exception
/// <summary>
/// Thrown when a file is cannot be created.
/// </summary>
public class MobileFileCreateException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileCreateException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileFileCreateException(string message, int errorCode) : base(message)
		{
		// The code goes into HResult after the base constructor, which takes only the message.
		HResult = errorCode;
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileCreateException" /> class.
	/// </summary>
	/// <param name="path">The path.</param>
	public MobileFileCreateException(string path) : this(string.Format(ResourceStrings.GetString(630), path), (int)MobileFileErrorCode.FileCreate)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileCreateException" /> class.
	/// </summary>
	public MobileFileCreateException() : this(ResourceStrings.GetString(687), (int)MobileFileErrorCode.FileCreate)
		{
		}
	}
#endregion

#region Mobile File Too Large Exception
/// <summary>
/// File too large exception.
/// </summary>
public class MobileFileTooLargeException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileTooLargeException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileFileTooLargeException(string message, int errorCode) : base(message, errorCode)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileTooLargeException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileFileTooLargeException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileFileTooLargeException"/> class.
	/// </summary>
	public MobileFileTooLargeException() : this(ResourceStrings.GetString(730), (int)MobileFileErrorCode.FileTooLarge)
		{
		}
	}
#endregion

#region Mobile Not Enough Space Exception
/// <summary>
/// Not enough space exception.
/// </summary>
public class MobileNotEnoughSpaceException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileNotEnoughSpaceException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileNotEnoughSpaceException(string message, int errorCode) : base(message, errorCode)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileNotEnoughSpaceException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileNotEnoughSpaceException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileNotEnoughSpaceException"/> class.
	/// </summary>
	public MobileNotEnoughSpaceException() : this(ResourceStrings.GetString(761), (int)MobileFileErrorCode.NotEnoughSpace)
		{
		}
	}
#endregion

#region Mobile Directory Not Found Exception
/// <summary>
/// Thrown when a Directory is not found.
/// </summary>
public class MobileDirectoryNotFoundException : MobileIOException
	{
	/// <summary>
	/// Initializes a new instance of the <see cref="MobileDirectoryNotFoundException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="errorCode">The error code.</param>
	public MobileDirectoryNotFoundException(string message, int errorCode) : base(message)
		{
		// Same pattern as the other types: message first, then HResult set from errorCode.
		HResult = errorCode;
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileDirectoryNotFoundException" /> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public MobileDirectoryNotFoundException(string message) : base(message)
		{
		}

	/// <summary>
	/// Initializes a new instance of the <see cref="MobileDirectoryNotFoundException" /> class.
	/// </summary>
	public MobileDirectoryNotFoundException() : base(new DirectoryNotFoundException().Message)
		{
		}
	}
#endregion
}
