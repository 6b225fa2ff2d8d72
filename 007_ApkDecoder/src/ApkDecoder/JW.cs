using System;
namespace ApkDecoder
{
    /// <summary>
    /// Wraps one KW so MW can hand out a single instance per configuration.
    /// </summary>
    public class JW
    {
        private KW config;
        public JW(KW I)
        {
            config = I;
        }
        public KW I()
        {
            return config;
        }
        /// <summary>
        /// True only for an empty qualifier string. A config flagged by the KW range checks carries
        /// a ".default" suffix and is not counted as default.
        /// </summary>
        public bool dl()
        {
            return config.I().Equals(string.Empty);
        }
        public override string ToString()
        {
            return config.ToString();
        }
    }
}
