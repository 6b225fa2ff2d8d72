/*
 * Named record adding a label name, text and an ordinal position.
 */
namespace DeviceSync
{
    internal class LabeledRecord : NamedRecord
    {
        public string LabelName;
        public string Text;
        public int Ordinal;
    }
}
