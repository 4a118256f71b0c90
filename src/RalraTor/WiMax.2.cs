/*
 * Holds the instrument's state as static fields and turns incoming response records into that
 * state and into delimited text lines. ProcessRecord receives each record's id and payload and
 * passes it to a Store method, which updates the shared fields and objects (frequency list,
 * battery, spectrum, WiMax and GPS data). When the record type is selected in SelectionKey,
 * ProcessRecord also builds OutputString through CreateOutputString. CreateHeaderString and
 * CreateHeaderString2 write a label row and a units row whose column groups follow the same
 * SelectionKey bits in the same order. SelectionKey, Units and Delimiter are read on every output,
 * so they should be set before records arrive.
 */
using System;
using System.IO.Ports;
using System.Text;

using System.Drawing.Drawing2D;


namespace RalraTor
{
    static class WiMax
    {
        
        /// <summary>
        /// Each response id from 0x01 to 0x0F below has the same value as the command it answers;
        /// ids from 0x10 up have no command in this list.
        /// </summary>
        public const int cmdGetFirmwareVersion = 1;
        public const int cmdGetSerialNumber = 2;
        public const int cmdSetMode = 3;
        public const int cmdSetFrequency = 4;
        public const int cmdGetFrequency = 5;
        public const int cmdSetScanData = 6;
        public const int cmdGetBandData = 7;
        public const int cmdSetGPSPower = 9;
        public const int cmdGetBatteryLevel = 10;
        public const int cmdSetProcessingFlags = 12;
        public const int cmdSetSingleIndex = 13;
        public const int cmdSetWiFrequency = 14;
        public const int cmdGetWiFrequency = 15;

        public const int rspGetFirmwareVersion = 0x01;
        public const int rspGetSerialNumber = 0x02;
        public const int rspSetMode = 0x03;
        public const int rspSetFrequency = 0x04;
        public const int rspSetScanData = 0x06;
        public const int rspGetBandData = 0x07;
        public const int rspSetGPSPower = 0x09;
        public const int rspGetBatteryLevel = 0x0A;
        public const int rspSetProcessingFlags = 0x0C;
        public const int rspSetSingleIndex = 0x0D;
        public const int rspSetWiFrequency = 0x0E;
        public const int rspGetWiFrequency = 0x0F;
        public const int rspGPSData = 0x10;
        public const int rspSpectrumData = 0x13;
        public const int rspWiMaxData = 0x16;
        public const int rspSingleIndexData = 0x17;
        public const int rspFrequencyChanged = 0x21;
        public const int rspNewGPSData = 0x30;

        /// <summary>
        /// ProcessRecord copies the mode byte from a set-mode response into CurrentMode, so these
        /// are the values CurrentMode can compare against.
        /// </summary>
        public const byte IDLE_MODE = 0;
        public const byte SPECTRUM_MODE = 3;
        public const byte WIMAX_MODE = 5;
        public const byte SINGLE_INDEX_MODE = 6;

        /// <summary>
        /// Length of Noise and Interval. StoreSNRData indexes both with CurrentChannel, so channels
        /// from StepToChannel must stay below 200.
        /// </summary>
        const int NOISE_ARRAY_MAX = 200;

        public static byte SingleIndex = 0;
        public static bool GPSError = false;

        public static bool ChannelListFlipped = false;
        /// <summary>
        /// Reads Not Acquired until a firmware version response replaces it with the decoded
        /// payload.
        /// </summary>
        public static string FirmwareVersion = "Not Acquired";
        public static char[] chFirmwareVersion = new char[16];

        public static string SerialNumber = "Not Acquired";
        public static char[] chSerialNumber = new char[6];

        public static int AvgParm = 25;

        public static string MACString = "";

        public static bool Closing = false;
        public static bool GPSPowerIsOff = false;
        /// <summary>
        /// These objects are filled in place by the Store methods and read by CreateOutputString
        /// when it builds each line.
        /// </summary>
        public static SpectrumData SpecData = new SpectrumData();
        public static SpectrumParms SpecParms = new SpectrumParms();
        public static WiMaxData WiData = new WiMaxData();
        public static GPSData ThisGPS = new GPSData();
        public static RF Rf = new RF();

        /// <summary>
        /// TriggerWaiting is only ever cleared in this class, when a spectrum record carries
        /// trigger data.
        /// </summary>
        public static bool TriggerOn = false;
        public static bool TriggerWaiting = false;

        /// <summary>
        /// Set from each set-frequency response and used by StoreSNRData as the slot in Noise and
        /// Interval.
        /// </summary>
        public static UInt16 CurrentChannel = 0;

        /// <summary>
        /// Set when a firmware version response arrives; nothing in this class clears it.
        /// </summary>
        public static bool ItsAlive = false;

        /// <summary>
        /// Per-channel readings written by StoreSNRData at CurrentChannel and zeroed by
        /// InitializeNoiseData on every mode change.
        /// </summary>
        public static Int16[] Noise = new Int16[NOISE_ARRAY_MAX];
        public static UInt32[] Interval = new UInt32[NOISE_ARRAY_MAX];


        // Frequency list update variables.
        public static bool FrequencyListUpdated = false;
        public static bool FrequencyListAccess = true;
        /// <summary>
        /// Count of valid entries in FrequencyList, set by StoreFrequencyList. Entries past this
        /// count are not cleared and may hold values from a longer earlier list.
        /// </summary>
        public static byte FrequencyListLength = 0;
        /// <summary>
        /// Raw frequency values from the device; StoreSetSingleIndexData multiplies entry 0 by 0.05
        /// to get WiMaxFrequency.
        /// </summary>
        public static UInt32[] FrequencyList = new UInt32[50];
        public static byte FrequencyListIndex = 0;
        /// <summary>
        /// Preamble byte taken from the last single-index response.
        /// </summary>
        public static byte CurrentPreamble = 0;


        /// <summary>
        /// Index 0 holds 0, so the 23 channel numbers sit at indices 1 to 23.
        /// </summary>
        public static int[] AHBand = new int[] {
            0,
            36, 40, 44, 48,
            52, 56, 60, 64,
            100, 104, 108, 112,
            116, 120, 124, 128,
            132, 136, 140,
            149, 153, 157, 161
        };
        public static string Unit_MAC = "";
        public static string IP_Address = "";
        public static UInt16 TcpPort = 0;
        public static string ConnectionDate = "";
        public static string ConnectionTime = "";

        /// <summary>
        /// Last line built by CreateOutputString. ProcessRecord replaces it only when a record
        /// produces output, so otherwise it keeps the previous line.
        /// </summary>
        public static string OutputString = "";
        /// <summary>
        /// Column separator used by all three builders; a header and its data lines only line up
        /// when they are built with the same value.
        /// </summary>
        public static string Delimiter = "\t";

        /// <summary>
        /// Bit set of SK_ flags that chooses which records produce a line in ProcessRecord and
        /// which column groups the three builders write.
        /// </summary>
        public static UInt64 SelectionKey = 0;

        /// <summary>
        /// UNITS_METRIC prints km/h and meters; any other value prints MPH and feet in both the
        /// units row and the data lines.
        /// </summary>
        public static byte Units = UNITS_METRIC;

        /// <summary>
        /// One bit each, tested as SelectionKey &amp; bit &gt; 0. SK_FREQUENCY_CHANGED is also
        /// returned by ProcessRecord as a record type, and SK_PLACEHOLDER only gates that
        /// frequency-changed output.
        /// </summary>
        public static UInt64 SK_HEADER = 0x0000000000000001;
        public static UInt64 SK_SPECTRUM = 0x0000000000000002;
        public static UInt64 SK_WIMAX = 0x0000000000000004;
        public static UInt64 SK_WIMAX_SCAN_DETECT = 0x0000000000000008;
        public static UInt64 SK_INDWIMAX = 0x0000000000000010;
        public static UInt64 SK_IND_INFO = 0x0000000000000020;
        public static UInt64 SK_IND_MP = 0x0000000000000040;
        public static UInt64 SK_IND_SPEC = 0x0000000000000080;
        public static UInt64 SK_RESBW = 0x0000000000000100;
        public static UInt64 SK_REFLEVEL = 0x0000000000000200;
        public static UInt64 SK_WIMAX_FREQUENCY = 0x0000000000000400;
        public static UInt64 SK_WIMAX_TOTALRSSI = 0x0000000000000800;
        public static UInt64 SK_GPSDATE = 0x0000000000001000;
        public static UInt64 SK_GPSTIME = 0x0000000000002000;
        public static UInt64 SK_LATITUDE = 0x0000000000004000;
        public static UInt64 SK_LONGITUDE = 0x0000000000008000;
        public static UInt64 SK_GPS_STATUS = 0x0000000000010000;
        public static UInt64 SK_GPS_SPEED = 0x0000000000020000;
        public static UInt64 SK_GPS_ALTITUDE = 0x0000000000040000;
        public static UInt64 SK_FREQUENCY_CHANGED = 0x0000000000080000;
        public static UInt64 SK_PLACEHOLDER = 0x0000000000100000;


        public const byte UNITS_ENGLISH = 1;
        public const byte UNITS_METRIC = 2;

        public static byte CurrentMode = IDLE_MODE;

        #region GPS variables.
        /// <summary>
        /// Set after any GPS record is stored; nothing in this class clears it.
        /// </summary>
        public static bool GPS_Stored = false;
        #endregion

        #region WiMax variables.
        /// <summary>
        /// Holds the result of the last WiMax scan record. CreateOutputString reads it for the
        /// total RSSI and scan-detect columns, and ProcessRecord clears it after each output line.
        /// </summary>
        public static bool PreambleDetected = false;
        /// <summary>
        /// Latches that a preamble was seen since the last frequency change; the frequency-changed
        /// case reads it to decide whether to emit a line for the frequency just left, then clears
        /// it.
        /// </summary>
        public static bool WiMaxDetected = false;
        /// <summary>
        /// WiMaxFrequency is the current frequency from the last frequency record or single-index
        /// setup; LastWiMaxFrequency is the one before it.
        /// </summary>
        public static double WiMaxFrequency = 0.0;
        public static double LastWiMaxFrequency = 0.0;
        /// <summary>
        /// Makes the first frequency-change record set WiMaxFrequency and LastWiMaxFrequency to the
        /// same value.
        /// </summary>
        public static bool FirstFrequency = true;
        #endregion

        #region Utility functions.
        /// <summary>
        /// Handles one record by id. It returns the SelectionKey bit naming the line just built
        /// into OutputString (for WiMax scan data, the whole key), or 0 when no line was produced.
        /// Most ids update state whatever SelectionKey holds, but spectrum, WiMax scan and
        /// single-index data are stored only when their bit is selected.
        /// </summary>
        public static UInt64 ProcessRecord(int id, byte[] data, UInt32 bytes)
        {
            UInt64 data_type = 0;

            switch (id)
            {
                case rspGetFirmwareVersion:
                    StoreFirmwareVersion(data, bytes);
                    ItsAlive = true;
                    break;

                case rspGetSerialNumber:
                    StoreSerialNumber(data, bytes);
                    break;

                case rspSetMode:
                    // Noise and Interval are zeroed on every mode change, after CurrentMode takes
                    // the echoed byte.
                    CurrentMode = data[0];
                    InitializeNoiseData();
                    break;

                case rspSetFrequency:
                    StoreCurrentFrequency(data, bytes);
                    break;

                case rspSpectrumData:
                    if ((SelectionKey & SK_SPECTRUM) > 0)
                    {
                        StoreSpectrumData(data, bytes);
                        data_type = SK_SPECTRUM;
                    }
                    break;

                case rspGetBandData:
                    StoreBandData(data, bytes);
                    break;

                case rspGetBatteryLevel:
                    StoreBatteryLevel(data, bytes);
                    break;

                case rspSetGPSPower:
                    // A zero first byte sets GPSError; any nonzero byte clears it.
                    if (data[0] == 0)
                    {
                        GPSError = true;
                    }
                    else
                    {
                        GPSError = false;
                    }
                    break;

                case rspGPSData:
                    StoreGPSData(data, bytes);
                    GPS_Stored = true;
                    break;

                case rspNewGPSData:
                    StoreNewGPSData(data, bytes);
                    GPS_Stored = true;
                    break;

                case rspWiMaxData:
                    if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
                    {
                        // The whole key is returned as a nonzero marker, so a line is built for
                        // every scan record, preamble or not. WiMaxDetected keeps any detection
                        // until the next frequency change.
                        PreambleDetected = StoreWiMaxData(data, bytes);
                        data_type = SelectionKey;
                        if (PreambleDetected == true)
                        {
                            WiMaxDetected = true;
                        }
                    }
                    break;

                case rspSetSingleIndex:
                    StoreSetSingleIndexData(data, bytes);
                    break;

                case rspSingleIndexData:

                    // The result of StoreWiMaxData is ignored here; a line is produced only when
                    // the record held at least one preamble.
                    if ((SelectionKey & SK_INDWIMAX) > 0)
                    {
                        StoreWiMaxData(data, bytes);
                        if (WiData.PaCount > 0)
                        {
                            data_type = SK_INDWIMAX;
                        }
                    }
                    break;

                case rspSetWiFrequency:
                case rspGetWiFrequency:
                    StoreFrequencyList(data, bytes);
                    break;

                case rspFrequencyChanged:
                    StoreWiMaxFrequency(data, bytes);
                    // A line is built for a frequency change only when scan-detect and
                    // SK_PLACEHOLDER are both selected and no preamble was seen on the previous
                    // frequency; that line reports LastWiMaxFrequency. WiMaxDetected is then reset
                    // for the new frequency.
                    if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0 &&
                        (SelectionKey & SK_PLACEHOLDER) > 0 &&
                        WiMaxDetected == false)
                    {
                        data_type = SK_FREQUENCY_CHANGED;
                    }
                    WiMaxDetected = false;
                    break;

                // These command ids, like any unknown id, return 0 without touching state.
                case cmdGetFrequency:
                case cmdSetScanData:
                case cmdSetProcessingFlags:

                default:
                    return 0;
            }

            // OutputString is built before PreambleDetected is cleared, because CreateOutputString
            // reads PreambleDetected for the RSSI and scan-detect columns.
            if (data_type > 0)
            {
                OutputString = CreateOutputString(data_type); // for continuous output.
                PreambleDetected = false;
                return data_type;
            }

            return 0;
        }
        public static void InitializeNoiseData()
        {
            int i;

            for (i = 0; i < NOISE_ARRAY_MAX; ++i)
            {
                Noise[i] = 0;
                Interval[i] = 0;
            }
        }
        /// <summary>
        /// Divides the step value by 5 and maps the result f. An f of 2484 gives 14, other f under
        /// 3000 give (f - 2407) / 5, f of 5000 or more give (f - 5000) / 5, and f from 3000 to 4999
        /// give 1. For example, s 12060 gives f 2412 and channel 1, and s 25900 gives f 5180 and
        /// channel 36.
        /// </summary>
        public static UInt16 StepToChannel(UInt32 s)
        {
            UInt32 f = s / 5;
            UInt16 ch;

            if (f < 3000)
            {
                if (f == 2484)
                {
                    ch = 14;
                }
                else
                {
                    ch = (UInt16)((f - 2407) / 5);
                }
            }
            else if (f >= 5000)
            {
                ch = (UInt16)((f - 5000) / 5);
            }
            else
            {
                ch = 1;
            }

            return ch;
        }
        /// <summary>
        /// Reverse of the lower branch of StepToChannel. Channel 6 gives (2412 + 25) * 5 = 12185,
        /// and channel 14 or above gives 12420, which StepToChannel maps back to 14.
        /// </summary>
        private static UInt32 BG_ToStep(int channel)
        {
            UInt32 s;

            if (channel < 14)
            {
                s = (UInt32)((2412 + (channel - 1) * 5) * 5);
            }
            else
            {
                s = 12420;
            }

            return s;
        }
        /// <summary>
        /// Reverse of the upper branch of StepToChannel: channel 36 gives (5000 + 180) * 5 = 25900,
        /// which maps back to 36.
        /// </summary>
        private static UInt32 AH_ToStep(int channel)
        {
            return (UInt32)((5000 + channel * 5) * 5);
        }
        #endregion

        #region Data load and store functions.
        private static void StoreFirmwareVersion(byte[] data, UInt32 length)
        {
            // All length bytes are decoded as ASCII, so any trailing zero bytes in the payload
            // stay in the string.
            FirmwareVersion = Encoding.ASCII.GetString(data, 0, (int)length);
        }
        private static void StoreSerialNumber(byte[] data, UInt32 length)
        {
            // Always reads exactly the first six bytes, whatever length says.
            SerialNumber = Encoding.ASCII.GetString(data, 0, 6);
        }
        private static void StoreCurrentFrequency(byte[] data, UInt32 length)
        {
            // The first four bytes, in host byte order, hold the step value. The derived channel
            // becomes the slot that StoreSNRData writes to.
            UInt32 step = BitConverter.ToUInt32(data, 0);
            CurrentChannel = WiMax.StepToChannel(step);
        }
        private static void StoreSpectrumData(byte[] data, UInt32 length)
        {
            SpecData.Load(data, length);

            if (SpecData.TriggerData == true)
            {
                // Trigger the next spectrum sweep.
                TriggerWaiting = false;
            }
        }
        /// <summary>
        /// The raw value times 0.05 gives the frequency, so raw 50000 gives 2500.0. After the first
        /// call, LastWiMaxFrequency takes the old WiMaxFrequency before it is replaced: from
        /// 2500.0, a raw 50400 leaves Last at 2500.0 and current at 2520.0.
        /// </summary>
        private static void StoreWiMaxFrequency(byte[] data, UInt32 length)
        {           
            if (FirstFrequency == true)
            {
                // Only for the very first frequency.
                LastWiMaxFrequency = BitConverter.ToUInt32(data, 0) * 0.05;
                FirstFrequency = false;
            }
            else
            {
                LastWiMaxFrequency = WiMaxFrequency;
            }
            WiMaxFrequency = BitConverter.ToUInt32(data, 0) * 0.05;
        }
        private static void StoreSetSingleIndexData(byte[] data, UInt32 length)
        {
            // Restarts at the first entry of FrequencyList, so StoreFrequencyList must have loaded
            // a list first; otherwise both frequencies read 0.
            CurrentPreamble = data[0];
            FrequencyListIndex = 0;       
            WiMaxFrequency = FrequencyList[FrequencyListIndex] * 0.05;
            LastWiMaxFrequency = WiMaxFrequency;
        }
        /// <summary>
        /// The payload is a count byte followed by that many four-byte values; count 3 needs at
        /// least 13 bytes, read from offsets 1, 5 and 9. A count above 50 leaves everything
        /// unchanged. A payload too short for its count updates FrequencyListLength but leaves the
        /// entries as they were.
        /// </summary>
        private static void StoreFrequencyList(byte[] data, UInt32 length)
        {
            int i = 0;

            byte count = data[i++];
            if (count > FrequencyList.Length)
            {
                return;
            }
            FrequencyListLength = count;
            if (FrequencyListLength * 4 + 1 > length)
            {
                return;
            }
            for (byte pa = 0; pa < FrequencyListLength; ++pa)
            {
                FrequencyList[pa] = BitConverter.ToUInt32(data, i);
                i += 4;
            }
        }
        private static bool StoreWiMaxData(byte[] data, UInt32 length)
        {
            // Returns the result of WiData.Load, which ProcessRecord uses as PreambleDetected for
            // scan records.
            return WiData.Load(data, length);
        }
        /// <summary>
        /// Payload layout: byte 0 flags, bytes 1-2 percent, bytes 3-4 battery voltage, bytes 5-6
        /// raw supply reading, so at least seven bytes are read. Flags goes first because the
        /// Percent setter reads ExtPower, which Flags sets.
        /// </summary>
        private static void StoreBatteryLevel(byte[] data, UInt32 length)
        {
            Battery.Flags = data[0];
            Battery.Percent = BitConverter.ToUInt16(data, 1);
            Battery.BatteryVoltage = BitConverter.ToUInt16(data, 3);
            Battery.LoadSupplyVoltage(BitConverter.ToUInt16(data, 5));
        }
        private static void StoreBandData(byte[] data, UInt32 length)
        {
            // Rf is loaded before SpecParms copies from it, so the spectrum parameters see this
            // record's band data.
            WiMax.Rf.Load(data, length);
            SpecParms.LoadRf(ref Rf);
        }
        private static void StoreGPSData(byte[] data, UInt32 length)
        {
            ThisGPS.Load(data, length);
        }
        private static void StoreNewGPSData(byte[] data, UInt32 length)
        {
            ThisGPS.LoadNew(data, length);
        }
        /// <summary>
        /// Divides the raw value by 16, truncating toward zero (-40 gives -2, 40 gives 2). It
        /// stores that value, with the four-byte value from offset 2, in the CurrentChannel slot
        /// and always returns 0.
        /// </summary>
        private static Int16 StoreSNRData(byte[] data, UInt32 length)
        {
            Int16 snr;
            snr = (Int16)((BitConverter.ToInt16(data, 0)) / 16);

            Noise[CurrentChannel] = snr;
            Interval[CurrentChannel] = BitConverter.ToUInt32(data, 2);

            return 0;
        }

        #endregion

        #region Output functions.

        /// <summary>
        /// Builds the label row. The comma flag records whether a column has been written yet, so
        /// every group but the first puts Delimiter before itself. The groups come in a fixed
        /// order: date, time, latitude, longitude, status, speed, altitude, frequency, total RSSI,
        /// reference level, bandwidth, spectrum, WiMax map, scan detect and single index.
        /// CreateOutputString uses the same order.
        /// </summary>
        public static string CreateHeaderString()
        {
            bool comma = false;
            string s = "";

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                s += "\"GPS Date\"";
                comma = true;
            }
            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"GPS Time\"";
            }
            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Latitude\"";
            }
            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Longitude\"";
            }
            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"GPS Status\"";
            }
            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Speed\"";
            }
            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Altitude\"";
            }
            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"WiMax Frequency\"";
            }
            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"WiMax Total Rssi\"";
            }
            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Ref Level\"";
            }
            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Res BW\"";
            }
            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // Spectrum takes six labels; the single Power label heads all the per-bin readings
                // that CreateOutputString appends after Step.
                s += "\"Center Frequency\"";
                s += Delimiter;
                s += "\"Span\"";
                s += Delimiter;
                s += "\"Start Frequency\"";
                s += Delimiter;
                s += "\"Readings\"";
                s += Delimiter;
                s += "\"Step\"";
                s += Delimiter;
                s += "Power";
            }
            if ((SelectionKey & SK_WIMAX) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }

                // 114 identical labels, one for each PaMap.map entry that CreateOutputString
                // writes; the last one has no delimiter after it.
                for (int i = 0; i < 114; ++i)
                {
                    s += "\"Preamble\"";
                    if (i != 113)
                    {
                        s += Delimiter;
                    }
                }
            }
            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                // Labels for ten preamble groups of five fields each, while the data line holds
                // WiData.PaCount groups, so the two counts need not agree.
                for (int i = 0; i < 10; ++i)
                {
                    if (comma)
                    {
                        s += Delimiter;
                    }
                    else
                    {
                        comma = true;
                    }
                    s += "\"Preamble #\"";
                    s += Delimiter;
                    s += "\"Cell ID\"";
                    s += Delimiter;
                    s += "\"Segment\"";
                    s += Delimiter;
                    s += "\"CINR\"";
                    s += Delimiter;
                    s += "\"RSSI\"";
                }
            }
            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "\"Preamble\"";
                s += Delimiter;
                s += "\"Cell ID\"";
                s += Delimiter;
                s += "\"Segment\"";
                s += Delimiter;
                s += "\"CINR\"";
                s += Delimiter;
                s += "\"RSSI\"";

                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    // The column counts follow WiData.FFT_Size at the moment the header is built:
                    // one third of it for Mp and all of it for Spectrum. For example, FFT_Size
                    // 1024 gives 341 Mp labels.
                    for (int i = 0; i < (WiData.FFT_Size / 3); ++i)
                    {
                        s += Delimiter;
                        s += "\"Mp\"";
                    }
                }
                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    for (int i = 0; i < WiData.FFT_Size; ++i)
                    {
                        s += Delimiter;
                        s += "\"Spectrum\"";
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// Builds the units row that sits under the label row, one entry per column in the same
        /// order, so each label and its unit share a position. Speed and altitude units follow
        /// Units, and the map, Mp and Spectrum columns are numbered from #0.
        /// </summary>
        public static string CreateHeaderString2()
        {
            bool comma = false;
            string s = "";

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                s += "(MM/DD/YYYY)";
                comma = true;
            }
            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(HH:MM:SS)";
            }
            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(Decimal Degrees)";
            }
            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(Decimal Degrees)";
            }
            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // Status has no unit, but its empty entry still takes a column after the
                // delimiter.
                s += "";
            }
            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                if (Units == UNITS_METRIC)
                {
                    s += "(km/h)";
                }
                else
                {
                    s += "(MPH)";
                }

            }
            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                if (Units == UNITS_METRIC)
                {
                    s += "(meters)";
                }
                else
                {
                    s += "(feet)";
                }
            }
            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(MHz)";
            }
            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(dBm)";
            }
            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(dBm)";
            }
            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(kHz)";
            }
            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "(MHz)"; //"Center Frequency";
                s += Delimiter;
                s += "(MHz)"; //"Span";
                s += Delimiter;
                s += "(MHz)"; //"Start Frequency";
                s += Delimiter;
                s += "#"; //"Readings";
                s += Delimiter;
                s += "(MHz)"; //"Step";
                s += Delimiter;
                s += "(dBm)"; //"Power";
            }
            if ((SelectionKey & SK_WIMAX) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                for (int i = 0; i < 114; ++i)
                {
                    s += "#" + i;
                    if (i != 113)
                    {
                        s += Delimiter;
                    }
                }
            }
            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                for (int i = 0; i < 10; ++i)
                {
                    if (comma)
                    {
                        s += Delimiter;
                    }
                    else
                    {
                        comma = true;
                    }
                    s += "#"; //"Preamble #";
                    s += Delimiter;
                    s += "#"; //"Cell ID";
                    s += Delimiter;
                    s += "\"(0,1,2)\""; //"Segment";
                    s += Delimiter;    
                    s += "(dB)"; //"CINR";
                    s += Delimiter;
                    s += "(dBm)"; //"RSSI";
                }
            }
            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += "#"; //"Preamble";
                s += Delimiter;
                s += "#"; // "Cell ID";
                s += Delimiter;
                s += "\"(0,1,2)\""; // "Segment";
                s += Delimiter;    
                s += "(dB)"; // "CINR";
                s += Delimiter;    
                s += "(dBm)"; // "RSSI";

                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    for (int i = 0; i < (WiData.FFT_Size / 3); ++i)
                    {
                        s += Delimiter;
                        s += "#" + i;
                    }
                }
                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    for (int i = 0; i < WiData.FFT_Size; ++i)
                    {
                        s += Delimiter;
                        s += "#" + i;
                    }
                }
            }
            return s;
        }

        // processing must be completed in one cycle.
        // Since this is a background thread cannot depend on
        // flags from another thread.
        private static string CreateOutputString(UInt64 data_type)
        {
            // Builds one data line from the shared state in CreateHeaderString's column order;
            // data_type is the value ProcessRecord is about to return. Every group except spectrum
            // is written whenever its bit is set, using whatever values the shared objects hold at
            // that moment.
            bool comma = false;
            string s = "";

            OutputString = "";

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                // Month, day and year are each padded to at least two digits, so a four-digit year
                // prints in full.
                s = String.Format("{0:D2}/{1:D2}/{2:D2}",
                    ThisGPS.Month, ThisGPS.Day, ThisGPS.Year);
                comma = true;
            }
            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += String.Format("{0:D2}:{1:D2}:{2:D2}",
                    ThisGPS.Hour, ThisGPS.Minute, ThisGPS.Second);
                comma = true;
            }
            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += String.Format("{0:F06}", ThisGPS.LatDegrees);
                comma = true;
            }
            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += String.Format("{0:F06}", ThisGPS.LonDegrees);
                comma = true;
            }
            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += ThisGPS.StatusString;
                comma = true;
            }
            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // English units multiply by 0.6214 to match the MPH label, so 100 prints as 62.14.
                if (Units == UNITS_METRIC)
                {
                    s += String.Format("{0:F02}", ThisGPS.Speed);
                }
                else
                {
                    s += String.Format("{0:F02}", ThisGPS.Speed * 0.6214);
                }
                comma = true;
            }
            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // English units multiply by 3.2808 to match the feet label, so 100 prints as
                // 328.08.
                if (Units == UNITS_METRIC)
                {
                    s += String.Format("{0:F02}", ThisGPS.Altitude);
                }
                else
                {
                    s += String.Format("{0:F02}", ThisGPS.Altitude * 3.2808);
                }
                comma = true;
            }
            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // A frequency-changed line reports LastWiMaxFrequency, the frequency where no
                // preamble was seen, because StoreWiMaxFrequency has already moved WiMaxFrequency
                // to the new one.
                if (data_type == WiMax.SK_FREQUENCY_CHANGED)
                {
                    s += String.Format("{0:F04}", LastWiMaxFrequency);
                }
                else
                {
                    s += String.Format("{0:F04}", WiMaxFrequency);
                }
                comma = true;
            }
            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // Without a preamble the field stays empty, but its delimiter is still written, so
                // later columns stay aligned.
                if (PreambleDetected == true)
                {
                    s += String.Format("{0:D}", WiData.TotalRssi);
                }
                comma = true;
            }
            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += String.Format("{0:D}", SpecData.RefLevel);
                comma = true;
            }
            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                s += String.Format("{0:D}", SpecData.GetResBW());
                comma = true;
            }
            // Unlike the other groups, spectrum columns appear only on the line built for a
            // spectrum record. FirstBin and Stride times 0.05 give the start and the step:
            // FirstBin 48000 gives 2400.0000 and Stride 20 gives 1.0000, followed by one value per
            // bin.
            if (((SelectionKey & SK_SPECTRUM) > 0) && (data_type == WiMax.SK_SPECTRUM))
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                double first = SpecData.FirstBin * 0.05;
                double step = SpecData.Stride * 0.05;
                s += SpecData.Center().ToString("F04")
                    + Delimiter + SpecData.Span().ToString("F04")
                    + Delimiter + first.ToString("F04")
                    + Delimiter + SpecData.Length.ToString()
                    + Delimiter + step.ToString("F04");
                for (UInt16 i = 0; i < SpecData.Length; ++i)
                {
                    s += Delimiter;
                    s += SpecData.rssi[i].ToString();
                }
            }
            if ((SelectionKey & SK_WIMAX) > 0)
            {
                // Writes all 114 map entries, each preceded by a delimiter unless it is the first
                // column on the line.
                for (UInt16 i = 0; i < 114; ++i)
                {
                    if (comma)
                    {
                        s += Delimiter;
                    }
                    else
                    {
                        comma = true;
                    }
                    s += WiData.PaMap.map[i];
                }
            }
            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // Each detected preamble adds five fields, with a delimiter between groups but
                // none after the last. Without a preamble, four delimiters give five empty fields.
                if (PreambleDetected == true)
                {
                    for (int i = 0; i < WiData.PaCount; ++i)
                    {
                        s += WiData.Pa[i].index.ToString();
                        s += Delimiter;
                        s += WiData.Pa[i].CellID.ToString();
                        s += Delimiter;
                        s += WiData.Pa[i].Segment.ToString();
                        s += Delimiter;
                        s += WiData.Pa[i].cinr.ToString("F02");
                        s += Delimiter;
                        s += WiData.Pa[i].rssi.ToString("F02");

                        if (i != WiData.PaCount - 1)
                        {
                            s += Delimiter;
                        }
                    }
                }
                else
                {
                    s += Delimiter;
                    s += Delimiter;
                    s += Delimiter;
                    s += Delimiter;
                }
            }
            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (comma)
                {
                    s += Delimiter;
                }
                else
                {
                    comma = true;
                }
                // Only the first preamble is written. A scan-detect line without one leaves the
                // five fields empty, as Pa[0] then holds an earlier record's preamble.
                if (WiData.PaCount > 0)
                {
                    s += WiData.Pa[0].index.ToString();
                    s += Delimiter;
                    s += WiData.Pa[0].CellID.ToString();
                    s += Delimiter;
                    s += WiData.Pa[0].Segment.ToString();
                    s += Delimiter;
                    s += WiData.Pa[0].cinr.ToString("F02");
                    s += Delimiter;
                    s += WiData.Pa[0].rssi.ToString("F02");
                }
                else
                {
                    s += Delimiter;
                    s += Delimiter;
                    s += Delimiter;
                    s += Delimiter;
                }

                // Mp columns appear only when new multipath data has arrived since the last line.
                // NewMp is cleared here, so the same data is not written twice and lines without
                // fresh data leave these columns out.
                if (((SelectionKey & SK_IND_MP) > 0) && (WiData.NewMp == true))
                {
                    WiData.NewMp = false;
                    double mpTotal = 0;
                    double mpNorm = 0;
                    int segSize = WiData.FFT_Size / 3;
                    for (int i = 0; i < segSize; ++i)
                    {
                        mpTotal = mpTotal + WiData.Mp[i].MagSq;
                    }
                    for (int i = 0; i < segSize; ++i)
                    {
                        // Each value is that bin's MagSq as a percent of the segment total, read
                        // from 30 percent into the segment and wrapping round. With segSize 100,
                        // output 0 reads Mp[30] and output 70 reads Mp[0].
                        mpNorm = ((double)(WiData.Mp[(i + (segSize * 30 / 100)) % segSize].MagSq) * 100.0) / ((double)(mpTotal));
                        s += Delimiter;
                        s += mpNorm.ToString("F02");
                    }
                }
                // Spectrum columns likewise appear only for fresh data. Each bin is 10 *
                // log10(Spec / SpecTotal), its share of the total in dB, so Spec 1 with SpecTotal
                // 1000 prints -30.00. A zero bin prints -60, because its logarithm is undefined.
                if (((SelectionKey & SK_IND_SPEC) > 0) && (WiData.NewSpec == true))
                {
                    WiData.NewSpec = false;
                    double magNorm = 0;
                    for (int i = 0; i < WiData.FFT_Size; ++i)
                    {
                        if (WiData.Spec[i] == 0)
                        {
                            magNorm = -60;
                        }
                        else
                        {
                            magNorm = (10.0 * Math.Log10(((double)(WiData.Spec[i]) / (double)(WiData.SpecTotal))));
                        }
                        s += Delimiter;
                        s += magNorm.ToString("F02");
                    }
                }
            }
            return s;
        }


        #endregion
    }
}
