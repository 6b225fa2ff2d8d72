/*
 * Carries the outcome of an asynchronous task to its completion handlers. It holds the task, its
 * result, a completion status, a numeric error code and error text. These sit on top of the
 * standard error, cancel flag and user state. The base cancel flag comes from the status, so only
 * a Cancelled status marks these arguments cancelled. Result goes through the base check when the
 * status is not Success, while ResultInternal returns the stored value unchecked.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
	/// <summary>
	/// <see cref="IAsyncTask"/>The task completed event data
	/// </summary>
	[Guid ( "CA7390C7-A711-4D2D-AEA0-89067C13E788" )]
	[ComVisible ( false )]
	public class AsyncTaskCompletedEventArgs : AsyncCompletedEventArgs, IAsyncTaskCompletedEventArgs
	{
		#region Members
		
		IAsyncTask _task;
		
		object _result;
		
		TaskCompletedStatus _status;
		
		int _nErrorCode;
		
		string _strErrorText;
		
		#endregion
		
		#region Initialization
		
		public AsyncTaskCompletedEventArgs( IAsyncTask task, object userState, object result,
		                                    TaskCompletedStatus status, int errorCode, string errorText, System.Exception error )
            : base( error, status == TaskCompletedStatus.Cancelled, userState )
		{
			_task = task;
			_result = result;
			_status = status;
			_nErrorCode = errorCode;
			_strErrorText = errorText;
		}

		#endregion
		
		public IAsyncTask Task { get { return _task; } }
		
		public bool IsSuccessCompleted { get { return _status == TaskCompletedStatus.Success; } }
		
		public TaskCompletedStatus Status
		{
			get { return _status; }
			// Derived classes may change the status later, but the base Cancelled flag was fixed
			// in the constructor and does not follow such changes.
			protected set { _status = value; }
		}

		public object ResultInternal { get { return _result; } }

		public object Result
		{
			get
			{
				// The base check throws when Error is set or the arguments are cancelled. A
				// Failure or Timeout with no Error therefore still returns the stored result.
				if ( _status != TaskCompletedStatus.Success )
				{
					this.RaiseExceptionIfNecessary();
				}
				
				return _result;
			}
		}
		
		public int ErrorCode { get { return _nErrorCode; } }
		
		public string ErrorText
		{
			get
			{
				// The fallback order is explicit text, then Error.Message, then fixed text for
				// Failure, Cancelled or Timeout. A Success with empty text returns that empty
				// value.
				if ( string.IsNullOrEmpty( _strErrorText ) )
				{
					if ( Error != null )
					{
						return Error.Message;
					}
					
					switch ( _status )
					{
						case TaskCompletedStatus.Failure:
							return "Task execute failure";
						case TaskCompletedStatus.Cancelled:
							return "Task is concelled";
						case TaskCompletedStatus.Timeout:
							return "Task execute timeout";
					}
				}
				
				return _strErrorText;
			}
		}

		#region TaskCompletedEventArgs Members

		/// <summary>
		/// These explicit interface members forward to the base class properties.
		/// </summary>
		bool IAsyncTaskCompletedEventArgs.Cancelled
		{
			get { return Cancelled; }
		}

		Exception IAsyncTaskCompletedEventArgs.Error
		{
			get { return Error; }
		}

		object IAsyncTaskCompletedEventArgs.UserState
		{
			get { return UserState; }
		}

		#endregion
	}
}
