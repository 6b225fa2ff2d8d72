namespace DORLAVIO.Localization
{
    /// <summary>
    /// The user-interface text lookup. No translation is bundled with this source: each key answers its default text.
    /// </summary>
    public static class ML
    {
        public static string GetText(string key, string defaultText)
        {
            return defaultText;
        }

        public static string GetText(int key, string defaultText)
        {
            return defaultText;
        }
    }
}
