using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MobileTrans.Tests
{
    [Collection("Console")]
    public class StartTests
    {
        [Fact]
        public void TheStartShowsTheWindowAndHandsATypedCommandToTheProgramsDelegate()
        {
            var output = new StringWriter();
            var input = Console.In;
            var printed = Console.Out;
            // The page is left again, so the program's controller stops following the phones that later tests connect.
            Console.SetIn(new StringReader("changeWorkMode: kTransMode_Backup\nexitTranferPage\n"));
            Console.SetOut(output);
            try
            {
                // The program's Main, as `mono MobileTrans.exe` runs it; the end of the input quits it.
                typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(printed);
            }

            var lines = output.ToString().Split('\n').Select(line => line.Trim()).ToList();
            Assert.Contains("Transface: setDelegate: <TransfaceHandler>", lines);
            Assert.Contains("connectWindow: makeKeyAndOrderFront:", lines);
            Assert.Contains(lines, line => line.StartsWith("Transface") && line.Contains("TransfaceHandler") && line.Contains("changeWorkMode:"));
        }
    }
}
