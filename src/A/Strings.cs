/*
 * Loads a string table once from an embedded resource and returns entries by byte offset, interned
 * so repeated lookups share one instance.
 */
namespace A {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class Strings {
        internal static readonly byte[] data;

        static Strings() {
            if (data == null) {
                string resourceName = "Q29uZmlndXJhdGlvbiQ=";
                byte[] bytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                data = RRC.I(97L, stream);
            }
        }

        public Strings() {
        }

        /// <summary>
        /// Each entry starts with a length prefix. A clear top bit means one byte (0 to 127). Top
        /// bits 10 mean two bytes carrying 14 bits, so 0x80 0x2A gives 42. Top bits 11 mean four
        /// bytes carrying 30 bits. The length counts UTF-16 bytes, so 42 bytes decode to 21
        /// characters.
        /// </summary>
        internal static string Get(int offset) {
            int length = 0;
            if ((data[offset] & 0x80) == 0) {
                length = data[offset];
                offset++;
            } else if ((data[offset] & 0x40) == 0) {
                length = (data[offset] & -129) << 8;
                length |= data[offset + 1];
                offset += 2;
            } else {
                length = (data[offset] & -193) << 24;
                length |= data[offset + 1] << 16;
                length |= data[offset + 2] << 8;
                length |= data[offset + 3];
                offset += 4;
            }
            if (length < 1) {
                return string.Empty;
            }
            string text = Encoding.Unicode.GetString(data, offset, length);
            return string.Intern(text);
        }
    }
}
