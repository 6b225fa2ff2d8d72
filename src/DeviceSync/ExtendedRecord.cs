/*
 * Labeled record with one free-text description added to its fields.
 */
namespace DeviceSync
{
    internal class ExtendedRecord : LabeledRecord
    {
        public string Description;
    }
}
