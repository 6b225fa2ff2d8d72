using System;
using System.Text;
namespace ApkDecoder
{
    /// <summary>
    /// Describes one resource configuration. The qualifier string is built once in the full
    /// constructor and cached.
    /// </summary>
    public class KW
    {
        private const string DefaultText = "DEFAULT";
        private const char EmptyChar = '\0';
        #region Configuration
        /// <summary>
        /// Config of MCC
        /// </summary>
        public short p;
        /// <summary>
        /// Config of MNC
        /// </summary>
        public short q;
        /// <summary>
        /// Config of Language
        /// </summary>
        public char[] r;
        /// <summary>
        /// Config of Region
        /// </summary>
        public char[] s;
        /// <summary>
        /// Layout direction
        /// </summary>
        public byte t;
        /// <summary>
        /// Screen size
        /// </summary>
        public byte u;
        /// <summary>
        /// Screen density
        /// </summary>
        public short AB;
        /// <summary>
        /// Touchscreen layout
        /// </summary>
        public byte v;
        /// <summary>
        /// Keyboard layout
        /// </summary>
        public byte BB;
        /// <summary>
        /// Nav layout
        /// </summary>
        public byte CB;
        /// <summary>
        /// Screen's width in dip
        /// </summary>
        public short w;
        /// <summary>
        /// Screen's height in dip
        /// </summary>
        public short x;
        /// <summary>
        /// Smallest screen width
        /// </summary>
        public short DB;
        /// <summary>
        /// Screensize flag
        /// </summary>
        public byte y;
        /// <summary>
        /// Screenlayout flag
        /// </summary>
        public byte EB;
        /// <summary>
        /// Is default config
        /// </summary>
        public bool z;
        private string qualifiers;
        #endregion

        /// <summary>
        /// Leaves qualifiers empty, so ToString reports "DEFAULT". Language and region are two zero
        /// chars.
        /// </summary>
        public KW()
        {
            p = 0;
            q = 0;
            r = new char[2];
            s = new char[2];
            t = 0;
            u = 0;
            AB = 0;
            v = 0;
            BB = 0;
            CB = 0;
            w = 0;
            x = 0;
            DB = 0;
            y = 0;
            EB = 0;
            z = false;
            qualifiers = string.Empty;
        }
        /// <summary>
        /// Parameter names shadow the fields and constants of the same name, so those fields are
        /// set through "this.". Byte values can never be negative, so only the upper bounds apply.
        /// Each out-of-range value is reset to 0 and sets the flag.
        /// </summary>
        public KW(short I, short Z, char[] AB, char[] BB, byte CB, byte DB, short EB, byte FB, byte GB, byte HB, short IB, short JB, short KB, byte LB, byte MB, bool NB)
        {
            if (CB < 0 || CB > 3)
            {
                CB = 0; NB = true;
            }
            if (DB < 0 || DB > 3)
            {
                DB = 0; NB = true;
            }
            if (EB < -1)
            {
                EB = 0; NB = true;
            }
            if (FB < 0 || FB > 3)
            {
                FB = 0; NB = true;
            }
            if (GB < 0 || GB > 4)
            {
                GB = 0; NB = true;
            }
            p = I;
            q = Z;
            r = AB;
            s = BB;
            t = CB;
            u = DB;
            this.AB = EB;
            v = FB;
            this.BB = GB;
            this.CB = HB;
            w = IB;
            x = JB;
            this.DB = KB;
            y = LB;
            this.EB = MB;
            z = NB;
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
        public const short ac = 0;
        public const short ad = 120;
        public const short ae = 160;
        public const short af = 240;
        public const short ag = 320;
        public const short ah = -1;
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
        public string I()
        {
            return qualifiers;
        }
        private string BuildQualifiers()
        {
            StringBuilder builder = new StringBuilder();
            // The MNC is written only together with an MCC. Example: p=310, q=260 gives
            // "mcc310-mnc260"; every later part starts with '-'.
            if (p != 0)
            {
                builder.Append("mcc").Append(string.Format("{0}", p));
                if (q != 0)
                {
                    builder.Append("-mnc").Append(q);
                }
            }
            // Only the first char decides whether a language is written. Example: "en" and "US"
            // give "-en-rUS".
            if (r[0] != 0)
            {
                builder.Append('-').Append(r);
                if (s[0] != 0)
                {
                    builder.Append("-r").Append(s);
                }
            }
            // The low 4 bits pick the size label and bits 4 and 5 pick the shape. Example: y=0x23
            // gives "-finger-landscape".
            int size = y & 15;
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
            int shape = y & 48;
            if (shape == 32)
            {
                builder.Append("-landscape");
            }
            else
                if (shape == 16)
                {
                    builder.Append("-port");
                }
            switch (t)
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
            // The low nibble of EB selects round; bits 4 and 5 select wide colour gamut.
            int round = EB & 15;
            if (round == MC)
            {
                builder.Append("-notround");
            }
            else
                if (round == LC)
                {
                    builder.Append("-round");
                }
            int gamut = EB & 48;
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
            short density = AB;
            if (density != ah)
            {
                switch (density)
                {
                    case ac:
                        break;
                    case ad:
                        builder.Append("-ldpi");
                        break;
                    case ae:
                        builder.Append("-mdpi");
                        break;
                    case af:
                        builder.Append("-hdpi");
                        break;
                    case ag:
                        builder.Append("-xhdpi");
                        break;
                    default:
                        builder.Append('-').Append(AB).Append("dpi");
                        break;
                }
            }
            else
            {
                builder.Append("-anydpi");
            }
            switch (u)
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
            // CB bits 0 and 1 give the hidden-keys label, and bits 2 and 3 give "-v1" for 4 or
            // "-v2" for 8.
            switch (CB & 3)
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
            switch (v)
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
            switch (CB & 12)
            {
                case FC:
                    builder.Append("-v1");
                    break;
                case GC:
                    builder.Append("-v2");
                    break;
            }
            switch (BB)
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
            // Written only when both dimensions are set, larger first. Example: w=480, x=800 gives
            // "-800x480".
            if (w != 0 && x != 0)
            {
                if (w > x)
                {
                    builder.Append(string.Format("-{0}x{1}", w, x));
                }
                else
                {
                    builder.Append(string.Format("-{0}x{1}", x, w));
                }
            }
            // Written only when above the implied value of 0, 4 or 8. Example: DB=600 gives
            // "-sw600".
            if (DB > GetImpliedSmallestWidth())
            {
                builder.Append("-sw").Append(DB);
            }
            if (z)
            {
                builder.Append(string.Format("-{0}.default", defaultCounter++));
            }
            return builder.ToString();
        }
        /// <summary>
        /// Returns 8 when any of the low six bits of EB are set. Otherwise it returns 4 when y's
        /// low six bits are set or density is non-zero, and 0 otherwise.
        /// </summary>
        private short GetImpliedSmallestWidth()
        {
            if ((EB & 63) != PC)
            {
                return GC;
            }
            if ((y & 63) != PC || AB != ac)
            {
                return FC;
            }
            return EC;
        }
        /// <summary>
        /// An empty qualifier string is shown as "DEFAULT"; JW and the icon dictionary keys use
        /// this text.
        /// </summary>
        public override string ToString()
        {
            return I().Equals(string.Empty) ? "DEFAULT" : I();
        }
    }
}
