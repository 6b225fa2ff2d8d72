/*
 * Maps between file extensions, MIME types and type descriptors using lookup tables built once in
 * the static constructor, with contents fetched from HiddenStrings by number. Extension lookups
 * trim whitespace and leading dots and lowercase the input, then consult extensionToMime. The
 * reverse direction uses mimeToExtension, which is derived from extensionToMime. Descriptors come
 * from typeDescriptors, with a formatted fallback built from the extension. A miss returns an
 * empty string or null depending on the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using A;

namespace ZALRELIN.Common
{
    public static partial class MimeTypes
    {
        /// <summary>
        /// Maps a MIME type to its type descriptor; the default comparer is case-sensitive, which
        /// is why GetDescriptorByMimeType lowercases its argument first.
        /// </summary>
        private static Dictionary<string, string> typeDescriptors;
        /// <summary>
        /// These public constants are not used by the lookup tables, whose contents all come from
        /// HiddenStrings.
        /// </summary>
        public const string TextPlain = "text/plain";
        public const string VideoMp4 = "video/mp4";
        public const string AudioMpeg = "audio/mpeg";
        public const string ImageJpeg = "image/jpeg";
        public const string ImagePng = "image/png";
        public const string TextVCard = "text/vcard";
        public const string TextXVCard = "text/x-vcard";
        public const string ApplicationEpub = "application/epub+zip";
        public const string ApplicationZip = "application/zip";
        public const string ApplicationIPhone = "application/iphone";
        public const string ApplicationSmil = "application/smil";
        public const string ApplicationOctetStream = "application/octet-stream";
        /// <summary>
        /// Reverse of extensionToMime, holding one extension per MIME type; it is filled only by
        /// the loop at the end of the static constructor.
        /// </summary>
        private static Dictionary<string, string> mimeToExtension;
        /// <summary>
        /// Keys are looked up lowercased with no leading dot, so an entry only matches if its key
        /// is stored in that form.
        /// </summary>
        private static Dictionary<string, string> extensionToMime;
        #region Ctor
        static MimeTypes()
        {
            // Collection initialisers call Add, so a duplicate key in any of these tables throws
            // during type initialisation and makes every member of MimeTypes unusable.
            MimeTypes.typeDescriptors = new Dictionary<string, string>()
            {
                {HiddenStrings.GetString(3567), HiddenStrings.GetString(3586)},
                {HiddenStrings.GetString(3623), HiddenStrings.GetString(3648)},
                {HiddenStrings.GetString(3683), HiddenStrings.GetString(3702)},
                {HiddenStrings.GetString(3737), HiddenStrings.GetString(3768)},
                {HiddenStrings.GetString(3050), HiddenStrings.GetString(3819)},
                {HiddenStrings.GetString(3513), HiddenStrings.GetString(3819)},
                {HiddenStrings.GetString(3844), HiddenStrings.GetString(3992)},
                {HiddenStrings.GetString(4085), HiddenStrings.GetString(4130)}
            };
            MimeTypes.mimeToExtension = new Dictionary<string, string>();
            // Several extensions share one MIME value, as the repeated value entries show; only
            // one of them survives in the reverse map.
            MimeTypes.extensionToMime = new Dictionary<string, string>()
            {
                {HiddenStrings.GetString(4157), HiddenStrings.GetString(4164)},
                {HiddenStrings.GetString(4187), HiddenStrings.GetString(4194)},
                {HiddenStrings.GetString(4215), HiddenStrings.GetString(4164)},
                {HiddenStrings.GetString(4224), HiddenStrings.GetString(4194)},
                {HiddenStrings.GetString(4233), HiddenStrings.GetString(3111)},
                {HiddenStrings.GetString(4240), HiddenStrings.GetString(4247)},
                {HiddenStrings.GetString(4268), HiddenStrings.GetString(4247)},
                {HiddenStrings.GetString(4277), HiddenStrings.GetString(4247)},
                {HiddenStrings.GetString(4284), HiddenStrings.GetString(4291)},
                {HiddenStrings.GetString(4322), HiddenStrings.GetString(4329)},
                {HiddenStrings.GetString(4364), HiddenStrings.GetString(4371)},
                {HiddenStrings.GetString(4390), HiddenStrings.GetString(3737)},
                {HiddenStrings.GetString(4397), HiddenStrings.GetString(4404)},
                {HiddenStrings.GetString(4437), HiddenStrings.GetString(4444)},
                {HiddenStrings.GetString(4467), HiddenStrings.GetString(4478)},
                {HiddenStrings.GetString(4513), HiddenStrings.GetString(4520)},
                {HiddenStrings.GetString(4567), HiddenStrings.GetString(4520)},
                {HiddenStrings.GetString(4576), HiddenStrings.GetString(4247)},
                {HiddenStrings.GetString(4583), HiddenStrings.GetString(4247)},
                {HiddenStrings.GetString(4592), HiddenStrings.GetString(4599)},
                {HiddenStrings.GetString(4628), HiddenStrings.GetString(4635)},
                {HiddenStrings.GetString(4664), HiddenStrings.GetString(4671)},
                {HiddenStrings.GetString(4694), HiddenStrings.GetString(3090)},
                {HiddenStrings.GetString(4701), HiddenStrings.GetString(3090)},
                {HiddenStrings.GetString(4708), HiddenStrings.GetString(4715)},
                {HiddenStrings.GetString(4746), HiddenStrings.GetString(3090)},
                {HiddenStrings.GetString(4753), HiddenStrings.GetString(4760)},
                {HiddenStrings.GetString(4783), HiddenStrings.GetString(4790)},
                {HiddenStrings.GetString(4813), HiddenStrings.GetString(4820)},
                {HiddenStrings.GetString(4843), HiddenStrings.GetString(3090)},
                {HiddenStrings.GetString(4852), HiddenStrings.GetString(4859)},
                {HiddenStrings.GetString(4878), HiddenStrings.GetString(4885)},
                {HiddenStrings.GetString(4904), HiddenStrings.GetString(4911)},
                {HiddenStrings.GetString(4936), HiddenStrings.GetString(4911)},
                {HiddenStrings.GetString(4945), HiddenStrings.GetString(4911)},
                {HiddenStrings.GetString(4954), HiddenStrings.GetString(4959)},
                {HiddenStrings.GetString(4982), HiddenStrings.GetString(4987)},
                {HiddenStrings.GetString(5028), HiddenStrings.GetString(4987)},
                {HiddenStrings.GetString(5035), HiddenStrings.GetString(5042)},
                {HiddenStrings.GetString(5065), HiddenStrings.GetString(5072)},
                {HiddenStrings.GetString(5101), HiddenStrings.GetString(4959)},
                {HiddenStrings.GetString(5108), HiddenStrings.GetString(5115)},
                {HiddenStrings.GetString(5136), HiddenStrings.GetString(5115)},
                {HiddenStrings.GetString(5145), HiddenStrings.GetString(5152)},
                {HiddenStrings.GetString(5185), HiddenStrings.GetString(5194)},
                {HiddenStrings.GetString(5219), HiddenStrings.GetString(5226)},
                {HiddenStrings.GetString(3239), HiddenStrings.GetString(3283)},
                {HiddenStrings.GetString(5245), HiddenStrings.GetString(3683)},
                {HiddenStrings.GetString(5252), HiddenStrings.GetString(3567)},
                {HiddenStrings.GetString(5259), HiddenStrings.GetString(5266)},
                {HiddenStrings.GetString(5285), HiddenStrings.GetString(5294)},
                {HiddenStrings.GetString(5315), HiddenStrings.GetString(5294)},
                {HiddenStrings.GetString(5322), HiddenStrings.GetString(5294)},
                {HiddenStrings.GetString(5329), HiddenStrings.GetString(3071)},
                {HiddenStrings.GetString(5336), HiddenStrings.GetString(5343)},
                {HiddenStrings.GetString(5364), HiddenStrings.GetString(5343)},
                {HiddenStrings.GetString(5373), HiddenStrings.GetString(3623)},
                {HiddenStrings.GetString(5380), HiddenStrings.GetString(5387)},
                {HiddenStrings.GetString(5408), HiddenStrings.GetString(5387)},
                {HiddenStrings.GetString(5417), HiddenStrings.GetString(5426)},
                {HiddenStrings.GetString(5463), HiddenStrings.GetString(3029)},
                {HiddenStrings.GetString(5470), HiddenStrings.GetString(5477)},
                {HiddenStrings.GetString(5496), HiddenStrings.GetString(5477)},
                {HiddenStrings.GetString(5505), HiddenStrings.GetString(5512)},
                {HiddenStrings.GetString(5529), HiddenStrings.GetString(3050)},
                {HiddenStrings.GetString(5536), HiddenStrings.GetString(5543)},
                {HiddenStrings.GetString(5560), HiddenStrings.GetString(3424)},
                {HiddenStrings.GetString(5567), HiddenStrings.GetString(3424)},
                {HiddenStrings.GetString(3246), HiddenStrings.GetString(3130)},
                {HiddenStrings.GetString(3253), HiddenStrings.GetString(3314)},
                {HiddenStrings.GetString(3260), HiddenStrings.GetString(3393)},
                {HiddenStrings.GetString(3267), HiddenStrings.GetString(3167)},
                {HiddenStrings.GetString(3276), HiddenStrings.GetString(3208)}
            };
            foreach (KeyValuePair<string, string> keyValuePair in MimeTypes.extensionToMime)
            {
                // For a MIME type shared by several extensions, the first extension seen during
                // enumeration wins and the rest are not reverse-mapped.
                if (!MimeTypes.mimeToExtension.ContainsKey(keyValuePair.Value))
                    MimeTypes.mimeToExtension.Add(keyValuePair.Value, keyValuePair.Key);
            }
        }
        #endregion

        #region 静态方法

        /// <summary>
        /// 文件名转MIME类型
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string MimeTypeByFileName(string fileName)
        {
            // Path.GetExtension keeps the dot and returns an empty string when there is no
            // extension. Both cases are handled by MimeTypeByExtension.
            if (!string.IsNullOrEmpty(fileName))
                return MimeTypes.MimeTypeByExtension(Path.GetExtension(fileName));
            // A null or empty file name gives an empty string without calling Path.GetExtension.
            return string.Empty;
        }

        /// <summary>
        /// 扩展名转MIME类型
        /// 支持带"."或者不带"."格式扩展名
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string MimeTypeByExtension(string extension)
        {
            string mimeType = string.Empty;
            if (!string.IsNullOrEmpty(extension))
                MimeTypes.extensionToMime.TryGetValue(extension.Trim().TrimStart('.').ToLower(), out mimeType);
            return mimeType;
        }

        /// <summary>
        /// MIME类型转扩展名
        /// </summary>
        /// <param name="mime"></param>
        /// <returns></returns>
        public static string ExtensionByMimeType(string mime)
        {
            string extension = string.Empty;
            // No normalisation is applied, so the MIME string must match a stored value exactly,
            // including case. Null throws ArgumentNullException from the dictionary, and a miss
            // returns null because TryGetValue overwrites the initial empty string.
            MimeTypes.mimeToExtension.TryGetValue(mime, out extension);
            return extension;
        }
        
        #region GetTypeDescriptor

        /// <summary>
        /// MIME类型转类型标识
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static string GetDescriptorByMimeType(string mimeType)
        {
            string descriptor = string.Empty;
            if (!string.IsNullOrEmpty(mimeType))
            {
                // Lowercasing here lets mixed-case input match both typeDescriptors and, through
                // ExtensionByMimeType, the reverse map.
                mimeType = mimeType.ToLower();
                // On a miss descriptor becomes null and is replaced only if an extension is found,
                // so an unknown MIME type returns null while null or empty input returns an empty
                // string.
                if (!MimeTypes.typeDescriptors.TryGetValue(mimeType, out descriptor))
                {
                    string extension = ExtensionByMimeType(mimeType);
                    // The fallback formats the extension into the HiddenStrings format string
                    // shared with GetDescriptorByExtension, so both methods give the same text for
                    // a given extension.
                    if (!string.IsNullOrEmpty(extension))
                        descriptor = string.Format(HiddenStrings.GetString(3546), extension);
                }
            }
            return descriptor;
        }

        /// <summary>
        /// 扩展名转类型标识
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetDescriptorByExtension(string extension)
        {
            string descriptor = string.Empty;
            if (!string.IsNullOrEmpty(extension))
            {
                // MimeTypeByExtension normalises again, which has no further effect on an already
                // normalised string.
                string normalized = extension.Trim().TrimStart('.').ToLower();
                string mimeType = MimeTypeByExtension(normalized);
                // The || short-circuits, so the descriptor table is consulted only when a MIME
                // type was found. Any miss, including a null left by TryGetValue, is overwritten
                // by the formatted fallback. Whitespace-only input normalises to an empty string
                // and is still formatted.
                if (string.IsNullOrEmpty(mimeType) || !MimeTypes.typeDescriptors.TryGetValue(mimeType, out descriptor))
                    descriptor = string.Format(HiddenStrings.GetString(3546), normalized);
            }
            return descriptor;
        }
        #endregion

        #endregion
    }
}
