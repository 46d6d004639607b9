/*
 * Checks how the driver patch functions of smartPrinter_Seagull, TP343_Seagull and TP298_Seagull
 * change a printer's stored block. Each test makes a printer through Spooler.Printer with a driver
 * marker and three positions, and snapshots Spooler.Block. It then calls a setter, asserts the
 * bytes at fixed offsets, checks that no other byte moved, and reads the value back through the
 * getter. The last two tests cover rejected drivers and unknown printers, and check that every
 * call, failing or not, leaves no printer handle open.
 */
using System;
using Xunit;

namespace WPF_smartprinter.Tests
{
    /// <summary>
    /// The driver patches that SendSettings makes, on stored blocks of the print-spooler stand-in:
    /// 0xAA everywhere but the markers at 60/100, 160/200 and 260/300.
    /// </summary>
    public class DriverPatchTests
    {
        private static readonly byte[] SmartMarker = { 115, 115, 115, 103, 100, 120 };
        private static readonly byte[] TP343Marker = { 115, 115, 115, 116, 0x41, 99 };
        private static readonly byte[] TP298Marker = { 115, 115, 115, 99, 97, 98 };

        private static byte[] At(byte[] block, int position, int count)
        {
            // The range operator returns a copy of the count bytes starting at position.
            return block[position..(position + count)];
        }

        /// <summary>Fails when a byte outside the given fields differs from the block as it was made.</summary>
        private static void OnlyChanged(byte[] before, byte[] after, params (int position, int count)[] fields)
        {
            // Copies the allowed fields from after into before, then compares the whole arrays, so
            // any other difference fails; before is changed by this.
            foreach (var f in fields)
                Array.Copy(after, f.position, before, f.position, f.count);
            Assert.Equal(before, after);
        }

        [Fact]
        public void SmartPrinter_OffsetLandsBeforeSecondAndThirdMarker_InThousandthsWithSignBytes()
        {
            string p = Spooler.Printer("smart-offset", SmartMarker, 60, 160, 260);
            byte[] before = Spooler.Block(p);
            smartPrinter_Seagull.SetVorlagenanfangAnpassung(p, 2.5f);
            byte[] b = Spooler.Block(p);
            // 2.5 mm is stored in thousandths as the little-endian Int32 2500, 0x09C4, in both
            // copies.
            Assert.Equal(new byte[] { 0xC4, 0x09, 0, 0 }, At(b, 124, 4));
            Assert.Equal(new byte[] { 0xC4, 0x09, 0, 0 }, At(b, 224, 4));
            // The sign bytes at 140 and 240 are 0 for a positive offset.
            Assert.Equal(0, b[140]);
            Assert.Equal(0, b[240]);
            OnlyChanged(before, b, (124, 4), (224, 4), (140, 1), (240, 1));
            Assert.Equal(2.5f, smartPrinter_Seagull.GetVorlagenanfangAnpassung(p));

            smartPrinter_Seagull.SetVorlagenanfangAnpassung(p, -3f);
            // -3 mm becomes -3000, which is 0xFFFFF448 in two's complement.
            Assert.Equal(new byte[] { 0x48, 0xF4, 0xFF, 0xFF }, At(Spooler.Block(p), 124, 4));
            Assert.Equal(-3f, smartPrinter_Seagull.GetVorlagenanfangAnpassung(p));

            smartPrinter_Seagull.SetVorlagenanfangAnpassung(p, 20f);
            // 20 mm is held at 10200 and -20 mm at -10200.
            Assert.Equal(10200, BitConverter.ToInt32(Spooler.Block(p), 224));
            smartPrinter_Seagull.SetVorlagenanfangAnpassung(p, -20f);
            Assert.Equal(-10200, BitConverter.ToInt32(Spooler.Block(p), 124));
        }

        [Fact]
        public void SmartPrinter_HeatStopPositionAndCutter()
        {
            string p = Spooler.Printer("smart-heat", SmartMarker, 60, 160, 260);
            byte[] before = Spooler.Block(p);
            smartPrinter_Seagull.SetTemperatur(p, 25);
            byte[] b = Spooler.Block(p);
            // A heat of 25 is written as 19 in the byte at 136, and -4 as 0.
            Assert.Equal(19, b[136]);
            OnlyChanged(before, b, (136, 1), (140, 1), (240, 1));
            smartPrinter_Seagull.SetTemperatur(p, -4);
            Assert.Equal(0, Spooler.Block(p)[136]);

            smartPrinter_Seagull.SetStopPosition(p, 10f);
            b = Spooler.Block(p);
            // The stop position also uses thousandths, in both copies at 128 and 228; -1 gives 0,
            // and 40 mm is kept as 40000.
            Assert.Equal(10000, BitConverter.ToInt32(b, 128));
            Assert.Equal(10000, BitConverter.ToInt32(b, 228));
            smartPrinter_Seagull.SetStopPosition(p, -1f);
            Assert.Equal(0, BitConverter.ToInt32(Spooler.Block(p), 228));
            smartPrinter_Seagull.SetStopPosition(p, 40f);
            Assert.Equal(40000, BitConverter.ToInt32(Spooler.Block(p), 128));
            Assert.Equal(40f, smartPrinter_Seagull.GetStopPosition(p));

            smartPrinter_Seagull.SetCutterFunction(p, 5);
            b = Spooler.Block(p);
            // A cutter value of 5 writes 1 at 152 and leaves 156 at 0; a value of 0 writes 0.
            Assert.Equal(1, b[152]);
            Assert.Equal(0, b[156]);
            smartPrinter_Seagull.SetCutterFunction(p, 0);
            Assert.Equal(0, Spooler.Block(p)[152]);
        }

        [Fact]
        public void TP343_OffsetFlagsAndHeat()
        {
            string p = Spooler.Printer("tp343", TP343Marker, 40, 200, 300);
            byte[] before = Spooler.Block(p);
            TP343_Seagull.SetVorlagenanfangAnpassung(p, 1.2345f);
            byte[] b = Spooler.Block(p);
            // 1.2345 mm truncates to 1234, and the getter returns one decimal, 1.2.
            Assert.Equal(1234, BitConverter.ToInt32(b, 188));
            Assert.Equal(1234, BitConverter.ToInt32(b, 288));
            Assert.Equal(0, b[196]);
            Assert.Equal(0, b[296]);
            OnlyChanged(before, b, (188, 4), (288, 4), (196, 1), (296, 1));
            Assert.Equal(1.2f, TP343_Seagull.GetVorlagenanfangAnpassung(p));

            TP343_Seagull.SetVorlagenanfangAnpassung(p, -15f);
            // -15 mm is held at -10200, 0xFFFFD828, and +15 mm at 10200.
            Assert.Equal(new byte[] { 0x28, 0xD8, 0xFF, 0xFF }, At(Spooler.Block(p), 188, 4));
            TP343_Seagull.SetVorlagenanfangAnpassung(p, 15f);
            Assert.Equal(10200, BitConverter.ToInt32(Spooler.Block(p), 288));

            TP343_Seagull.SetTemperatur(p, 20);
            // For this driver, 20 is written as 15 and -1 as 0.
            Assert.Equal(15, Spooler.Block(p)[140]);
            TP343_Seagull.SetTemperatur(p, -1);
            Assert.Equal(0, Spooler.Block(p)[140]);
        }

        [Fact]
        public void TP298_Version731_WritesBothCopiesAndHeatAsInt32()
        {
            string p = Spooler.Printer("tp298-731", TP298Marker, 100, 200, 300);
            byte[] before = Spooler.Block(p);
            TP298_Seagull.SetVorlagenanfangAnpassung(p, -2.5f, "7.3.1");
            byte[] b = Spooler.Block(p);
            // Version "7.3.1" keeps the offset at 144 and 246, with no separate sign byte.
            Assert.Equal(-2500, BitConverter.ToInt32(b, 144));
            Assert.Equal(-2500, BitConverter.ToInt32(b, 246));
            OnlyChanged(before, b, (144, 4), (246, 4));
            Assert.Equal(-2.5f, TP298_Seagull.GetVorlagenanfangAnpassung(p, "7.3.1"));

            TP298_Seagull.SetVorlagenanfangAnpassung(p, 12f, "7.3.1");
            // For this driver, 12 mm is held at 9900.
            Assert.Equal(9900, BitConverter.ToInt32(Spooler.Block(p), 144));

            TP298_Seagull.SetTemperatur(p, -3, "7.3.1");
            // Heat is a four-byte Int32 here: -3 is kept as 253, 255, 255, 255 and not raised to
            // 0, while 14 is written as 10.
            Assert.Equal(new byte[] { 253, 255, 255, 255 }, At(Spooler.Block(p), 136, 4));
            TP298_Seagull.SetTemperatur(p, 14, "7.3.1");
            Assert.Equal(10, BitConverter.ToInt32(Spooler.Block(p), 136));
        }

        [Fact]
        public void TP298_OtherVersion_WritesFirstCopyOnly()
        {
            string p = Spooler.Printer("tp298-74", TP298Marker, 100, 200, 300);
            byte[] before = Spooler.Block(p);
            TP298_Seagull.SetVorlagenanfangAnpassung(p, 3f, "7.4");
            TP298_Seagull.SetTemperatur(p, 4, "7.4");
            byte[] b = Spooler.Block(p);
            // Any other version string writes only one copy: the offset at 140 and the heat as an
            // Int32 at 132.
            Assert.Equal(3000, BitConverter.ToInt32(b, 140));
            Assert.Equal(4, BitConverter.ToInt32(b, 132));
            OnlyChanged(before, b, (140, 4), (132, 4));
            Assert.Equal(3f, TP298_Seagull.GetVorlagenanfangAnpassung(p, "7.4"));
        }

        [Fact]
        public void WrongDriverAndUnknownPrinter_AreReported()
        {
            string p = Spooler.Printer("no-marker", TP298Marker, 100, 200, 300);
            // A block without the function's own marker is rejected with a message starting "Wrong
            // driver"; Assert.Throws needs the exact type Exception.
            Assert.StartsWith("Wrong driver", Assert.Throws<Exception>(() => smartPrinter_Seagull.SetTemperatur(p, 1)).Message);
            Assert.StartsWith("Wrong driver", Assert.Throws<Exception>(() => TP343_Seagull.SetVorlagenanfangAnpassung(p, 1f)).Message);
            string q = Spooler.Printer("smart-only", SmartMarker, 60, 160, 260);
            Assert.StartsWith("Wrong driver", Assert.Throws<Exception>(() => TP298_Seagull.SetTemperatur(q, 1, "7.3.1")).Message);

            // An unknown printer name gives this exact message.
            Assert.Equal("Unable to open printer connection", Assert.Throws<Exception>(() => smartPrinter_Seagull.SetVorlagenanfangAnpassung("missing", 1f)).Message);
        }

        [Fact]
        public void EveryCall_ClosesItsPrinter()
        {
            string p = Spooler.Printer("closed-smart", SmartMarker, 60, 160, 260);
            string q = Spooler.Printer("closed-tp", TP298Marker, 100, 200, 300);
            smartPrinter_Seagull.GetStopPosition(p);
            smartPrinter_Seagull.SetCutterFunction(p, 1);
            TP343_Seagull.GetVorlagenanfangAnpassung(Spooler.Printer("closed-343", TP343Marker, 40, 200, 300));
            TP298_Seagull.SetTemperatur(q, 1, "7.4");
            // Both failing calls count as well: after them, OpenHandles must still be 0.
            Assert.Throws<Exception>(() => TP343_Seagull.SetTemperatur(q, 1));
            Assert.Throws<Exception>(() => TP298_Seagull.GetVorlagenanfangAnpassung(p, "7.4"));
            Assert.Equal(0, Spooler.OpenHandles());
        }
    }
}
