/*
 * Container that wraps the array of message threads as one serializable unit.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    internal class MessageContent {

        public MsgThreadRecord[] Threads;
        
        public MessageContent() {
        }
    }
}
