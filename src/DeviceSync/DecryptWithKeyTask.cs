/*
 * Decrypts one BlackBerry 10 backup as an asynchronous task, using a secret key the caller already
 * has instead of a password. ErrorCode is set only on failure and no Result is stored. As with the
 * password task, the constructor's cast accepts only BB10BackupFileInfo.
 */
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device;
using System.Diagnostics;

namespace DeviceSync
{
    class DecryptWithKeyTask : AsyncTask
    {
        #region Private Fileds
        BB10BackupFileInfo _fileInfo;
        string _secretKey;
        DecryptHelper _decrypt;

        #endregion
        public DecryptWithKeyTask(IBBBackupFileInfo fileInfo, string secretKey, SyncCompletedHandler handler, object userState)
            : base(handler, userState)
        {
            _fileInfo = (BB10BackupFileInfo)fileInfo;
            _secretKey = secretKey;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            Trace.WriteLine(ResourceStrings.GetResourceString(161) + _fileInfo.FilePath);

            _decrypt = new DecryptHelper();

            // The key-only DoDecrypt overload is used here, so no key callback is involved.
            int resultCode = _decrypt.DoDecrypt(_fileInfo, _secretKey);

            // Any nonzero code is kept in ErrorCode and makes OnWork return false without calling
            // base.OnWork.
            if (resultCode == 0)
                result = true;
            else
                ErrorCode = resultCode;

            Trace.WriteLine("[BlackBerryDecyptManager::DoDecrypt] Successed.");
            Trace.Flush();

            return result && base.OnWork(workUserState);
        }

        /// <summary>
        /// If OnWork has not yet created the helper, only the base task is cancelled.
        /// </summary>
        public override void Cancel()
        {
            if (_decrypt != null)
                _decrypt.CancelDecrypt();
            base.Cancel();
        }
    }
}
