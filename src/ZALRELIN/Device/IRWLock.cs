/*
 * Declares paired begin and end calls for read and write locking.
 */
namespace ZALRELIN.Device
{
    public interface IRWLock
    {
        void BeginRead();
        void EndRead();

        void BeginWrite();
        void EndWrite();        
    }
}
