/*
 * Reads and patches two settings held at fixed distances from a marker byte pattern inside a
 * printer's level-2 info: a signed adjustment value stored in units of 1/1000, and a 0–15 byte
 * written by SetTemperatur. Each public method opens the printer, asks GetPrinter for the needed
 * size, fetches the structure into an unmanaged buffer, and runs GetDataIndex to find the offsets
 * before reading or writing there; the setters also zero two flag bytes and write the buffer back
 * with SetPrinter. Handle, buffer, size and offsets live in static fields shared by all calls, so
 * one call must finish before the next starts, and ClosePrinterInfo releases them at the end.
 */
using System;
using System.Runtime.InteropServices;

namespace WPF_smartprinter
{
    class TP343_Seagull
    {
        /// <summary>
        /// Clamp range for SetVorlagenanfangAnpassung; at 1000 raw counts per unit, ±10.2 stays
        /// well inside the Int16 range.
        /// </summary>
        private static float fMinValue = -10.2f;
        private static float fMaxValue = 10.2f;

        /// <summary>
        /// Offsets of the flag bytes the setters zero; -1 means not found, and GetDataIndex resets
        /// all five offsets to -1 before each scan.
        /// </summary>
        private static int iPosFlagAktuelleDruckeinstellungenVerwenden1 = -1;
        private static int iPosFlagAktuelleDruckeinstellungenVerwenden2 = -1;
        
        /// <summary>
        /// Offsets of the two stored value copies and of the temperature byte, all measured back
        /// from the second and third marker matches.
        /// </summary>
        private static int iPosValue1 = -1;
        private static int iPosValue2 = -1;
        private static int iPosTemperaturValue1 = -1;
        
        /// <summary>
        /// Size reported by the first GetPrinter call; it sizes the buffer and is also the scan
        /// length in GetDataIndex.
        /// </summary>
        private static Int32 nBytesNeeded;
        private static long nRet;
        private static IntPtr ptrPrinterInfo;
        /// <summary>
        /// One handle reused by every call; OpenPrinter overwrites it and ClosePrinterInfo closes
        /// it.
        /// </summary>
        private static IntPtr hPrinter = new IntPtr();
        /// <summary>
        /// Receives the size output of the second GetPrinter call, which is not needed once the
        /// buffer is already large enough.
        /// </summary>
        private static Int32 nJunk;

        /// <summary>
        /// Mirrors the Win32 PRINTER_DEFAULTS struct; only DesiredAccess is set here, so both
        /// pointers stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        };

        /// <summary>
        /// Overload taking a plain int in place of the defaults pointer; passing 0 sends a null
        /// PRINTER_DEFAULTS, as the getter does.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPWStr)]string src, ref IntPtr hPrinter, Int32 pd);

        [DllImport("winspool.drv", EntryPoint = "SetPrinter", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool SetPrinter(IntPtr hPrinter, int Level, IntPtr pPrinter, int Command);

        /// <summary>
        /// Bound to the ANSI entry point, so string fields in the returned structure come back
        /// single-byte.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPWStr)]string src, ref IntPtr hPrinter, ref PRINTER_DEFAULTS pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// The setters open the printer with PRINTER_ALL_ACCESS, because a level-2 SetPrinter needs
        /// administer access.
        /// </summary>
        static PRINTER_DEFAULTS pdAllAccess = new PRINTER_DEFAULTS { DesiredAccess = 0x000F000C };

        /// <summary>
        /// Returns the stored value divided by 1000 and rounded to one decimal. It throws when the
        /// printer cannot be opened, the size query or the read fails, or fewer than two marker
        /// matches exist.
        /// </summary>
        public static float GetVorlagenanfangAnpassung(string PrinterName)
        {
            // Opens without defaults, unlike the setters, because this path only reads.
            nRet = Convert.ToInt32(OpenPrinter(PrinterName, ref hPrinter, 0));
            if (nRet == 0)
            {
                throw new Exception("Unable to open printer connection");
            }

            // The call with no buffer only reports the needed size in nBytesNeeded; its return
            // value is ignored.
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

            GetDataIndex();
            // Only the second marker match sets iPosValue1, so -1 here means the scan found fewer
            // than two matches.
            if (iPosValue1 == -1)
            {
                Console.WriteLine("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
                ClosePrinterInfo();
                throw new Exception("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
            }

            // Reads just two bytes as an Int16 in machine byte order, so the sign comes from them
            // and the two bytes that follow are ignored. Example: 0xDC, 0x05 gives 1500, returned
            // as 1.5; 0x24, 0xFA gives -1500, returned as -1.5.
            Byte b1 = Marshal.ReadByte(ptrPrinterInfo, iPosValue1);
            Byte b2 = Marshal.ReadByte(ptrPrinterInfo, iPosValue1+1);
            Byte[] bytes = { b1, b2 };
            Int16 iValue = BitConverter.ToInt16(bytes, 0);

            // The value has already been copied out, so the buffer can be freed before returning.
            ClosePrinterInfo();
            return (float)Math.Round(iValue / 1000f, 1);
        }
        
        /// <summary>
        /// Fills the offset fields from the current buffer. Example: a second match at 500 gives
        /// value 488, flag 496 and temperature 440; a third match at 900 gives value 888 and flag
        /// 896. If a read throws, the exception is swallowed and any offsets already set are kept.
        /// </summary>
        private static void GetDataIndex()
        {
            iPosFlagAktuelleDruckeinstellungenVerwenden1 = -1;
            iPosFlagAktuelleDruckeinstellungenVerwenden2 = -1;

            iPosValue1 = -1;
            iPosValue2 = -1;
            iPosTemperaturValue1 = -1;
            // Counts marker matches; the third one ends the scan.
            Int32 nFound = 0;
         
            try
            {
                // Scans for the marker bytes 115,115,115,116,?,99; the fifth byte is not compared.
                // The bound keeps every read of iPos+5 inside the buffer.
                for (int iPos = 0; iPos < (nBytesNeeded - 6); iPos++)
                {
                    Byte b1 = Marshal.ReadByte(ptrPrinterInfo, iPos);
                    Byte b2 = Marshal.ReadByte(ptrPrinterInfo, iPos + 1);
                    Byte b3 = Marshal.ReadByte(ptrPrinterInfo, iPos + 2);
                    Byte b4 = Marshal.ReadByte(ptrPrinterInfo, iPos + 3);
                    Byte b5 = Marshal.ReadByte(ptrPrinterInfo, iPos + 4);
                    Byte b6 = Marshal.ReadByte(ptrPrinterInfo, iPos + 5);

                    if ((b1 == 115) && //sstct
                        (b2 == 115) &&
                        (b3 == 115) &&
                        (b4 == 116) &&
                        (b6 == 99))
                    {
                        // The first match (nFound == 0) is skipped; only the second and third
                        // matches set positions, and the scan stops after the third.
                        if (nFound == 1)
                        {
                            iPosValue1 = iPos - 12;
                            iPosFlagAktuelleDruckeinstellungenVerwenden1 = iPos - 4; //sstct
                            iPosTemperaturValue1 = iPos - 60;
                        }
                        if (nFound == 2)
                        {
                            iPosValue2 = iPos - 12;
                            iPosFlagAktuelleDruckeinstellungenVerwenden2 = iPos - 4; //sstct
                        }
                        nFound++;
                        if (nFound == 3)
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

        /// <summary>
        /// Clamps fValue to [-10.2, 10.2], writes it into both value copies, zeroes both flags,
        /// then saves with SetPrinter. Example: 1.5 becomes 1500, stored as 0xDC, 0x05 followed by
        /// 0, 0; -1.5 becomes -1500, stored as 0x24, 0xFA followed by 0xFF, 0xFF.
        /// </summary>
        public static void SetVorlagenanfangAnpassung(string PrinterName, float fValue)
        {
            if (fValue < fMinValue)
                fValue = fMinValue;

            if (fValue > fMaxValue)
                fValue = fMaxValue;

            // The cast truncates toward zero, so digits past the third decimal are dropped.
            Int16 value = (Int16)(fValue * 1000f);
            Byte[] bytes = BitConverter.GetBytes(value);
           
            // Opens with the all-access defaults because this same handle is later passed to
            // SetPrinter.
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

            // Index ermitteln
            GetDataIndex();
            // Checked before any byte is written, so a wrong driver leaves the buffer and the
            // printer unchanged.
            if (iPosValue1 < 0)
            {
                Console.WriteLine("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
                ClosePrinterInfo();
                throw new Exception("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
            }

            // ---Value1 schreiben--------------------------------------
            if (iPosValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, iPosValue1, bytes[0]);
                Marshal.WriteByte(ptrPrinterInfo, iPosValue1 + 1, bytes[1]);

                //first two bytes are used as signed short value, if next two byte value of 0xFFFF the value is negative
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue1 + 2, 0);
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue1 + 3, 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue1 + 2, 0xFF);
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue1 + 3, 0xFF);
                }
            }
            // ---Value2 schreiben--------------------------------------
            if (iPosValue2 >= 0)
            {
                // The second copy is written only if a third marker match was found; otherwise
                // only the first copy changes.
                Marshal.WriteByte(ptrPrinterInfo, iPosValue2, bytes[0]);
                Marshal.WriteByte(ptrPrinterInfo, iPosValue2 + 1, bytes[1]);

                //first two bytes are used as signed short value, if next two byte value of 0xFFFF the value is negative
                if (fValue >= 0)
                {
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue2 + 2, 0);
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue2 + 3, 0);
                }
                else
                {
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue2 + 2, 0xFF);
                    Marshal.WriteByte(ptrPrinterInfo, iPosValue2 + 3, 0xFF);
                }
            }

            // ---"Aktuelle Druckeinstellungen Verwenden" auf False----
            // Dieses Flag muss auf False gesetzt werden, damit der Treiber
            // die alten Einstellungen aus den Registry Einträgen überschreibt
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, iPosFlagAktuelleDruckeinstellungenVerwenden1, 0x00);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, iPosFlagAktuelleDruckeinstellungenVerwenden2, 0x00);

            // Command 0 writes the whole patched PRINTER_INFO_2 back; a failed write is reported.
            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            // The buffer and handle are released before the result is checked, so a failed write
            // still frees them before the exception.
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }

        /// <summary>
        /// Clamps iTemperatur to 0..15 and stores it as one byte 60 bytes before the second marker,
        /// so 20 is stored as 15 and -3 as 0. It then zeroes the flags and saves the buffer the
        /// same way SetVorlagenanfangAnpassung does.
        /// </summary>
        public static void SetTemperatur(string PrinterName, int iTemperatur)
        {
            if (iTemperatur < 0)
                iTemperatur = 0;

            if (iTemperatur > 15)
                iTemperatur = 15;

            Byte b1 = (Byte)iTemperatur;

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

            // Index ermitteln
            GetDataIndex();
            // This is the driver check here; iPosValue1 and iPosTemperaturValue1 are set by the
            // same match, so either both are found or neither is.
            if (iPosValue1 < 0)
            {
                Console.WriteLine("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
                ClosePrinterInfo();
                throw new Exception("Wrong driver. Please select the TP343 (TSC TTP-343) Seagull driver!");
            }

            // ---Temperatur 1 schreiben--------------------------------------
            if (iPosTemperaturValue1 >= 0)
            {
                Marshal.WriteByte(ptrPrinterInfo, iPosTemperaturValue1, b1);
            }
            

            // ---"Aktuelle Druckeinstellungen Verwenden" auf False----
            // Dieses Flag muss auf False gesetzt werden, damit der Treiber
            // die alten Einstellungen aus den Registry Einträgen überschreibt
            if (iPosFlagAktuelleDruckeinstellungenVerwenden1 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, iPosFlagAktuelleDruckeinstellungenVerwenden1, 0x00);
            if (iPosFlagAktuelleDruckeinstellungenVerwenden2 >= 0)
                Marshal.WriteByte(ptrPrinterInfo, iPosFlagAktuelleDruckeinstellungenVerwenden2, 0x00);

            bool bWritten = SetPrinter(hPrinter, 2, ptrPrinterInfo, 0);
            ClosePrinterInfo();
            if (!bWritten)
                throw new Exception("Unable to write printersettings");
        }

        /// <summary>
        /// Frees the buffer and closes the printer handle of the current call.
        /// </summary>
        private static void ClosePrinterInfo()
        {
            // FreeHGlobal does nothing for IntPtr.Zero, so early failure paths before any
            // allocation can call this too; resetting to Zero keeps a later call from freeing the
            // same block twice.
            Marshal.FreeHGlobal(ptrPrinterInfo);
            ptrPrinterInfo = IntPtr.Zero;
            ClosePrinter(hPrinter);
        }
    }
}
