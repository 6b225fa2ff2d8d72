/*
 * General query pairing a namespace chosen by the caller with a MediaAction, for requests that
 * carry no item payload.
 */
using App.Sms;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 普通Query
    /// </summary>
    public class MediaIQQuery : IQQuery
    {
        public MediaAction action;
        public MediaIQQuery(string ns, MediaAction action)
            : base(ns)
        {
            this.action = action;
        }
    }
}
