namespace ApkDecoder
{
    public class LW
    {
        public int I, Z, AB, BB;
        /// <summary>
        /// Splits a packed id using the arithmetic shift, which binds tighter than &amp;. Example:
        /// 0x7F020001 gives 127, 2, 1. Ids with the top bit set give a negative first part.
        /// </summary>
        public LW(int I) : this(I >> 24, I >> 16 & 0xFF, I & 0xFFFF, I)
        {
        }
        public LW(int I, int Z, int AB, int BB)
        {
            this.I = I;
            this.Z = Z;
            this.AB = AB;
            this.BB = BB;
        }
        public override string ToString()
        {
            return string.Format("{0}", BB);
        }
        /// <summary>
        /// Hash and equality use only the full id, so instances with the same id but different
        /// parts are equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 7;
            hash = 59 * hash + BB;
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
            LW other = (LW)obj;
            if (BB != other.BB)
            {
                return false;
            }
            return true;
        }
    }
}
