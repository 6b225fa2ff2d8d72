/*
 * Holds one postal address split into parts, adding to the inherited id, name, label and ordinal.
 */
namespace DeviceSync
{
    internal class AddressRecord : LabeledRecord
    {
        public string PoBox;
        public string ExtendedAddress;
        public string StreetAddress;
        public string Locality;
        public string Region;
        public string PostalCode;
        public string CountryName;
    }
}
