using System.Text;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Phone number comparison that ignores the formatting characters people and phones put in a
    /// number (spaces, dashes, dots, brackets).
    /// </summary>
    public static class PhoneNumberUtils
    {
        /// <summary>
        /// Whether two numbers are the same. A strict comparison wants the same dialable characters; a
        /// loose one also matches a number written with a country or trunk prefix against the same
        /// number without it, when the shorter still has at least seven digits.
        /// </summary>
        public static bool compare(string a, string b, bool useStrictComparison)
        {
            string x = Dialable(a);
            string y = Dialable(b);
            if (x.Length == 0 || y.Length == 0)
            {
                return false;
            }
            if (x == y)
            {
                return true;
            }
            if (useStrictComparison)
            {
                return false;
            }
            x = x.TrimStart('+');
            y = y.TrimStart('+');
            string shorter = x.Length <= y.Length ? x : y;
            string longer = x.Length <= y.Length ? y : x;
            return shorter.Length >= 7 && longer.EndsWith(shorter);
        }

        private static string Dialable(string number)
        {
            StringBuilder sb = new StringBuilder();
            if (number != null)
            {
                foreach (char c in number)
                {
                    if (char.IsDigit(c) || c == '+' || c == '*' || c == '#')
                    {
                        sb.Append(c);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
