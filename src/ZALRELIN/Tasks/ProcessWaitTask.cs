/*
 * Waits on a given process as an async task, either until it exits or until it is ready for input.
 * The process is closed on dispose.
 */
using System.ComponentModel;
using ZALRELIN.Common;
using ProcessWaitHandle = System.Diagnostics.Process;

namespace ZALRELIN.Tasks
{
	public class ProcessWaitTask : ZALRELIN.Device.AsyncTask
	{
		ProcessWaitHandle _process;

		ZALRELIN.Device.ExecuteWait _nWait;

		public ProcessWaitTask( ProcessWaitHandle process, ZALRELIN.Device.ExecuteWait wait )
		{
			_process = process;
			_nWait = wait;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

			_process.Close();
		}

		protected override bool OnWork( object workUserState )
		{
			switch ( _nWait )
			{
				case ZALRELIN.Device.ExecuteWait.UntilTerminated:
					{
						_process.WaitForExit();
						
						int nErrorCode = _process.ExitCode;
						if ( nErrorCode != 0 )
						{
							// The non-zero exit code is read as a Win32 error code to build the
							// exception and its message.
							Error = new Win32Exception( nErrorCode );
							ErrorCode = nErrorCode;
							ErrorText = Error.Message;
						}
						return nErrorCode == 0;
					}
				case ZALRELIN.Device.ExecuteWait.UntilIdle:
					{
						// This waits with no time limit for the process to become idle.
						return _process.WaitForInputIdle();
					}
			}
			// Any other wait mode reports success without waiting, as long as a process was given.
			return _process != null;
		}
	}
}
