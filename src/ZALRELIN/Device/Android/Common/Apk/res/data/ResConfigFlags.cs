using System;
using System.Text;
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// Describes one resource configuration. The qualifier string is built once in the full
    /// constructor and cached.
    /// </summary>
    public class ResConfigFlags
    {
        private const string DefaultText = "DEFAULT";
        private const char EmptyChar = '\0';
        #region Configuration
        /// <summary>
        /// Config of MCC
        /// </summary>
        public short mcc;
        /// <summary>
        /// Config of MNC
        /// </summary>
        public short mnc;
        /// <summary>
        /// Config of Language
        /// </summary>
        public char[] language;
        /// <summary>
        /// Config of Region
        /// </summary>
        public char[] country;
        /// <summary>
        /// Layout direction
        /// </summary>
        public byte layoutDirection;
        /// <summary>
        /// Screen size
        /// </summary>
        public byte screenSize;
        /// <summary>
        /// Screen density
        /// </summary>
        public short density;
        /// <summary>
        /// Touchscreen layout
        /// </summary>
        public byte touchscreen;
        /// <summary>
        /// Keyboard layout
        /// </summary>
        public byte keyboard;
        /// <summary>
        /// Nav layout
        /// </summary>
        public byte navigation;
        /// <summary>
        /// Screen's width in dip
        /// </summary>
        public short screenWidthDp;
        /// <summary>
        /// Screen's height in dip
        /// </summary>
        public short screenHeightDp;
        /// <summary>
        /// Smallest screen width
        /// </summary>
        public short smallestScreenWidthDp;
        /// <summary>
        /// Screensize flag
        /// </summary>
        public byte screenLayout;
        /// <summary>
        /// Screenlayout flag
        /// </summary>
        public byte screenLayout2;
        /// <summary>
        /// Is default config
        /// </summary>
        public bool isInvalid;
        private string qualifiers;
        #endregion

        /// <summary>
        /// Leaves qualifiers empty, so ToString reports "DEFAULT". Language and region are two zero
        /// chars.
        /// </summary>
        public ResConfigFlags()
        {
            mcc = 0;
            mnc = 0;
            language = new char[2];
            country = new char[2];
            layoutDirection = 0;
            screenSize = 0;
            density = 0;
            touchscreen = 0;
            keyboard = 0;
            navigation = 0;
            screenWidthDp = 0;
            screenHeightDp = 0;
            smallestScreenWidthDp = 0;
            screenLayout = 0;
            screenLayout2 = 0;
            isInvalid = false;
            qualifiers = string.Empty;
        }
        /// <summary>
        /// Parameter names shadow the fields of the same name, so those fields are set through
        /// "this.". Byte values can never be negative, so only the upper bounds apply.
        /// Each out-of-range value is reset to 0 and sets the flag.
        /// </summary>
        public ResConfigFlags(short mcc, short mnc, char[] language, char[] country, byte layoutDirection, byte screenSize, short density, byte touchscreen, byte keyboard, byte navigation, short screenWidthDp, short screenHeightDp, short smallestScreenWidthDp, byte screenLayout, byte screenLayout2, bool isInvalid)
        {
            if (layoutDirection < 0 || layoutDirection > 3)
            {
                layoutDirection = 0; isInvalid = true;
            }
            if (screenSize < 0 || screenSize > 3)
            {
                screenSize = 0; isInvalid = true;
            }
            if (density < -1)
            {
                density = 0; isInvalid = true;
            }
            if (touchscreen < 0 || touchscreen > 3)
            {
                touchscreen = 0; isInvalid = true;
            }
            if (keyboard < 0 || keyboard > 4)
            {
                keyboard = 0; isInvalid = true;
            }
            this.mcc = mcc;
            this.mnc = mnc;
            this.language = language;
            this.country = country;
            this.layoutDirection = layoutDirection;
            this.screenSize = screenSize;
            this.density = density;
            this.touchscreen = touchscreen;
            this.keyboard = keyboard;
            this.navigation = navigation;
            this.screenWidthDp = screenWidthDp;
            this.screenHeightDp = screenHeightDp;
            this.smallestScreenWidthDp = smallestScreenWidthDp;
            this.screenLayout = screenLayout;
            this.screenLayout2 = screenLayout2;
            this.isInvalid = isInvalid;
            // Built last, after every field is assigned.
            qualifiers = BuildQualifiers();
        }
        /// <summary>
        /// Several values are reused as case labels for different fields; for example, 1 to 3 serve
        /// layout direction, screen size, hidden keys, touchscreen and keyboard.
        /// </summary>
        public const byte FB = 0;
        public const byte GB = 1;
        public const byte HB = 2;
        public const byte IB = 3;
        public const byte JB = 0;
        public const byte KB = 1;
        public const byte LB = 2;
        public const byte MB = 3;
        public const short DensityDefault = 0;
        public const short DensityLow = 120;
        public const short DensityMedium = 160;
        public const short DensityHigh = 240;
        public const short DensityXHigh = 320;
        public const short DensityAny = -1;
        public const byte NB = 0;
        public const byte OB = 1;
        public const byte PB = 2;
        public const byte QB = 3;
        public const byte RB = 0;
        public const byte SB = 1;
        public const byte TB = 2;
        public const byte UB = 3;
        public const byte VB = 4;
        public const byte WB = 3;
        public const byte XB = 0;
        public const byte YB = 1;
        public const byte ZB = 2;
        public const byte AC = 3;
        public const byte CC = 12;
        public const byte EC = 0;
        public const byte FC = 4;
        public const byte GC = 8;
        public const byte HC = 15;
        public const byte IC = 0;
        public const byte JC = 1;
        public const byte LC = 2;
        public const byte MC = 3;
        public const byte NC = 4;
        public const byte OC = 48;
        public const byte PC = 0;
        public const byte QC = 16;
        public const byte RC = 32;
        public const byte SC = 15;
        public const byte TC = 0;
        public const byte UC = 1;
        public const byte VC = 2;
        public const byte WC = 3;
        public const byte XC = 48;
        public const byte YC = 0;
        public const byte ZC = 16;
        public const byte AD = 32;
        /// <summary>
        /// Static, so flagged configs get unique suffixes across all instances: "-0.default",
        /// "-1.default", and so on.
        /// </summary>
        private static int defaultCounter;
        public string getQualifiers()
        {
            return qualifiers;
        }
        private string BuildQualifiers()
        {
            StringBuilder builder = new StringBuilder();
            // The MNC is written only together with an MCC. Example: mcc=310, mnc=260 gives
            // "mcc310-mnc260"; every later part starts with '-'.
            if (mcc != 0)
            {
                builder.Append("mcc").Append(string.Format("{0}", mcc));
                if (mnc != 0)
                {
                    builder.Append("-mnc").Append(mnc);
                }
            }
            // Only the first char decides whether a language is written. Example: "en" and "US"
            // give "-en-rUS".
            if (language[0] != 0)
            {
                builder.Append('-').Append(language);
                if (country[0] != 0)
                {
                    builder.Append("-r").Append(country);
                }
            }
            // The low 4 bits pick the size label and bits 4 and 5 pick the shape. Example: screenLayout=0x23
            // gives "-finger-landscape".
            int size = screenLayout & 15;
            switch (size)
            {
                case JC:
                    builder.Append("-notouch");
                    break;
                case LC:
                    builder.Append("-stylus");
                    break;
                case MC:
                    builder.Append("-finger");
                    break;
                case NC:
                    builder.Append("-large");
                    break;
            }
            int shape = screenLayout & 48;
            if (shape == 32)
            {
                builder.Append("-landscape");
            }
            else
                if (shape == 16)
                {
                    builder.Append("-port");
                }
            switch (layoutDirection)
            {
                case OB:
                    builder.Append("-ldltr");
                    break;
                case PB:
                    builder.Append("-ldrtl");
                    break;
                case QB:
                    builder.Append("-layoutDir");
                    break;
            }
            // The low nibble of screenLayout2 selects round; bits 4 and 5 select wide colour gamut.
            int round = screenLayout2 & 15;
            if (round == MC)
            {
                builder.Append("-notround");
            }
            else
                if (round == LC)
                {
                    builder.Append("-round");
                }
            int gamut = screenLayout2 & 48;
            if (gamut == 32)
            {
                builder.Append("-widecg");
            }
            else
                if (gamut == 16)
                {
                    builder.Append("-notwidecg");
                }
            // -1 gives "-anydpi" and 0 adds nothing. Values other than the four named ones are
            // printed raw, so 480 gives "-480dpi".
            short density = this.density;
            if (density != DensityAny)
            {
                switch (density)
                {
                    case DensityDefault:
                        break;
                    case DensityLow:
                        builder.Append("-ldpi");
                        break;
                    case DensityMedium:
                        builder.Append("-mdpi");
                        break;
                    case DensityHigh:
                        builder.Append("-hdpi");
                        break;
                    case DensityXHigh:
                        builder.Append("-xhdpi");
                        break;
                    default:
                        builder.Append('-').Append(density).Append("dpi");
                        break;
                }
            }
            else
            {
                builder.Append("-anydpi");
            }
            switch (screenSize)
            {
                case OB:
                    builder.Append("-small");
                    break;
                case PB:
                    builder.Append("-normal");
                    break;
                case QB:
                    builder.Append("-large");
                    break;
            }
            // navigation bits 0 and 1 give the hidden-keys label, and bits 2 and 3 give "-v1" for 4 or
            // "-v2" for 8.
            switch (navigation & 3)
            {
                case OB:
                    builder.Append("-hidden");
                    break;
                case PB:
                    builder.Append("-vhidden");
                    break;
                case QB:
                    builder.Append("-hhidden");
                    break;
            }
            switch (touchscreen)
            {
                case OB:
                    builder.Append("-finger");
                    break;
                case PB:
                    builder.Append("-210keys");
                    break;
                case QB:
                    builder.Append("-stylus");
                    break;
            }
            switch (navigation & 12)
            {
                case FC:
                    builder.Append("-v1");
                    break;
                case GC:
                    builder.Append("-v2");
                    break;
            }
            switch (keyboard)
            {
                case OB:
                    builder.Append("-qwerty");
                    break;
                case PB:
                    builder.Append("-12key");
                    break;
                case QB:
                    builder.Append("-notkeys");
                    break;
                case VB:
                    builder.Append("-h(hidden)keys");
                    break;
                default:
                    break;
            }
            // Written only when both dimensions are set, larger first. Example: screenWidthDp=480, screenHeightDp=800 gives
            // "-800x480".
            if (screenWidthDp != 0 && screenHeightDp != 0)
            {
                if (screenWidthDp > screenHeightDp)
                {
                    builder.Append(string.Format("-{0}x{1}", screenWidthDp, screenHeightDp));
                }
                else
                {
                    builder.Append(string.Format("-{0}x{1}", screenHeightDp, screenWidthDp));
                }
            }
            // Written only when above the implied value of 0, 4 or 8. Example: smallestScreenWidthDp=600 gives
            // "-sw600".
            if (smallestScreenWidthDp > GetImpliedSmallestWidth())
            {
                builder.Append("-sw").Append(smallestScreenWidthDp);
            }
            if (isInvalid)
            {
                builder.Append(string.Format("-{0}.default", defaultCounter++));
            }
            return builder.ToString();
        }
        /// <summary>
        /// Returns 8 when any of the low six bits of screenLayout2 are set. Otherwise it returns 4 when
        /// screenLayout's low six bits are set or density is non-zero, and 0 otherwise.
        /// </summary>
        private short GetImpliedSmallestWidth()
        {
            if ((screenLayout2 & 63) != PC)
            {
                return GC;
            }
            if ((screenLayout & 63) != PC || density != DensityDefault)
            {
                return FC;
            }
            return EC;
        }
        /// <summary>
        /// An empty qualifier string is shown as "DEFAULT"; ResConfig and the icon dictionary keys use
        /// this text.
        /// </summary>
        public override string ToString()
        {
            return getQualifiers().Equals(string.Empty) ? "DEFAULT" : getQualifiers();
        }
    }
}
