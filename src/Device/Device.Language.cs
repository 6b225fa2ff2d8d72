using System;
using System.Globalization;

namespace Device
{
    /// <summary>
    /// The phone's system languages that have their own camera folder name (Environment).
    /// </summary>
    enum Language
    {
        Unknown,
        English,
        ChineseSimplified,
        ChineseTraditional,
        Russian,
        French,
        Italian,
        German,
        Spanish,
        Portuguese,
        Turkish,
        Japanese,
        Korean,
        Arabic,
        Persian,
        Thai,
        Greek,
        Hebrew,
        Czech,
        Dutch,
        Norwegian,
        Swedish,
        Catalan,
        Croatian,
        Danish,
        Finnish,
        Hungarian,
        Indonesian,
        Malay,
        Polish,
        Romanian
    }

    static class Languages
    {
        private static readonly string[] codes =
        {
            "en", "zh", "zh", "ru", "fr", "it", "de", "es", "pt", "tr", "ja", "ko", "ar", "fa", "th", "el", "he",
            "cs", "nl", "nb", "sv", "ca", "hr", "da", "fi", "hu", "id", "ms", "pl", "ro"
        };

        /// <summary>
        /// The language of a culture given by its native name (as the phone's device info holds it) or by its
        /// code; Chinese is traditional for Taiwan, Hong Kong and Macao.
        /// </summary>
        public static Language FromName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Language.Unknown;
            }
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (string.Equals(culture.NativeName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(culture.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(culture.TwoLetterISOLanguageName, name, StringComparison.OrdinalIgnoreCase))
                {
                    string code = culture.TwoLetterISOLanguageName == "no" || culture.TwoLetterISOLanguageName == "nn" ? "nb" : culture.TwoLetterISOLanguageName;
                    if (code == "zh")
                    {
                        bool traditional = culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO") || culture.Name.Contains("Hant");
                        return traditional ? Language.ChineseTraditional : Language.ChineseSimplified;
                    }
                    int index = Array.IndexOf(codes, code);
                    return index < 0 ? Language.Unknown : (Language)(index + 1);
                }
            }
            return Language.Unknown;
        }
    }
}
