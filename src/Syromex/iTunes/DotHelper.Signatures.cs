/*
 * Peeks at a record's header and picks the class to build from its signature. It then rewinds so
 * that class parses the whole record itself. DotsCollection calls this for every child, so the
 * table below decides how nested records are read.
 */
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Syromex;

namespace Syromex.iTunes
{
    public static class DotHelper
    {
        public static IDot Parse(BinaryReader reader, Endian endian)
        {
            // Read only to move past the length field; DotBase.Parse decodes it again in the
            // chosen endian.
            int dataLength = reader.ReadInt32();
            string signature = Util.ReadSignature(reader);

            DotBase dot = null;

            // The dictionary uses its default comparer, so case must match exactly. A null
            // signature or one not in the table falls to the fallback below.
            if (signature != null && type.TryGetValue(signature, out int index))
            {
                switch (index)
                {
                    case 0:
                        dot = new DotContainer(endian);
                        break;

                    case 1:
                    case 2:
                        dot = new ContentDotContainer(endian);
                        break;

                    case 3:
                        dot = new ContentDot(endian);
                        break;
                }
            }

            // Unknown signatures become ContentDot, so their bytes are still read and can be
            // written back.
            if (dot == null)
            {
                dot = new ContentDot(endian);
                Trace.WriteLine(
                    $"Unknown signature : [{signature}] at [0x{dot.Offset:x6}]"
                );
            }

            if (dot != null)
            {
                // Moves back over the length and signature just read, so Parse records the true
                // start and fills the whole header buffer.
                reader.BaseStream.Position -= 8;
                dot.Parse(reader);
            }

            return dot;
        }

        /// <summary>
        /// Index 0 builds a DotContainer, 1 and 2 a ContentDotContainer, and 3 a ContentDot.
        /// </summary>
        static Dictionary<string, int> type =
            new Dictionary<string, int>(15)
            {
                {"msdh", 0},

                {"mhla", 0},
                {"mhlp", 1},
                {"mhlt", 2},

                {"mhia", 3},
                {"mhba", 3},
                {"mhii", 3},
                {"mhsd", 3},
                {"mhsp", 3},
                {"mhod", 3},
                {"mhbt", 3},
                {"mhps", 3},
                {"mhlr", 3},
                {"mhih", 3},
                {"mhni", 3},
            };
    }
}
