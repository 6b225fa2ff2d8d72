/*
 * Query under a fixed namespace whose only constructor always sets the action to remove.
 */
using App.Sms;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class FTPStopQuery : IQQuery
    {
        public FileAction action;
        public FTPStopQuery()
            : base(EmbeddedStrings.DecodeString(6662))
        {
            action = FileAction.remove;
        }
    }
}
