/*
 * Describes one step of a parent task execution as completion arguments. It adds the parent, a
 * step name, a step value and its name, a user value, and Cancel and Handled flags that a handler
 * can set. One constructor takes only a status. The other copies user state, status, error code,
 * error text and error from existing completion arguments, but leaves the result null.
 */
namespace ZALRELIN.Device
{
	public class AsyncTaskStepEventArgs : AsyncTaskCompletedEventArgs, IAsyncTaskStepEventArgs
	{
		#region Members
		
		IAsyncTaskExecution _parentTask;
		
		string _stepName;
		TaskStep _value;
		string _valueName;
		object _userValue;
		
		bool _cancel;
		bool _handled;
		
		#endregion
		
		#region Initialization
		
		public AsyncTaskStepEventArgs( IAsyncTaskExecution parentTask, IAsyncTask stepTask, string stepName, TaskStep stepValue, string valueName, TaskCompletedStatus status )
			: base( stepTask, null, null, status, 0, string.Empty, null )
		{
			_parentTask = parentTask;
			_stepName = stepName;
			_value = stepValue;
			_valueName = valueName;
		}
		
		public AsyncTaskStepEventArgs( IAsyncTaskExecution parentTask, IAsyncTask stepTask, string stepName, TaskStep stepValue, string valueName, IAsyncTaskCompletedEventArgs completedArgs )
			: base( stepTask, completedArgs.UserState, null, completedArgs.Status, completedArgs.ErrorCode, completedArgs.ErrorText, completedArgs.Error )
		{
			_parentTask = parentTask;
			_stepName = stepName;
			_value = stepValue;
			_valueName = valueName;
		}

		#endregion
		
		/// <summary>
		/// Two null arguments give false, not true. Distinct instances are equal when name, value,
		/// value name, user value and status all match.
		/// </summary>
		public static bool Equals( IAsyncTaskStepEventArgs a, IAsyncTaskStepEventArgs b )
		{
			if ( a != null && b != null )
			{
				if ( object.ReferenceEquals( a, b ) )
				{
					return true;
				}
				
				return ( a.Name == b.Name && a.Value == b.Value && a.ValueName == b.ValueName && a.UserValue == b.UserValue && a.Status == b.Status );
			}
			return false;
		}

		public IAsyncTaskExecution ParentTask { get { return _parentTask; } }

		public string Name { get { return _stepName; } }

		public TaskStep Value { get { return _value; } }

		public string ValueName { get { return _valueName; } }

		public object UserValue
		{
			get { return _userValue; }
			set { _userValue = value; }
		}
		
		public bool Cancel
		{
			get { return _cancel; }
			
			set
			{
				_cancel = value;
				
				// Setting true also moves Status to Cancelled. Setting false leaves Status as it
				// was, and neither changes the base Cancelled flag.
				if ( value )
				{
					this.Status = TaskCompletedStatus.Cancelled;
				}
			}
		}
		
		public bool Handled
		{
			get { return _handled; }
			set { _handled = value; }
		}
	}
}
