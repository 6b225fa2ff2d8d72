using ZALRELIN.Device;

namespace App.DeviceLink
{
    internal partial class AppleMobileConnection
    {
        // The names of the tip steps the connection raises while it pairs.
        private static readonly string TipStatus_DeviceUnLockMessage = TaskStep.Tip_DeviceUnLock.ToString();
        private static readonly string TipStatus_DeletePairedRecordFailMessage = TaskStep.Tip_DeletePairRecord.ToString();
        private static readonly string TipStatus_UserTrustThisComputerMessage = TaskStep.Tip_UserTrustThisComputer.ToString();
        private static readonly string TipStatus_UserCancelPairMessage = TaskStep.Tip_CancelPair.ToString();
    }
}
