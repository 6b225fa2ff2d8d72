using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// How thoroughly a phone is erased. The erase controller asks for LEVEL_MIDDLE; the Android wipe runs the
    /// same steps at every level.
    /// </summary>
    public enum WipeLevel
    {
        LEVEL_MIDDLE
    }

    /// <summary>
    /// The steps of a full wipe, in the order they run: the apps the user installed (under Sms), music and
    /// videos, pictures, the free space (Other), the phone's own data and a factory reset (Program), and a
    /// factory reset alone (RestoreFactory).
    /// </summary>
    [Flags]
    public enum WipeCategory
    {
        Sms = 0x1,
        Music = 0x2,
        Image = 0x4,
        Other = 0x8,
        Program = 0x10,
        RestoreFactory = 0x20
    }

    /// <summary>
    /// The contents a partial wipe would erase.
    /// </summary>
    [Flags]
    public enum WipeSomeCategory
    {
    }

    /// <summary>
    /// The step a wipe is working on, as its progress reports name them.
    /// </summary>
    public enum WipeStep
    {
        Sms,
        Music,
        Image,
        Exercise,
        Recover
    }

    public delegate void WipeStepChangedEventHandler(object sender, WipeStepChangedEventArgs e);

    /// <summary>
    /// A wipe left one step (the first step's previous one is Sms) and began another.
    /// </summary>
    public class WipeStepChangedEventArgs : EventArgs
    {
        public WipeStepChangedEventArgs(WipeStep oldStep, WipeStep newStep)
        {
            OldStep = oldStep;
            NewStep = newStep;
        }

        public WipeStep OldStep { get; private set; }

        public WipeStep NewStep { get; private set; }
    }

    /// <summary>
    /// Erases a phone's contents.
    /// </summary>
    public interface IWipeManager
    {
        /// <summary>
        /// Starts erasing the given categories; the task's progress is the current step's.
        /// </summary>
        IAsyncTask FullWipe(WipeLevel level, WipeCategory category, SyncCompletedHandler callback,
            WipeStepChangedEventHandler stepChanged, object state);

        IAsyncTask PartWipe(WipeLevel level, WipeSomeCategory somecategory, SyncCompletedHandler callback,
            WipeStepChangedEventHandler stepChanged, object state);

        bool DeEncryBackup(string backupPassword);
    }

    /// <summary>
    /// Looks for what an erase left behind.
    /// </summary>
    public interface IScanManager
    {
    }

    /// <summary>
    /// A phone as the erase sees it; the wipe device registers itself and its IWipeManager as services of the
    /// phone's connection.
    /// </summary>
    public interface IWipeDevice
    {
        IMobileDevice Device { get; set; }

        IDeviceInfo DeviceInfo { get; }

        IDeviceConnection Connection { get; }

        IWipeManager WipeManager { get; }

        IScanManager ScanManager { get; }
    }
}
