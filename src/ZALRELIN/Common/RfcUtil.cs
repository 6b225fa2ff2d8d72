using System;
using System.Collections.Generic;
using System.IO;
using A;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Maps file extensions to MIME types and back, and to type descriptors. All tables are filled
    /// once in the static constructor and never changed afterwards.
    /// </summary>
    public static partial class MimeTypes
    {
        private static Dictionary<string, string> typeDescriptors;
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
        private static Dictionary<string, string> mimeToExtension;
        private static Dictionary<string, string> extensionToMime;
        #region Ctor
        static MimeTypes()
        {
            // Keys must be lower case. GetDescriptorByMimeType lower-cases its argument before the
            // lookup, so a key with upper-case letters could never be matched.
            MimeTypes.typeDescriptors = new Dictionary<string, string>()
            {
                {CVK.I(3567), CVK.I(3586)},
                {CVK.I(3623), CVK.I(3648)},
                {CVK.I(3683), CVK.I(3702)},
                {CVK.I(3737), CVK.I(3768)},
                {CVK.I(3050), CVK.I(3819)},
                {CVK.I(3513), CVK.I(3819)},
                {CVK.I(3844), CVK.I(3992)},
                {CVK.I(4085), CVK.I(4130)}
            };
            MimeTypes.mimeToExtension = new Dictionary<string, string>();
            // Keys must be lower case and have no leading dot, because lookups normalize the
            // extension that way first. A duplicate key makes Add throw here, which fails the type
            // initializer and leaves the whole class unusable.
            MimeTypes.extensionToMime = new Dictionary<string, string>()
            {
                {CVK.I(4157), CVK.I(4164)},
                {CVK.I(4187), CVK.I(4194)},
                {CVK.I(4215), CVK.I(4164)},
                {CVK.I(4224), CVK.I(4194)},
                {CVK.I(4233), CVK.I(3111)},
                {CVK.I(4240), CVK.I(4247)},
                {CVK.I(4268), CVK.I(4247)},
                {CVK.I(4277), CVK.I(4247)},
                {CVK.I(4284), CVK.I(4291)},
                {CVK.I(4322), CVK.I(4329)},
                {CVK.I(4364), CVK.I(4371)},
                {CVK.I(4390), CVK.I(3737)},
                {CVK.I(4397), CVK.I(4404)},
                {CVK.I(4437), CVK.I(4444)},
                {CVK.I(4467), CVK.I(4478)},
                {CVK.I(4513), CVK.I(4520)},
                {CVK.I(4567), CVK.I(4520)},
                {CVK.I(4576), CVK.I(4247)},
                {CVK.I(4583), CVK.I(4247)},
                {CVK.I(4592), CVK.I(4599)},
                {CVK.I(4628), CVK.I(4635)},
                {CVK.I(4664), CVK.I(4671)},
                {CVK.I(4694), CVK.I(3090)},
                {CVK.I(4701), CVK.I(3090)},
                {CVK.I(4708), CVK.I(4715)},
                {CVK.I(4746), CVK.I(3090)},
                {CVK.I(4753), CVK.I(4760)},
                {CVK.I(4783), CVK.I(4790)},
                {CVK.I(4813), CVK.I(4820)},
                {CVK.I(4843), CVK.I(3090)},
                {CVK.I(4852), CVK.I(4859)},
                {CVK.I(4878), CVK.I(4885)},
                {CVK.I(4904), CVK.I(4911)},
                {CVK.I(4936), CVK.I(4911)},
                {CVK.I(4945), CVK.I(4911)},
                {CVK.I(4954), CVK.I(4959)},
                {CVK.I(4982), CVK.I(4987)},
                {CVK.I(5028), CVK.I(4987)},
                {CVK.I(5035), CVK.I(5042)},
                {CVK.I(5065), CVK.I(5072)},
                {CVK.I(5101), CVK.I(4959)},
                {CVK.I(5108), CVK.I(5115)},
                {CVK.I(5136), CVK.I(5115)},
                {CVK.I(5145), CVK.I(5152)},
                {CVK.I(5185), CVK.I(5194)},
                {CVK.I(5219), CVK.I(5226)},
                {CVK.I(3239), CVK.I(3283)},
                {CVK.I(5245), CVK.I(3683)},
                {CVK.I(5252), CVK.I(3567)},
                {CVK.I(5259), CVK.I(5266)},
                {CVK.I(5285), CVK.I(5294)},
                {CVK.I(5315), CVK.I(5294)},
                {CVK.I(5322), CVK.I(5294)},
                {CVK.I(5329), CVK.I(3071)},
                {CVK.I(5336), CVK.I(5343)},
                {CVK.I(5364), CVK.I(5343)},
                {CVK.I(5373), CVK.I(3623)},
                {CVK.I(5380), CVK.I(5387)},
                {CVK.I(5408), CVK.I(5387)},
                {CVK.I(5417), CVK.I(5426)},
                {CVK.I(5463), CVK.I(3029)},
                {CVK.I(5470), CVK.I(5477)},
                {CVK.I(5496), CVK.I(5477)},
                {CVK.I(5505), CVK.I(5512)},
                {CVK.I(5529), CVK.I(3050)},
                {CVK.I(5536), CVK.I(5543)},
                {CVK.I(5560), CVK.I(3424)},
                {CVK.I(5567), CVK.I(3424)},
                {CVK.I(3246), CVK.I(3130)},
                {CVK.I(3253), CVK.I(3314)},
                {CVK.I(3260), CVK.I(3393)},
                {CVK.I(3267), CVK.I(3167)},
                {CVK.I(3276), CVK.I(3208)}
            };
            // Builds the reverse map from the forward one. Several extensions can share one MIME
            // type, so only the first pair enumerated for each type is kept.
            foreach (KeyValuePair<string, string> keyValuePair in MimeTypes.extensionToMime)
            {
                // Without this check, the second extension with an already-seen MIME type would
                // make Add throw.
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
            string empty = string.Empty;
            if (!string.IsNullOrEmpty(extension))
                MimeTypes.extensionToMime.TryGetValue(extension.Trim().TrimStart('.').ToLower(), out empty);
            return empty;
        }

        /// <summary>
        /// MIME类型转扩展名
        /// </summary>
        /// <param name="mime"></param>
        /// <returns></returns>
        public static string ExtensionByMimeType(string mime)
        {
            string empty = string.Empty;
            // Unlike the other lookups, this one is not normalized, so the match is
            // case-sensitive. A null mime makes the dictionary throw ArgumentNullException, and an
            // unknown type returns null.
            MimeTypes.mimeToExtension.TryGetValue(mime, out empty);
            return empty;
        }
        
        #region GetTypeDescriptor

        /// <summary>
        /// MIME类型转类型标识
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static string GetDescriptorByMimeType(string mimeType)
        {
            string empty = string.Empty;
            if (!string.IsNullOrEmpty(mimeType))
            {
                // Lower-cased so the lookup matches the lower-case descriptor keys. The same
                // lower-cased string is then used for the reverse extension lookup.
                mimeType = mimeType.ToLower();
                if (!MimeTypes.typeDescriptors.TryGetValue(mimeType, out empty))
                {
                    // Reached only when no explicit descriptor exists; the extension is then
                    // formatted into the generic descriptor pattern. If neither lookup succeeds,
                    // the result is null, because the failed TryGetValue already cleared it.
                    string extension = ExtensionByMimeType(mimeType);
                    if (!string.IsNullOrEmpty(extension))
                        empty = string.Format(CVK.I(3546), (object)extension);
                }
            }
            return empty;
        }

        /// <summary>
        /// 扩展名转类型标识
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetDescriptorByExtension(string extension)
        {
            string empty = string.Empty;
            if (!string.IsNullOrEmpty(extension))
            {
                string normalized = extension.Trim().TrimStart('.').ToLower();
                string str = MimeTypeByExtension(normalized);
                // The descriptor table is consulted only when a MIME type was found. Any other
                // case falls back to the generic pattern built from the normalized extension, so
                // this method never returns null for non-empty input.
                if (string.IsNullOrEmpty(str) || !MimeTypes.typeDescriptors.TryGetValue(str, out empty))
                    empty = string.Format(CVK.I(3546), (object)normalized);
            }
            return empty;
        }
        #endregion

        #endregion
    }
}
