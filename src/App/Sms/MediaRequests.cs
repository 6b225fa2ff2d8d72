/*
 * Thin static wrappers around DeviceSession.SendAsync for media-library requests: scanning a path,
 * fetching image, audio and video listings page by page, fetching playlists, sending an arbitrary
 * set query and requesting a thumbnail. The paged readers build the IQPacket themselves and use
 * the SendAsync overload that also takes a SyncPageReadHandler. The others pass a packet type and
 * a query. GetThumbnail delegates to FileRequests.GetMediaThumbnail and returns an IIQAsyncResult
 * instead of an IAsyncTask.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal static class MediaRequests
    {
        /// <summary>
        /// Only a response handler is taken, with no completion handler; the path travels inside a
        /// MediaScanerQuery.
        /// </summary>
        public static IAsyncTask ScanMedia(DeviceSession session, string path, IQResponseEventHandler responseHandler, object state)
        {
            return session.SendAsync(IQPacketType.get, new MediaScanerQuery(path), responseHandler, state);
        }

        /// <summary>
        /// The page number goes into the IQQuery next to the namespace, and DecodeString(5632) is
        /// the same namespace ImageQuery uses.
        /// </summary>
        public static IAsyncTask GetImagePage(DeviceSession session, int page, IQResponseEventHandler responseHandler, SyncPageReadHandler pageReadHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(5632), page)), responseHandler, pageReadHandler, completedHandler, state);
        }

        /// <summary>
        /// Sends whatever query the caller built, such as an AudioQuery or PlaylistQuery, as a set
        /// packet; no completion handler is taken.
        /// </summary>
        public static IAsyncTask SendSetQuery(DeviceSession session, IQQuery query, IQResponseEventHandler responseHandler, object state)
        {
            return session.SendAsync(IQPacketType.set, query, responseHandler, state);
        }

        public static IAsyncTask GetAudioPage(DeviceSession session, int page, IQResponseEventHandler responseHandler, SyncPageReadHandler pageReadHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(5564), page)), responseHandler, pageReadHandler, completedHandler, state);
        }

        public static IAsyncTask GetVideoPage(DeviceSession session, int page, IQResponseEventHandler responseHandler, SyncPageReadHandler pageReadHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(5347), page)), responseHandler, pageReadHandler, completedHandler, state);
        }

        /// <summary>
        /// Plain query under the namespace PlaylistQuery also uses, without an action or page.
        /// </summary>
        public static IAsyncTask GetPlaylists(DeviceSession session, IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object state)
        {
            return session.SendAsync(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(5547)), responseHandler, completedHandler, state);
        }

        /// <summary>
        /// Pure forwarding: the media id, path, thumbnail type, size and port go unchanged to
        /// FileRequests.
        /// </summary>
        public static IIQAsyncResult GetThumbnail(DeviceSession session, int mediaId, string path, ThumbnailType mediaType, int width, int height, int port, IQResponseEventHandler responseHandler, object state)
        {
            return FileRequests.GetMediaThumbnail(session, mediaId, path, mediaType, width, height, port, responseHandler, state);
        }
    }
}
