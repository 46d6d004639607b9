/*
 * Reads and writes several settings of one printer driver, namely the start offset, the stop
 * position, a temperature value and a cutter status, by patching raw bytes in the level-2 printer
 * information that winspool returns. Each public method opens the printer, sizes and fills an
 * unmanaged buffer with two GetPrinter calls and runs GetDataIndex. GetDataIndex finds the
 * settings at fixed distances before the second and third matches of a six-byte marker. The
 * getters decode two bytes in thousandths, while the setters overwrite the located bytes, clear
 * both flag positions and hand the whole buffer back through SetPrinter. The handle, buffer and
 * positions live in static fields shared by all methods, so calls must not overlap, and
 * ClosePrinterInfo frees the buffer and closes the handle before each return or error that follows
 * a successful open.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WPF_smartprinter
{
    class smartPrinter_Seagull
    {
        /// <summary>
        /// Same layout as the Win32 PRINTER_DEFAULTS structure; the setters fill only DesiredAccess
        /// and leave both pointers zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }
        /// <summary>
        /// The getters pass 0 here, opening the printer without a defaults structure.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter(string src, ref IntPtr hPrinter, int pd);

        /// <summary>
        /// With Command 0 the level-2 buffer passed in pPrinter is applied; every setter passes the
        /// copy it has just patched.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "SetPrinter", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool SetPrinter(IntPtr hPrinter, Int32 Level, IntPtr pPrinter, Int32 Command);

        /// <summary>
        /// Called first with no buffer to learn the size in dwNeeded, then again with a buffer of
        /// that size.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 dwBuf, out Int32 dwNeeded);

        /// <summary>
        /// Overload the setters use to pass pdAllAccess by reference.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter(string src, ref IntPtr hPrinter, ref PRINTER_DEFAULTS pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// The setters open the printer with PRINTER_ALL_ACCESS, because a level-2 SetPrinter needs
        /// administer access.
        /// </summary>
        static PRINTER_DEFAULTS pdAllAccess = new PRINTER_DEFAULTS { DesiredAccess = 0x000F000C };

        /// <summary>
        /// Clamp limits for SetVorlagenanfangAnpassung; scaled by 1000 they give -10200 to 10200,
        /// which is still inside Int16.
        /// </summary>
        static Single fMinValue = -10.2f;
        static Single fMaxValue = 10.2f;

        /// <summary>
        /// Positions of the two flag bytes, one near the second marker and one near the third;
        /// every setter writes 0 to each one that was found.
        /// </summary>
        static Int32 iPosFlagAktuelleDruckeinstellungenVerwenden1 = -1;
        static Int32 iPosFlagAktuelleDruckeinstellungenVerwenden2 = -1;
        /// <summary>
        /// Start-offset positions, iPosValue1 from the second marker and iPosValue2 from the third,
        /// with -1 meaning not found; the stop position and cutter bytes are reached at fixed
        /// distances from these.
        /// </summary>
        static Int32 iPosValue1 = -1;
        static Int32 iPosValue2 = -1;
        /// <summary>
        /// Position of the temperature byte, taken from the second marker only.
        /// </summary>
        static Int32 iPosTemperaturValue1 = -1;

        /// <summary>
        /// Buffer size reported by the size query; it also bounds the scan in GetDataIndex.
        /// </summary>
        static Int32 nBytesNeeded;
        /// <summary>
        /// Bool results of OpenPrinter and GetPrinter converted to 1 or 0.
        /// </summary>
        static Int64 nRet;
        /// <summary>
        /// Unmanaged buffer of the current call, owned from AllocHGlobal until ClosePrinterInfo.
        /// </summary>
        static IntPtr ptrPrinterInfo;
        /// <summary>
        /// Printer handle of the current call, reused by every method in turn.
        /// </summary>
        static IntPtr hPrinter = new System.IntPtr();

        static Int32 nJunk;

        #region read Printersettings
        //Windowswerte auslesen
        public static float GetVorlagenanfangAnpassung(string PrinterName) 
        {
            // A failed open throws before any buffer exists, so no cleanup is needed here.
            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, 0));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            // Size query whose return value is not checked; only the reported size is used.
            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            // A non-positive size means the query failed, so the handle is closed before throwing.
            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            // The second call fills the buffer, and its converted result tells whether that
            // worked.
            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printerinfo");
            }

            // Locates the positions; without a second marker iPosValue1 stays -1.
            GetDataIndex();
            if(iPosValue1 == -1)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // Two little-endian bytes read as a signed Int16 in thousandths, so 0x18, 0xFC gives
            // -1000.
            Byte byteValue0 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 0));
            Byte byteValue1 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 1));

            byte[] bytearray = new byte[2];
            bytearray[0] = byteValue0;
            bytearray[1] = byteValue1;
            Int16 iDot = BitConverter.ToInt16(bytearray, 0);

            // Rounds to one decimal, so 1234 returns 1.2 and -1000 returns -1.0.
            float Value = (float)Math.Round(iDot / 1000f, 1);

            ClosePrinterInfo();
            return Value;
        }

        /// <summary>
        /// Runs the same open, size, read and search steps as GetVorlagenanfangAnpassung and
        /// differs only in which bytes it decodes.
        /// </summary>
        public static float GetStopPosition(string PrinterName) 
        {
            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, 0));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printerinfo");
            }

            // The stop position is read relative to iPosValue1, so the driver check is the same
            // one used for the start offset.
            GetDataIndex();
            if (iPosValue1 == -1)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // The stop position sits four bytes after the start offset, in thousandths. It is never
            // negative and reaches 40000, so its low 16 bits are read unsigned.
            Byte byteValue0 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 4));
            Byte byteValue1 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 5));

            byte[] bytearray = new byte[2];
            bytearray[0] = byteValue0;
            bytearray[1] = byteValue1;
            // For example 0x40, 0x9C gives 40000, which a signed read would turn into -25536.
            UInt16 iDot = BitConverter.ToUInt16(bytearray, 0);

            // 40000 returns 40.0 and 12345 returns 12.3.
            float Value = (float)Math.Round(iDot / 1000f, 1);

            ClosePrinterInfo();
            return Value;
        }

        /// <summary>
        /// Scans the buffer for the six-byte marker and derives positions from fixed distances
        /// before the second and third matches, while the first match is only counted. A second
        /// match at iPos 1000 gives iPosValue1 964, the temperature byte at 976 and the first flag
        /// at 980. A third match at 2000 gives iPosValue2 1964 and the second flag at 1980. An
        /// exception inside the scan is swallowed, keeping whatever positions were already set.
        /// </summary>
        private static void GetDataIndex()
        {
            //Flag lesen die sagt das die Druckereinstellungen selbst verwendet werden
            iPosFlagAktuelleDruckeinstellungenVerwenden1 = -1;
            // All positions start at -1 on each call, so a buffer without markers leaves nothing
            // from an earlier call.
            iPosFlagAktuelleDruckeinstellungenVerwenden2 = -1;
            iPosValue1 = -1;
            iPosValue2 = -1;
            iPosTemperaturValue1 = -1;

            Int32 nFound = 0;

            try
            {
                // The bound keeps the reads at iPos to iPos + 5 inside the buffer.
                for (Int32 iPos = 0; iPos < (nBytesNeeded - 6); iPos++)
                {
                    //Position of sssgdx Pattern
                    Byte byte1 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 0));
                    Byte byte2 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 1));
                    Byte byte3 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 2));
                    Byte byte4 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 3));
                    Byte byte5 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 4));
                    Byte byte6 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 5));

                    if (byte1 == 115 & byte2 == 115 & byte3 == 115 & byte4 == 103 & byte5 == 100 & byte6 == 120)
                    {
                        if (nFound == 1)
                        {
                            iPosValue1 = iPos - 36;
                            iPosFlagAktuelleDruckeinstellungenVerwenden1 = iPos - 20;
                            iPosTemperaturValue1 = iPos - 24;
                        }
                        if (nFound == 2)
                        {
                            iPosValue2 = iPos - 36;
                            iPosFlagAktuelleDruckeinstellungenVerwenden2 = iPos - 20;
                        }
                        // Incremented after the checks, so the first match sets no position.
                        nFound++;
                        if (nFound == 3)//Wir beenden die Suche beim dritten Flag da wir hier fertig sind
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion read Printersettings

        #region write Printersettings

        //Druckeinstellungen ändern
        public static void SetVorlagenanfangAnpassung(string PrinterName, float fValue)
        {
            // Clamping to ±10.2 keeps fValue * 1000 within a short.
            if (fValue < fMinValue)
                fValue = fMinValue;
            if (fValue > fMaxValue)
                fValue = fMaxValue;

            // The cast truncates toward zero, so 2.5 gives 2500.
            short iValue1 = (short)(fValue * 1000);

            byte[] iValue;
            // On a little-endian machine 2500 becomes the bytes 0xC4, 0x09.
            iValue = BitConverter.GetBytes(iValue1);

            // The setters request the access in pdAllAccess instead of the getters' zero defaults.
            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, ref pdAllAccess));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printersettings");
            }

            // Any negative iPosValue1 is treated as the wrong driver.
            GetDataIndex();
            if(iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // Writes the short and extends it to four bytes by hand, 00 00 above a non-negative
            // value and FF FF above a negative one, so -1500 is stored as 24 FA FF FF.
            if (iPosValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 0), iValue[0]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 1), iValue[1]);
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 2), 0);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 3), 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 2), 255);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 3), 255);
                }
            }
            // The copy near the third marker gets the same four bytes, and it is skipped when no
            // third marker was found.
            if (iPosValue2 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 0), iValue[0]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 1), iValue[1]);
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 2), 0);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 3), 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 2), 255);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 3), 255);
                }
            }
            // Both flag bytes are cleared whenever they were found, before the buffer is written
            // back.
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden1), 0);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden2), 0);

            // The values, copies and flags all go back in this single SetPrinter call.
            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            // Cleanup runs before the result check, so both outcomes release the buffer and the
            // handle.
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }

        //Druckeinstellungen ändern
        public static void SetStopPosition(string PrinterName, float fValue)
        {
            // Limited to 0..40, so the stored value ranges from 0 to 40000.
            if (fValue < 0)
                fValue = 0;
            if (fValue > 40)
                fValue = 40;

            // 40 gives 40000, past Int16, so the value is scaled into an Int32.
            int iValue1 = (int)(fValue * 1000);

            byte[] iValue;
            // Only the low two of the four Int32 bytes are copied below; for 40000 they are 0x40,
            // 0x9C.
            iValue = BitConverter.GetBytes(iValue1);

            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, ref pdAllAccess));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printersettings");
            }

            GetDataIndex();
            if (iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // The stop position occupies iPosValue1 + 4 to + 7, with the low bytes first and the
            // upper two set from the sign.
            if (iPosValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 4), iValue[0]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 5), iValue[1]);
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 6), 0);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 7), 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 6), 255);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 7), 255);
                }
            }
            // Same layout at the copy near the third marker, four bytes past iPosValue2.
            if (iPosValue2 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 4), iValue[0]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 5), iValue[1]);
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 6), 0);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 7), 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 6), 255);
                    Marshal.WriteByte(ptrPrinterInfo, (iPosValue2 + 7), 255);
                }
            }
            // Flags are cleared as in the other setters, so the written values are the ones
            // applied.
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden1), 0);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden2), 0);

            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }
        /// <summary>
        /// Clamps to 0..19 and writes the value as a single byte at the temperature position found
        /// near the second marker.
        /// </summary>
        public static void SetTemperatur(string PrinterName, int iTemperatur)
        {
            if (iTemperatur < 0)
                iTemperatur = 0;
            if (iTemperatur > 19)
                iTemperatur = 19;

            // A value in 0..19 fits a byte unchanged, so 7 is stored as 0x07.
            byte iValue1 = (byte)iTemperatur;

            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, ref pdAllAccess));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printersettings");
            }

            // The check uses iPosValue1 although iPosTemperaturValue1 is the byte written; both
            // come from the same match, twelve bytes apart.
            GetDataIndex();
            if (iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // Only the second-marker copy gets the temperature, because no temperature position is
            // taken from the third marker.
            if (iPosTemperaturValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosTemperaturValue1), iValue1);
            }

            // Both flags are cleared here too before writing back.
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden1), 0);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden2), 0);
            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }

        //Druckeinstellungen ändern
        public static void SetCutterFunction(string PrinterName, int iCutterStatus)
        {
            // Any input is reduced to 0 or 1, so 5 becomes 1 and -2 becomes 0.
            if (iCutterStatus < 0)
                iCutterStatus = 0;
            if (iCutterStatus > 1)
                iCutterStatus = 1;

            byte iValue1 = (byte)iCutterStatus;

            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, ref pdAllAccess));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            if (nBytesNeeded <= 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to allocate memory");
            }

            ptrPrinterInfo = Marshal.AllocHGlobal(nBytesNeeded);

            nRet = Convert.ToInt32(GetPrinter(hPrinter, 2, ptrPrinterInfo, nBytesNeeded, out nJunk));

            if (nRet == 0)
            {
                ClosePrinterInfo();
                throw new Exception("Unable to read printersettings");
            }
            GetDataIndex();
            if (iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the smartPrinter Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the smartPrinter Seagull driver!");
            }

            // The status goes into the byte at iPosValue1 + 28 and the byte at + 32 is set to 0,
            // which is 992 and 996 when iPosValue1 is 964; only the second-marker copy is changed.
            if (iPosValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 28), iValue1);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValue1 + 32), 0);
            }

            // Both flags are cleared as in the other setters.
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden1), 0);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, (iPosFlagAktuelleDruckeinstellungenVerwenden2), 0);

            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }
        #endregion write Printersettings
        /// <summary>
        /// Frees the buffer and closes the printer handle of the current call.
        /// </summary>
        private static void ClosePrinterInfo()
        {
            // Zeroing ptrPrinterInfo after the free leaves no old address behind; each call
            // allocates its own buffer.
            Marshal.FreeHGlobal(ptrPrinterInfo);
            ptrPrinterInfo = IntPtr.Zero;
            ClosePrinter(hPrinter);
        }
    }
}
