/*
 * Sends a short command string as one raw job to a registered test printer and checks the bytes it
 * receives. A printer name that is not registered makes the call return false and records no job.
 */
using Xunit;

namespace WPF_smartprinter.Tests
{
    public class RawPrinterHelperTests
    {
        [Fact]
        public void SendStringToPrinter_WritesOneRawJob_AndReportsAnUnknownPrinter()
        {
            string p = Spooler.Printer("raw", new byte[6], 0);
            Assert.True(RawPrinterHelper.SendStringToPrinter(p, "^Z+\n"));
            Assert.Equal(new byte[] { (byte)'^', (byte)'Z', (byte)'+', (byte)'\n' }, Spooler.Raw(p));

            Assert.False(RawPrinterHelper.SendStringToPrinter("unknown", "~S,SENSOR\n"));
            Assert.Null(Spooler.Raw("unknown"));
        }
    }
}
