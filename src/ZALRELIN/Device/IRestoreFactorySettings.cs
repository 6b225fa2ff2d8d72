 
/*
 * Declares a factory restore that returns an IAsyncTask and reports completion through
 * SyncCompletedHandler with the caller's state.
 */
namespace ZALRELIN.Device
{ 
    public enum RestoreFactoryOptions
    {
        Default = 0,
    }

    public interface IRestoreFactorySettings
    {                
        IAsyncTask RestoreFactory(RestoreFactoryOptions options, SyncCompletedHandler completed, object userState);                    
    }
}
