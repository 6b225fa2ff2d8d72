/*
 * Sends two parameterless get queries, each a bare IQQuery named by a different decoded string,
 * through the SendAsync overload that takes the packet type and query separately and returns an
 * IAsyncTask.
 */
namespace App.Sms {
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
    
    
    internal static class QueryRequests {
        public static IAsyncTask QueryInfoPrimary(DeviceSession session, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            return session.SendAsync(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(1707)), responseHandler, completedHandler, state);
        }
        
        public static IAsyncTask QueryInfoSecondary(DeviceSession session, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            return session.SendAsync(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(1722)), responseHandler, completedHandler, state);
        }
    }
}
