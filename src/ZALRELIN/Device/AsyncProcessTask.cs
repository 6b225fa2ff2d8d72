using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Text;

using ZALRELIN.Common;

namespace ZALRELIN.Device {

  /// <summary>
  ///   Task for executing a system process
  /// </summary>
  public class AsyncProcessTask : AsyncTask, IAsyncReadLineTask {

    /// <summary>
    /// Used only when no process is passed in. The Process constructor leaves this null, and OnWork
    /// then never calls SetStartInfo or Start.
    /// </summary>
    protected ProcessStartInfo startInfo;
    Process    process;
    string     outputLastString;
    string     fileName;
    bool       useShellExecute;
    bool       processExited;
    protected ExecuteWait execWait;
    Thread        readOutputThread;
    Thread        readErrorThread;
    StringBuilder errorSB;
    StringBuilder outputSB;

    public AsyncProcessTask(ProcessStartInfo startInfo) : this(startInfo, null, null) { }

    /// <summary>
    ///   Initliazies a new instance of the <see cref="AsyncProcessTask"/> class
    /// </summary>
    /// <param name="startInfo">Start information for process</param>
    /// <param name="completed">Method to execute on completion</param>
    /// <param name="userState">User state</param>
    public AsyncProcessTask(ProcessStartInfo startInfo, SyncCompletedHandler completed, object userState) :
      this(startInfo, ExecuteWait.UntilTerminated, completed, userState) { }

    /// <summary>
    ///   Initliazies a new instance of the <see cref="AsyncProcessTask"/> class
    /// </summary>
    /// <param name="startInfo">Start information for process</param>
    /// <param name="execWait">Value which indicates how to wait for the process to complete</param>
    /// <param name="completed">Method to execute on completion</param>
    /// <param name="userState">User state</param>
    public AsyncProcessTask(ProcessStartInfo startInfo, ExecuteWait execWait, SyncCompletedHandler completed, object userState)
      : base(completed, userState) {

      this.startInfo = startInfo;
      this.execWait = execWait;
    }

    /// <summary>
    ///   Initliazies a new instance of the <see cref="AsyncProcessTask"/> class
    /// </summary>
    /// <param name="process">Process</param>
    /// <param name="execWait">Value which indicates how to wait for the process to complete</param>
    /// <param name="completed">Method to execute on completion</param>
    /// <param name="userState">User state</param>
    public AsyncProcessTask(Process process, ExecuteWait execWait, SyncCompletedHandler completed, object userState)
     : base(completed, userState) {
      // A process passed here is treated as already started. OnWork only waits on it, and because
      // useShellExecute stays false, its output is never read or raised as events.
      this.process = process;
      this.execWait = execWait;
    }

    protected override void Dispose(bool disposing) {
      CancelReadOutput();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The reader streams are closed first so the reader threads stop blocking. Then the task is
    /// marked cancelled, and then the process is killed and disposed.
    /// </summary>
    public override void Cancel() {
      CancelReadOutput();
      base.Cancel();
      CloseProcess(true);
    }

    // Setup process starttup parameters, if shellexecute is requested the we stuck with shell wait option
    bool SetStartInfo() {
      // When Verb is empty, the process starts without the shell and both output and error are
      // redirected. The returned true then tells OnWork to run the reader threads. When a Verb is
      // set, startInfo is left as given.
      bool useShellExecute = false;
      if (string.IsNullOrEmpty(startInfo.Verb)) {
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput =
        startInfo.RedirectStandardError  = true;
        useShellExecute = true;
      }
      return useShellExecute;
    }

    public int ExitCode {
      get { return exitCode; }
    }
    /// <summary>
    /// Stays -1 until OnWork observes that the process exited.
    /// </summary>
    int exitCode = -1;

    /// <summary>
    ///  Closes instance of process
    /// </summary>
    public void CloseProcess(bool kill) {
      Process process = this.process;
      if (process != null) {
        // Kill is skipped once OnWork has seen the process exit. The process is disposed either
        // way.
        if (kill && !processExited) {
          try {
            process.Kill();
          } catch (InvalidOperationException) {
            // Most probably caused by rece condition when perviously completed with dsiposed just before kill invoked
          } catch (Exception ex) {
            Trace.WriteLine(string.Format("Faield to kill process [{0}] with the following error: ", fileName) + ex.Message);
          }
        }
        process.Dispose();
      }
    }

    /// <summary>
    ///   Waits for process until it's idle
    /// </summary>
    /// <remarks>
    ///   The procedure does nothing and only waits, so that the process can leave its current execution point
    ///   before its state is checked.
    /// </remarks>
    /// <param name="miliseconds">Miliseconds</param>
    /// <returns>Always <code>true</code>.</returns>
    public bool WaitForInputIdle(int miliseconds) {
      // The argument is not used; the wait is always 500 ms.
      Sleep(500);
      return true;
    }

    /// <summary>
    ///   Waits for process till its completion
    /// </summary>
    /// <param name="miliseconds">Miliseconds</param>
    /// <returns><code>true</code> if the AsyncProcessTask.process has completed <code>false</code> otherwise.</returns>
    public bool WaitForExit(int miliseconds) {
      return process.WaitForExit(miliseconds);
    }

    /// <summary>
    /// Overridable so a derived task can start the process differently. The returned process is the
    /// one this task waits on, reads from and kills.
    /// </summary>
    protected virtual Process Start(ProcessStartInfo startInfo) {
      return Process.Start(startInfo);
    }

    /// <summary>
    ///   Occurs after the process has been started
    /// </summary>
    protected virtual void OnExecuted() {
    }

    #region ForStreasms

    void CancelReadOutput() {
      // Reader threads exist only when output was redirected.
      if (useShellExecute) {
        CancelErrorReadLine();
        CancelOutputReadLine();
      }
    }
    // очень грязный хак :((
    void CancelOutputReadLine() {
      // A blocked ReadLine cannot be interrupted directly. On Windows the pending I/O is
      // cancelled, then the stream is closed, and the reader thread leaves through its catch
      // blocks. Clearing the field first makes repeated calls do nothing.
      Thread outThread = readOutputThread;
      if (outThread != null) {
        readOutputThread = null;
        var os = process.StandardOutput.BaseStream as FileStream;
        if (os != null) {
          if (os.CanRead) {
            if (OSUtils.IsWindows) {
              CancelIo(os.SafeFileHandle);
            }
            os.Close();
          }
        }
      }
    }

    // очень грязный хак :((
    void CancelErrorReadLine() {
      Thread errorThread = readErrorThread;
      if (errorThread != null) {
        readErrorThread = null;
        var es = process.StandardError.BaseStream as FileStream;
        if (es != null && es.CanRead) {
          if (OSUtils.IsWindows) {
            CancelIo(es.SafeFileHandle);
          }
          es.Close();
        }
      }
    }

    /// <summary>
    /// A background thread, so a read that never finishes does not keep the application alive.
    /// </summary>
    void BeginOutputReadLine() {
      Thread thread = new Thread(new ThreadStart(OuputReadLineProc));
      thread.IsBackground = true;
      readOutputThread = thread;
      thread.Start();
    }

    void BeginErrorReadLine() {
      Thread thread = new Thread(new ThreadStart(ErrorReadLineProc));
      thread.IsBackground = true;
      readErrorThread = thread;
      thread.Start();
    }

    /// <summary>
    /// Waits up to one second per reader so that lines still buffered after exit reach the builders
    /// before they are copied. A reader still blocked after that is left running.
    /// </summary>
    void WaitRead() {
      Thread thread = readOutputThread;
      if (thread != null) {
        readOutputThread = null;
        thread.Join(1000);
      }
      thread = readErrorThread;
      if (thread != null) {
        readErrorThread = null;
        thread.Join(1000);
      }
    }

    // параше ничего не возвращает только запускает нить, 
    // но мы его юзаем как метод класса и ему не нужен делегат способный возвращать значение в отличии от Func<> и скомилировано будет как void (параша) так что аларма нет
    void OuputReadLineProc() {
      try {
        StreamReader reader = process.StandardOutput;
        String line;
        // CanContinue is checked before each read, so cancellation stops the loop at the next
        // line, not during a blocked read.
        while (CanContinue && (line = reader.ReadLine()) != null) {
          outputSB.AppendLine(line);
          // Lines from both output and error raise the same event.
          OuputLineChanged(line);
        }
      } catch (OperationCanceledException) {
      } catch (Exception ex) {
        Loger.Write(ex);
      }
    }

    // параше ничего не возвращает только запускает нить, 
    // но мы его юзаем как метод класса и ему не нужен делегат способный возвращать значение в отличии от Func<> и скомилировано будет как void (параша) так что аларма нет
    void ErrorReadLineProc() {
      try {
        StreamReader reader = process.StandardError;
        String line;
        while (CanContinue && (line = reader.ReadLine()) != null) {
          errorSB.AppendLine(line);
          OuputLineChanged(line);
        }
      } catch (OperationCanceledException) {
      } catch (Exception ex) {
        Loger.Write(ex);
      }
    }

    #endregion

    /// <summary>
    ///   Work event hadler to execute process in separate thread
    /// </summary>
    /// <param name="workUserState">User state of the work</param>
    protected override bool OnWork(object workUserState) {

      // Only a task without a supplied process starts one.
      if (process == null) {

        errorSB = new StringBuilder();
        outputSB = new StringBuilder();

        // Setof startup parameters with assigning useShellExec flag;
        // do the nesessery opreations with regards to process options (redirectoING VS CreateNoWindow)
        useShellExecute = SetStartInfo();
        fileName = Path.GetFileName(startInfo.FileName);

        // Creating process
        Process p = Start(startInfo);

        // Must be assigned before the readers start, because they read process.StandardOutput and
        // StandardError.
        process = p;

        // only if shellexec OFF
        if (useShellExecute) {
          BeginOutputReadLine();
          BeginErrorReadLine();
        }
        OnExecuted();
      }
      ExecuteWait waitBy = execWait;
      switch (waitBy) {
        case ExecuteWait.UntilTerminated: {
            bool exited;
            do {
              // Polls every 100 ms so that cancellation or completion is noticed while the process
              // still runs.
              if (IsCancelled || IsCompleted) break;
              exited = this.processExited = process.WaitForExit(100);
            } while (!exited); break;
          }
        case ExecuteWait.UntilIdle: {
            WaitForInputIdle(500);
            break;
          }
      }

      // Only the UntilTerminated loop sets processExited. Under UntilIdle or None no exit code is
      // recorded, and the process is killed only if the task was cancelled.
      if (this.processExited && !IsCancelled) {
        if (!IsCancelled) {
          if (!IsCompleted) {
            if (waitBy == ExecuteWait.UntilTerminated) {
              // Readers are joined only after a normal exit, so the collected text is complete
              // before it is copied below.
              WaitRead();
            }
          }
        }

        // This processing exit 
        ErrorCode = this.exitCode = process.ExitCode;
        // A non-zero exit code marks failure. For example, exit code 2 gives IsSuccess false,
        // ErrorCode 2, and ErrorText set to the system message for code 2.
        IsSuccess = IsSuccess && this.exitCode == 0;

        if (!IsSuccess) {
          ex = new Win32Exception(exitCode);
          ErrorCode = exitCode;
          ErrorText = ex.Message;
        }
      } else if (IsCancelled) {
        IsSuccess = false;
        CloseProcess(true);
      }

      // data managment
      if (useShellExecute) {
        // Error text goes to outputString, and standard output becomes Result.
        outputString = errorSB.ToString();
        outputLastString = outputSB.ToString();
      }
      // Disposed without kill, so a process still running under UntilIdle keeps running after the
      // task ends.
      CancelReadOutput();
      CloseProcess(false);
      return IsSuccess;
    }

    protected override void OnCompleted(SyncCompletedEventArgs e) {
      base.OnCompleted(e);
      if (useShellExecute) {
        // Copied again after the base completion, so lines appended after OnWork's copy are
        // included.
        outputString = errorSB.ToString();
        outputLastString = outputSB.ToString();
      }
    }

    void OuputLineChanged(string line) {
      // Contains the processed line
      if (!string.IsNullOrEmpty(line)) {
        // return the processed line
        AsyncTaskReadLineEventArgs e = new AsyncTaskReadLineEventArgs(this, null, false, AsyncState, line);
        this.OnNewOutputLine(e);
      }
    }

    protected virtual void OnNewOutputLine(AsyncTaskReadLineEventArgs e) {
      // The handler is copied to a local so a concurrent remove cannot null it between the check
      // and the call.
      AsyncTaskReadLineEventHandler handler = outputLineEvent;
      if (handler != null)
        handler(this, e);
    }

    public override object Result {
      get { return outputLastString; }
    }

    public bool HandledOutput {
      get { return handledOnput; }
    }
    bool handledOnput = false;

    /// <summary>
    ///   Occurs when receiving new line from process
    /// </summary>
    public event AsyncTaskReadLineEventHandler NewOutputLine {
      add {
        this.outputLineEvent += value;
        // Becomes true once any handler is added. Removing handlers does not reset it.
        this.handledOnput = (outputLineEvent != null);
      }
      remove { this.outputLineEvent -= value; }
    }
    event AsyncTaskReadLineEventHandler outputLineEvent;

    /// <summary>
    /// Win32 CancelIo, called only when running on Windows.
    /// </summary>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    private static extern bool CancelIo(Microsoft.Win32.SafeHandles.SafeFileHandle hFile);
  }
}
