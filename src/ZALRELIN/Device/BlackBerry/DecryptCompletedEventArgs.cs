/*
 * Carries the outcome of a decrypt step on a BlackBerry backup. Besides the standard sync
 * completion fields, it holds the packet that was worked on and the secret key used. Both shorter
 * constructors chain to the full one and fill percent with 100 and the sync result with null. The
 * shortest one also passes null for the sync object and the exception.
 */
using System;

namespace ZALRELIN.Device.BlackBerry
{
    public class DecryptCompletedEventArgs : SyncCompletedEventArgs
    {
        string _SecretKey;
        IBBBackupFileInfo _Value;

        public DecryptCompletedEventArgs(IBBBackupFileInfo curPacket, string secretKey, object userState, SyncResult result, int errorCode, string errorText)
            : this(curPacket, secretKey, userState, null, result, errorCode, errorText, null, 100, null)
        {
        }

        public DecryptCompletedEventArgs(IBBBackupFileInfo curPacket, string secretKey, object userState, object syncObject, SyncResult result, int errorCode, string errorText, Exception error)
            : this(curPacket, secretKey, userState, syncObject, result, errorCode, errorText, error, 100, null)
        {
        }

        public DecryptCompletedEventArgs(IBBBackupFileInfo curPacket, string secretKey, object userState, object syncObject, SyncResult result, int errorCode, string errorText, Exception error, int percent, object syncResult)
            : base(userState, syncObject, result, errorCode, errorText, error, percent, syncResult)
        {
            _Value = curPacket;
            _SecretKey = secretKey;
        }

        /// <summary>
        /// Returned exactly as it was passed to the constructor; the class does not change it.
        /// </summary>
        public string SecretKey { get { return _SecretKey; } }

        /// <summary>
        /// The packet that was worked on.
        /// </summary>
        public IBBBackupFileInfo Value { get { return _Value; } }
    }
}
