namespace ZALRELIN.Device
{
    /// <summary>
    /// How a task ended; <see cref="SyncCompletedEventArgs"/> maps it to and from SyncResult.
    /// </summary>
    public enum TaskCompletedStatus
    {
        NotStart,
        Success,
        Failure,
        Cancelled,
        Timeout,
        Unknown,
    }

    /// <summary>
    /// The result of a sync, one for one with TaskCompletedStatus.
    /// </summary>
    public enum SyncResult
    {
        Success,
        Failure,
        Cancelled,
        Timeout,
        Unknown,
    }

    /// <summary>
    /// What a sync did to one item.
    /// </summary>
    public enum SyncItemAction
    {
        None,
        Unknown,
        Add,
        Modify,
        Delete,
        Copy,
        SyncToStorage,
        WriteToRemote,
        InfoSaveToRemote,
        InfoDeleteOnRemote,
    }

    /// <summary>
    /// The step a task reports through its StepChanged event. 0 is no particular step.
    /// </summary>
    public enum TaskStep
    {
        None,
        Prepare,
        ConnectDevice,
        EnsureConnection,
        FixOffline,
        RetryAuth,
        WaitReady,
        CheckingSynchronizeMode,
        InstallDaemon,
        Upload,
        Uninstall,
        Complete,
        Start_100,
        Finished_200,
        Step3_15,
        Step6,
        Step9,
        Step30,
        Step40,
        Step50,
        Step60,
        Step70,
        Step80,
        Step90,
        Step100,
        Step200,
        SonyErricsson_DeviceLocked,
        Tip_Connecting,
        Tip_DeviceUnLock,
        Tip_DeletePairRecord,
        Tip_UserTrustThisComputer,
        Tip_CancelPair,
    }
}
