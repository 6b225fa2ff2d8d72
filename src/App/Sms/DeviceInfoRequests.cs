/*
 * Static helpers that each build one IQ query and hand it to DeviceSession.SendAsync, returning
 * the IAsyncTask it yields. The three read helpers send a get packet. The revert, wipe and
 * stop-wipe helpers send a set packet with a DeviceInfoQuery under the same namespace,
 * DecodeString(6632), and differ only in their MediaAction. The response handler, completion
 * handler and opaque state object are forwarded to SendAsync as given.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal static class DeviceInfoRequests
    {
        public static IAsyncTask GetMediaScan(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            // Unlike the other helpers, this sends a plain IQQuery that has only a namespace and
            // no action element.
            return session.SendAsync(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(6694)), responseHandler, completedHandler, state);
        }

        public static IAsyncTask GetMediaLength(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            // The one-argument DeviceInfoQuery constructor is used, so the namespace is that
            // class's default, DecodeString(3467).
            return session.SendAsync(IQPacketType.get, new DeviceInfoQuery(MediaAction.length), responseHandler, completedHandler, state);
        }

        public static IAsyncTask GetMediaRoot(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(IQPacketType.get, new DeviceInfoQuery(MediaAction.root), responseHandler, completedHandler, state);
        }

        public static IAsyncTask RevertMediaData(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            // Sent as set rather than get, with an explicit namespace that replaces the
            // DeviceInfoQuery default.
            return session.SendAsync(IQPacketType.set, new DeviceInfoQuery(MediaAction.revert, EmbeddedStrings.DecodeString(6632)), responseHandler, completedHandler, state);
        }

        public static IAsyncTask WipeMediaData(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(IQPacketType.set, new DeviceInfoQuery(MediaAction.wipedata, EmbeddedStrings.DecodeString(6632)), responseHandler, completedHandler, state);
        }

        public static IAsyncTask StopWipeMediaData(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(IQPacketType.set, new DeviceInfoQuery(MediaAction.stopwipedata, EmbeddedStrings.DecodeString(6632)), responseHandler, completedHandler, state);
        }
    }
}
