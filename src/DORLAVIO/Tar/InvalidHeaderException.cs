using System;
using System.Runtime.Serialization;

namespace DORLAVIO.Tar
{
	/// <summary>
	/// Exception representing an invalid header.
	/// </summary>
	[Serializable()]
	public class InvalidHeaderException : TarException
	{
		/// <summary>
		/// Constructors
		/// </summary>
		protected InvalidHeaderException(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		/// <summary>
		/// Constructors
		/// </summary>
		public InvalidHeaderException()
		{
		}

		/// <summary>
		/// Constructors
		/// </summary>
		/// <param name="message"></param>
		public InvalidHeaderException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructors
		/// </summary>
		/// <param name="message"></param>
		/// <param name="exception"></param>
		public InvalidHeaderException(string message, Exception exception)
			: base(message, exception)
		{
		}
	}
}
