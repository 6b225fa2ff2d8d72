/*
 * Container that wraps the array of call-log records as one serializable unit.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    internal class CalllogContent {

        public CalllogRecord[] Calllog;

        public CalllogContent() {
        }
    }
}
