namespace ZALRELIN.Common
{
    /// <summary>
    /// Compares phone numbers as a phone would match a caller against its contacts.
    /// </summary>
    public static class PhoneNumberUtils
    {
        private const int MinMatch = 7;

        /// <summary>
        /// Strict: the numbers' dialable characters (digits, '+', '*', '#') are the same. Loose:
        /// separators and a leading country or trunk prefix are ignored: the shorter number's digits,
        /// at least seven, end the longer's, or both have the same digits.
        /// </summary>
        public static bool compare(string a, string b, bool strict)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (strict)
            {
                return Keep(a, "+*#") == Keep(b, "+*#");
            }
            string da = Keep(a, string.Empty);
            string db = Keep(b, string.Empty);
            if (da.Length == 0 || db.Length == 0)
            {
                return a == b;
            }
            if (da == db)
            {
                return true;
            }
            string shorter = da.Length < db.Length ? da : db;
            string longer = da.Length < db.Length ? db : da;
            return shorter.Length >= MinMatch && longer.EndsWith(shorter, System.StringComparison.Ordinal);
        }

        private static string Keep(string number, string extra)
        {
            System.Text.StringBuilder kept = new System.Text.StringBuilder(number.Length);
            foreach (char c in number)
            {
                if ((c >= '0' && c <= '9') || extra.IndexOf(c) >= 0)
                {
                    kept.Append(c);
                }
            }
            return kept.ToString();
        }
    }
}
