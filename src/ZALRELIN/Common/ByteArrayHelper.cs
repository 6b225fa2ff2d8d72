using System.Text;

namespace ZALRELIN.Common
{
    public static class ByteArrayHelper
    {
        public static bool ContentEquals(byte[] x, byte[] y)
        {
            if (x == y)
                return true;
            if (x == null || y == null || x.Length != y.Length)
                return false;
            for (int i = 0; i < x.Length; i++)
                if (x[i] != y[i])
                    return false;
            return true;
        }

        public static string ToHexString(byte[] bytes, bool upperCase)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            string format = upperCase ? "X2" : "x2";
            foreach (byte b in bytes)
                sb.Append(b.ToString(format));
            return sb.ToString();
        }
    }
}
