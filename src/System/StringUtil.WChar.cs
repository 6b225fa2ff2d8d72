namespace System
{
    public static partial class StringUtils
    {
        /// <summary>
        /// Copies str into result as a zero-terminated wide-character string. A buffer that is there
        /// keeps its length: the text is cut to leave room for the terminator and the rest is
        /// cleared. A null buffer is made just long enough. A null string copies as empty.
        /// </summary>
        public static void ToWCharArray(string str, ref char[] result)
        {
            if (str == null)
                str = string.Empty;
            if (result == null)
                result = new char[str.Length + 1];
            int count = Math.Max(0, Math.Min(str.Length, result.Length - 1));
            str.CopyTo(0, result, 0, count);
            Array.Clear(result, count, result.Length - count);
        }
    }
}
