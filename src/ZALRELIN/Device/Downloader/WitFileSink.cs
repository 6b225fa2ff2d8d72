/*
 * Declares a file sink that takes a remote file's path, size and times, then byte-range chunks,
 * then a result and error. It also declares a plain byte-range writer.
 */
using System;



namespace ZALRELIN.Device.Downloader
{   
    public interface IWitFileSink : ICancelAbleAsyncTask
    {
        void BeginReceive(string remoteFilePath, int fileSize, DateTime createTime, DateTime modifyTime);

        bool Receive(byte[] buf, int offset, int length);

        void EndReceive(object value, ExecuteError error);
    }

    public interface IDataStreamWriter
    {
        void Write(byte[] buf, int offset, int length);
    }

    

    public class WitFileSink : LongTimeAsyncTask 
    {       
        /// <summary>
        /// Passes only the task name to LongTimeAsyncTask and adds no members of its own.
        /// </summary>
        public WitFileSink(string  taskName)
            :base(taskName)
        {                                    
        }
    }    
}
