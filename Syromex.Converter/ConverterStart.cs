using System;

namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// The executable's entry: the converter server's own Main.
    /// </summary>
    static class ConverterStart
    {
        [MTAThread]
        static void Main(string[] args)
        {
            Program.Main(args);
        }
    }
}
