/*
 * Labeled record splitting a person's name into prefix, given, additional, family and suffix
 * parts, plus phonetic spellings.
 */
namespace DeviceSync
{
    internal class StructuredNameRecord : LabeledRecord
    {
        public string Prefix;
        public string GivenName;
        public string AdditionalNames;
        public string FamilyName;
        public string Suffix;
        public string PhoneticGivenName;
        public string PhoneticFamilyName;
        public string PhoneticMiddleName;
    }
}
