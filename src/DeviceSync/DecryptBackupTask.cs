/*
 * Decrypts one BlackBerry 10 backup with a password as an asynchronous task. OnWork hands the
 * file, the password and the secret-key callback to a fresh DecryptHelper, then stores the
 * recovered secret key as Result and the helper's code as ErrorCode. Cancel forwards to that
 * helper once work has begun.
 */
using System;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device;
using System.Diagnostics;

namespace DeviceSync
{
    class DecryptBackupTask : AsyncTask
    {
        #region Private Fileds
        BB10BackupFileInfo _fileInfo;
        string _password;
        DecryptHelper _decrypt;

        EventHandler _getSecretKeyFinish;

        #endregion
        public DecryptBackupTask(IBBBackupFileInfo fileInfo, string password, EventHandler getSecretKeyFinish, SyncCompletedHandler handler, object userState)
            : base(handler, userState)
        {
            // The cast throws InvalidCastException for any other IBBBackupFileInfo implementation,
            // such as BackupFileInfo, so only BB10 packets may be passed.
            _fileInfo = (BB10BackupFileInfo)fileInfo;
            _password = password;
            _getSecretKeyFinish = getSecretKeyFinish;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            Trace.WriteLine("[BlackBerryDecyptManager::DoDecrypt] Package " + _fileInfo.FilePath);

            _decrypt = new DecryptHelper();

            string secretKey = string.Empty;
            // Zero counts as success; secretKey, filled through ref, is stored as Result even when
            // the code is nonzero.
            int resultCode = _decrypt.DoDecrypt(_fileInfo, _password, ref secretKey, _getSecretKeyFinish);

            result = resultCode == 0;

            Trace.WriteLine("[BlackBerryDecyptManager::DoDecrypt] Successed.");
            Trace.Flush();

            Result = secretKey;
            ErrorCode = resultCode;
            // Because of the short-circuit, base.OnWork runs only after a successful decryption.
            return result && base.OnWork(workUserState);
        }

        /// <summary>
        /// _decrypt stays null until OnWork starts, so an earlier cancel reaches only the base
        /// task.
        /// </summary>
        public override void Cancel()
        {
            if (_decrypt != null)
                _decrypt.CancelDecrypt();
            base.Cancel();
        }
    }
}
