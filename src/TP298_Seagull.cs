/*
 * Reads and writes two settings of one printer driver, a start offset and a temperature value, by
 * patching raw bytes in the level-2 printer information that winspool returns. Each public method
 * opens the printer, learns the needed size from a first GetPrinter call and fills an unmanaged
 * buffer with a second one. It then has GetDataIndex find the settings at fixed distances before
 * repeated copies of a six-byte marker in that buffer. The getter decodes two of the located
 * bytes, while the setters overwrite them in place and hand the whole buffer back through
 * SetPrinter. The handle, buffer and positions are static fields shared by all methods, so only
 * one call may run at a time, and ClosePrinterInfo runs before each return or error that follows a
 * successful open.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WPF_smartprinter
{
    static class TP298_Seagull
    {
        /// <summary>
        /// Same layout as the Win32 PRINTER_DEFAULTS structure: two pointers, which stay zero here,
        /// and the access mask; only the setters pass it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }
        /// <summary>
        /// Public overload whose last argument is a plain int; the getter passes 0, so the printer
        /// opens without a defaults structure.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter(string src, ref IntPtr hPrinter, int pd);

        /// <summary>
        /// With Command 0 the level-2 information in pPrinter is applied to the printer; each
        /// setter passes the same buffer it read and then patched.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "SetPrinter", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool SetPrinter(IntPtr hPrinter, Int32 Level, IntPtr pPrinter, Int32 Command);

        /// <summary>
        /// Called twice per method: first with no buffer and size 0 only to learn the byte count in
        /// dwNeeded, then with a buffer of exactly that size.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 dwBuf, out Int32 dwNeeded);

        /// <summary>
        /// Overload the setters use to request the access held in pdAllAccess.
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
        /// Limits applied by SetVorlagenanfangAnpassung before it scales the value to thousandths.
        /// </summary>
        static Single fMinValue = -9.9f;
        static Single fMaxValue = 9.9f;

        /// <summary>
        /// Byte offsets into ptrPrinterInfo set by GetDataIndex, with -1 meaning not found;
        /// iPosValue2 is only ever set for driver version 7.3.1.
        /// </summary>
        static Int32 iPosValue1 = -1;
        static Int32 iPosValue2 = -1;
        static Int32 iPosValueTemperatur = -1;

        /// <summary>
        /// Size of the current buffer as reported by the size query; GetDataIndex also uses it as
        /// its search bound.
        /// </summary>
        static Int32 nBytesNeeded;
        /// <summary>
        /// Holds the bool results of OpenPrinter and GetPrinter converted to 1 or 0, so 0 means the
        /// call failed.
        /// </summary>
        static Int64 nRet;
        /// <summary>
        /// Unmanaged buffer of the current call, allocated after the size query and released by
        /// ClosePrinterInfo.
        /// </summary>
        static IntPtr ptrPrinterInfo;
        /// <summary>
        /// Handle of the printer opened by the current call; like the fields above it is shared by
        /// every method.
        /// </summary>
        static IntPtr hPrinter = new System.IntPtr();

        static Int32 nJunk;

        #region read Printersettings
        //Windowswerte auslesen
        public static float GetVorlagenanfangAnpassung(string PrinterName, string sDriverVersion) 
        {
            // A failed open throws before anything is allocated, so there is nothing to close on
            // this path.
            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, 0));

            if (nRet == 0)
            {
                throw new Exception("Unable to open printer");
            }

            // Size query: with no buffer only the reported size matters, so the return value is
            // not checked.
            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);

            // A size of 0 or less means the query failed; the handle is closed before throwing.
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

            // Locates the positions for this driver version; without a second marker iPosValue1
            // stays -1 and the driver is reported as wrong.
            GetDataIndex(sDriverVersion);
            if(iPosValue1 == -1)
            {
                System.Console.WriteLine("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
            }

            // The start offset is stored little-endian in thousandths and only its low two bytes
            // are read; for example 0x0C, 0xFE gives Int16 -500.
            Byte byteValue0 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 0));
            Byte byteValue1 = Marshal.ReadByte(ptrPrinterInfo, (iPosValue1 + 1));

            byte[] bytearray = new byte[2];
            bytearray[0] = byteValue0;
            bytearray[1] = byteValue1;
            Int16 iDot = BitConverter.ToInt16(bytearray, 0);

            // Scales back and rounds to one decimal, so -500 returns -0.5 and 2540 returns 2.5.
            float Value = (float)Math.Round(iDot / 1000f, 1);

            // The buffer is freed only after the value has been read out of it.
            ClosePrinterInfo();
            return Value;
        }

        /// <summary>
        /// Scans the buffer for the six-byte marker and takes positions at fixed distances before
        /// its second and third matches. For version 7.3.1 a second match at iPos 1000 gives
        /// iPosValue1 944 and iPosValueTemperatur 936; for any other version it gives 940 and 932.
        /// A third match sets iPosValue2 only for 7.3.1, at iPos - 54, and ends the scan. Any
        /// exception inside the scan is swallowed, keeping whatever positions were set so far.
        /// </summary>
        private static void GetDataIndex(string sDriverVersion)
        {
            // Every call starts from -1, so positions from an earlier printer or buffer cannot
            // carry over.
            iPosValue1 = -1;
            iPosValue2 = -1;
            iPosValueTemperatur = -1;

            Int32 nFound = 0;

            try
            {
                // Stopping six bytes before the end keeps the reads at iPos to iPos + 5 inside the
                // buffer.
                for (Int32 iPos = 0; iPos < (nBytesNeeded - 6); iPos++)
                {
                    //Position of ssscab Pattern
                    Byte byte1 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 0));
                    Byte byte2 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 1));
                    Byte byte3 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 2));
                    Byte byte4 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 3));
                    Byte byte5 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 4));
                    Byte byte6 = Marshal.ReadByte(ptrPrinterInfo, (iPos + 5));

                    if (byte1 == 115 & byte2 == 115 & byte3 == 115 & byte4 == 99 & byte5 == 97 & byte6 == 98)
                    {
                        if (nFound == 1)
                        {
                            if (sDriverVersion == "7.3.1")
                            {
                                iPosValue1 = iPos - 56;
                                iPosValueTemperatur = iPos - 64;
                            }
                            else
                            {
                                iPosValue1 = iPos - 60;
                                iPosValueTemperatur = iPos - 68;
                            }
                        }
                        if (nFound == 2)
                        {
                            //Bei diesem Driver muss man alle richtig setzen
                            //da er nur die Werte verwendet die auch in den Druckereinstellung gesetzt sind
                            if (sDriverVersion == "7.3.1")
                            {
                                iPosValue2 = iPos - 54;
                            }
                            else
                            {
                                iPosValue2 = -1;
                            }
                        }
                        // Counted after the checks, so the first match only advances the count and
                        // sets no position.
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
        public static void SetVorlagenanfangAnpassung(string PrinterName, float fValue, string sDriverVersion)
        {
            // Clamping keeps the scaled value inside Int16: -9.9 to 9.9 becomes -9900 to 9900.
            if (fValue < fMinValue)
                fValue = fMinValue;
            if (fValue > fMaxValue)
                fValue = fMaxValue;

            // The cast truncates toward zero after scaling, for example -0.5 becomes -500.
            short iValue1 = (short)(fValue * 1000);

            byte[] iValue;
            // On a little-endian machine -500 becomes the bytes 0x0C, 0xFE.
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

            // Any negative position is treated as the wrong driver here.
            GetDataIndex(sDriverVersion);
            if (iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
            }

            // Writes the 16-bit value and extends it to four bytes by hand, 00 00 above a
            // non-negative value and FF FF above a negative one, so -500 is stored as 0C FE FF FF.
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
            //Bei diesem Driver muss man alle richtig setzen
            //da er nur die Werte verwendet die auch in den Druckereinstellung gesetzt sind
            if (sDriverVersion == "7.3.1")
            {
                // The copy near the third marker gets the same four bytes; since GetDataIndex
                // finds it only for 7.3.1, other versions change one copy.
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
            }
            // The whole patched buffer goes back in one call, so every byte not touched above is
            // written back exactly as it was read.
            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            // Cleanup runs before the result check, so the buffer and handle are released on
            // success and on failure.
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }

        //Druckeinstellungen ändern
        public static void SetTemperatur(string PrinterName, int iTemperatur, string sDriverVersion)
        {
            // Clamped to -10..10 and stored as a four-byte two's-complement value built by hand
            // below.
            if (iTemperatur < -10)
                iTemperatur = -10;
            if (iTemperatur > 10)
                iTemperatur = 10;

            byte[] iValue = new byte[4];
            if (iTemperatur < 0)
            {
                // For negatives, -3 gives 256 - 3 = 253 followed by three 0xFF bytes, which is the
                // 32-bit pattern of -3.
                iValue[0] = (byte)(256+iTemperatur);
                iValue[1] = 255;
                iValue[2] = 255;
                iValue[3] = 255;
            }
            else
            {
                // Non-negative values fit in the low byte, so 7 is stored as 07 00 00 00.
                iValue[0] = (byte)(iTemperatur);
                iValue[1] = 0;
                iValue[2] = 0;
                iValue[3] = 0;

            }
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

            // The driver check uses iPosValue1 even though only the temperature bytes are written,
            // because both come from the same marker match.
            GetDataIndex(sDriverVersion);
            if (iPosValue1 < 0)
            {
                System.Console.WriteLine("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
                ClosePrinterInfo();
                throw new System.Exception("Wrong driver. Please select the TP298 (cab A4+) Seagull driver!");
            }

            // These four bytes lie eight before iPosValue1 for either driver version (-64 against
            // -56, or -68 against -60).
            if (iPosValueTemperatur >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, (iPosValueTemperatur + 0), iValue[0]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValueTemperatur + 1), iValue[1]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValueTemperatur + 2), iValue[2]);
                Marshal.WriteByte(ptrPrinterInfo, (iPosValueTemperatur + 3), iValue[3]);
            }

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
            // Zeroing the field after the free leaves no old address behind; the next call
            // allocates a new buffer.
            Marshal.FreeHGlobal(ptrPrinterInfo);
            ptrPrinterInfo = IntPtr.Zero;
            ClosePrinter(hPrinter);
        }
    }
}
