/*
 * Declares contracts for storage statistics and free space. Statistics are item counts and byte
 * sizes with a dirty flag, and the extended form adds SD sizes. Memory, card and external card
 * each report total, available and used space, a mount state and write access, and the set raises
 * an event when mounting changes.
 */
using System;


namespace ZALRELIN.Device
{
    public interface IStatItem
    {
        int Count { get; }
        long Size { get; }
        bool IsDirtied { get; }
    }

    public interface IstateItemEx : IStatItem
    {
        long SDSize { get; }
        long SDExtSize { get; }
    }

    public enum StorageMountState
    {
        None = 0,
        Unmounted = 1,
        Mounted = 2,
        Shared = 3
    }

    /// <summary>
    /// Numbers its states differently from StorageMountState: Mounted is 0 here and 2 there, so a
    /// value cast from one enum to the other names the wrong state.
    /// </summary>
    public enum StorageCardState
    {
        Mounted = 0,
        Unmounted = 1,
        Shared = 2,
        Removed = 3
    }
   
    public interface IStorageSpaceInfo
    {
        long Total { get; }
        long Available { get; }
        long Used { get; }
        StoreMedium StoreMedium { get; }
        string RootPath { get; }
        StorageMountState MountState { get; }
        bool CanWrite { get; }
    }

    public delegate void SyncPageReadHandler(object sender, SyncPageReadEventArgs e);

    public interface IStorageSpaceInfos : IMobileReadSync
    {
        event EventHandler MountedChanged;

        IStorageSpaceInfo Memory { get; }
        IStorageSpaceInfo Card { get; }
        IStorageSpaceInfo ExternalCard { get; }
    };
}
