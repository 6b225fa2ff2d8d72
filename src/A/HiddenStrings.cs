using System;

// The obfuscator's markers and string lookups that the clear and obfuscated code of A, System and
// ZALRELIN.Common calls. The encoded tables behind the lookups are not part of this source, so each
// lookup refuses.
namespace A
{
    [AttributeUsage(AttributeTargets.All)]
    class VSKAttribute : Attribute
    {
    }

    static class HiddenStrings
    {
        internal static string GetString(int index)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }

    static class JTK
    {
        internal static byte[] Z(string value)
        {
            throw new NotSupportedException("The hidden string encoder is not part of this source.");
        }
    }
}

namespace ZALRELIN.Common
{
    static class PublicCode
    {
        internal static class Generality
        {
            internal static readonly HiddenStringTable cs = new HiddenStringTable();
        }

        internal class HiddenStringTable
        {
            public string this[int index]
            {
                get { throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ")."); }
            }
        }
    }
}
