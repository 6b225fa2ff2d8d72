/*
 * Plain holder of three strings, an identifier, a count kept as text, and a description, each
 * stored in a backing field with a public getter and setter.
 */
namespace App.Backup.Internal
{
    class DataSummary
    {
        string uid;
        public string UID
        {
            get { return uid; }
            set { uid = value; }
        }
        string dataCount;
        public string DataCount
        {
            get { return dataCount; }
            set { dataCount = value; }
        }
        string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }
}
