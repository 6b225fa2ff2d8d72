/*
 * Holds a resource identifier and its parts, with equality and hashing based only on the full id.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResID
    {
        public int package, type, entry, id;
        /// <summary>
        /// The package takes bits 24–31, the type bits 16–23 and the entry bits 0–15. Example:
        /// 0x7F020001 gives package 127, type 2, entry 1. The shift is arithmetic, so an id with
        /// its top bit set gives a negative package.
        /// </summary>
        public ResID(int id) : this(id >> 24, id >> 16 & 0xFF, id & 0xFFFF, id)
        {
        }
        public ResID(int package, int type, int entry, int id)
        {
            this.package = package;
            this.type = type;
            this.entry = entry;
            this.id = id;
        }
        public override string ToString()
        {
            return string.Format("{0}", id);
        }
        public override int GetHashCode()
        {
            int hash = 7;
            hash = 59 * hash + id;
            return hash;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (GetType() != obj.GetType())
            {
                return false;
            }
            ResID other = (ResID)obj;
            if (id != other.id)
            {
                return false;
            }
            return true;
        }
    }
}
