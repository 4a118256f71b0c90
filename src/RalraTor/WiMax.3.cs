/*
 * Decodes device response records into shared static state and formats the selected values as
 * delimited text. ProcessRecord switches on the record id and hands the payload to a Store method,
 * which loads SpecData, WiData, ThisGPS, Rf or Battery. It returns the SK_ bit of any data record
 * it formatted, or 0. When the result is nonzero, OutputString holds a line from
 * CreateOutputString whose columns follow the same SelectionKey bits and order as the header from
 * CreateHeaderString. Delimiter and SelectionKey must be set before either method is called, and
 * all values live in static fields shared by every caller.
 */
using System;
using System.Text;

namespace RalraTor
{
    static class WiMax
    {
        public static byte SingleIndex = 0;
        public static bool GPSError = false;
        public static bool ChannelListFlipped = false;
        // commands
        public const int cmdGetFirmwareVersion = 0x01;
        public const int cmdGetSerialNumber = 0x02;
        public const int cmdSetMode = 0x03;
        public const int cmdSetFrequency = 0x04;
        public const int cmdGetFrequency = 0x05;
        public const int cmdSetScanData = 0x06;
        public const int cmdGetBandData = 0x07;
        public const int cmdSetGPSPower = 0x09;
        public const int cmdGetBatteryLevel = 0x0A;
        public const int cmdSetProcessingFlags = 0x0C;
        public const int cmdSetSingleIndex = 0x0D;
        public const int cmdSetWiFrequency = 0x0E;
        public const int cmdGetWiFrequency = 0x0F;

        // responses
        public const int rspGetFirmwareVersion = 0x01;
        /// <summary>
        /// Response ids are the record ids ProcessRecord switches on. An id with no case, such as
        /// the log header's 0, changes nothing and returns 0.
        /// </summary>
        public const int rspGetSerialNumber = 0x02;
        public const int rspSetMode = 0x03;
        public const int rspSetFrequency = 0x04;
        public const int rspSetScanData = 0x06;
        public const int rspGetBandData = 7;
        public const int rspSetGPSPower = 9;
        public const int rspGetBatteryLevel = 10;
        public const int rspSetProcessingFlags = 12;
        public const int rspSetSingleIndex = 13;
        public const int rspSetWiFrequency = 14;
        public const int rspGetWiFrequency = 15;
        public const int rspGPSData = 0x10;
        public const int rspSpectrumData = 0x13;
        public const int rspWiMaxData = 0x16;
        public const int rspSingleIndexData = 0x17;

        // modes
        public const byte IDLE_MODE = 0;
        /// <summary>
        /// The first byte of a set-mode response is stored in CurrentMode, which starts at
        /// IDLE_MODE.
        /// </summary>
        public const byte SPECTRUM_MODE = 3;
        public const byte WIMAX_MODE = 5;
        public const byte SINGLE_INDEX_MODE = 6;
        public static string FirmwareVersion = "Not Acquired";
        /// <summary>
        /// Log.Open copies 16 entries of chFirmwareVersion and 6 of chSerialNumber into its header,
        /// so these arrays must stay at least that long.
        /// </summary>
        public static char[] chFirmwareVersion = new char[16];
        public static string SerialNumber = "Not Acquired";
        public static char[] chSerialNumber = new char[6];
        public static string MACString = "";
        public static bool Closing = false;

        public static bool GPSPowerIsOff = false;
        /// <summary>
        /// Noise and Interval are indexed by CurrentChannel, so a channel must be below this count.
        /// </summary>
        const int NOISE_ARRAY_MAX = 200;

        public static SpectrumData SpecData = new SpectrumData();
        public static SpectrumParms SpecParms = new SpectrumParms();
        public static WiMaxData WiData = new WiMaxData();
        public static GPSData ThisGPS = new GPSData();

        public static RF Rf = new RF();

        public static bool TriggerOn = false;
        public static bool TriggerWaiting = false;


        public static ushort CurrentChannel = 0;

        public static bool ItsAlive = false;

        static public short[] Noise = new short[NOISE_ARRAY_MAX];
        static public uint[] Interval = new uint[NOISE_ARRAY_MAX];

        public static bool FrequencyListUpdated = false;
        public static bool FrequencyListAccess = true;
        public static short FrequencyListLength = 0;
        public static uint[] FrequencyList = new uint[50];

        public static int[] AHBand = new int[] { 0, 36, 40, 44, 48, 52, 56, 60, 64,
                                       100, 104, 108, 112, 116, 120, 124, 128,
                                       132, 136, 140, 149, 153, 157, 161 };

        /// <summary>
        /// The date, time, latitude, longitude, ref-level and res-BW bits add columns to every
        /// line. SPECTRUM, WIMAX and INDWIMAX choose which record kinds produce lines. IND_INFO,
        /// IND_MP and IND_SPEC add columns only when INDWIMAX is set.
        /// </summary>
        public const uint SK_HEADER   = 0x00000001;
        public const uint SK_SPECTRUM = 0x00000002;
        public const uint SK_WIMAX    = 0x00000004;

        public const uint SK_INDWIMAX = 0x00000010;
        public const uint SK_IND_INFO = 0x00000020;
        public const uint SK_IND_MP   = 0x00000040;
        public const uint SK_IND_SPEC = 0x00000080;

        public const uint SK_RESBW = 0x00002000;
        public const uint SK_REFLEVEL = 0x00004000;

        public const uint SK_GPSDATE  = 0x10000000;
        public const uint SK_GPSTIME  = 0x20000000;
        public const uint SK_LATITUDE = 0x40000000;
        public const uint SK_LONGITUDE = 0x80000000;

        public static string Unit_MAC = "";
        public static string IP_Address = "";
        public static ushort TcpPort = 0;
        public static string ConnectionDate = "";
        public static string ConnectionTime = "";
        public static string OutputString = "";
        public static string Delimiter = "\t";
        public static uint SelectionKey = 0x00000000;
        public static byte CurrentMode = WiMax.IDLE_MODE;

        public static uint ProcessRecord(int id, byte[] data, uint bytes)
        {
            // rt collects the SK_ bit of a data record that was both selected and stored, and
            // status records leave it at 0.
            uint rt = 0;

            switch (id)
            {
                case WiMax.rspGetFirmwareVersion:
                    StoreFirmwareVersion(data, bytes);
                    ItsAlive = true;
                    break;
                case WiMax.rspGetSerialNumber:
                    StoreSerialNumber(data, bytes);
                    break;
                case WiMax.rspSetMode:
                    // The payload must have at least one byte, and a mode change also zeroes the
                    // noise tables.
                    CurrentMode = data[0];
                    InitializeNoiseData();
                    break;
                case WiMax.rspSetFrequency:
                    StoreCurrentFrequency(data, bytes);
                    break;
                case WiMax.rspSpectrumData:
                    // An unselected spectrum record is not decoded at all, so SpecData keeps its
                    // previous contents.
                    if ((SelectionKey & SK_SPECTRUM) > 0)
                    {
                        StoreSpectrumData(data, bytes);
                        rt |= SK_SPECTRUM;
                    }
                    break;
                case WiMax.rspGetBandData:
                    StoreBandData(data, bytes);
                    break;
                case WiMax.rspGetBatteryLevel:
                    StoreBatteryLevel(data, bytes);
                    break;
                case rspSetGPSPower:
                    // A zero first byte sets GPSError, and any other value clears it.
                    if (data[0] == 0)
                        GPSError = true;
                    else
                        GPSError = false;
                    break;
                case WiMax.rspGPSData:
                    StoreGPSData(data, bytes);
                    break;
                case WiMax.rspWiMaxData:
                    if ((SelectionKey & WiMax.SK_WIMAX) > 0)
                    {
                        StoreWiMaxData(data, bytes);
                        rt |= WiMax.SK_WIMAX;
                    }
                    break;
                case WiMax.rspSingleIndexData:
                    // Single-index records use the same WiData loader as full WiMax records but
                    // are reported under SK_INDWIMAX.
                    if ((SelectionKey & WiMax.SK_INDWIMAX) > 0)
                    {
                        StoreWiMaxData(data, bytes);
                        rt |= WiMax.SK_INDWIMAX;
                    }
                    break;
            }

            // OutputString is rebuilt only for formatted records; otherwise it keeps the previous
            // line, which Process does not write again because it checks the return value.
            if (rt > 0)
                OutputString = CreateOutputString(rt);

            return (rt);
        }

        public static void InitializeNoiseData()
        {
            // Clears all 200 entries of both tables.
            for (int i = 0; i < NOISE_ARRAY_MAX; i++)
            {
                Noise[i] = 0;
                Interval[i] = 0;
            }
        }

        /// <summary>
        /// s / 5 gives the frequency in MHz, which is then mapped to a Wi-Fi channel. For example,
        /// 12060 gives 2412 and channel 1, 12420 gives 2484 and channel 14, and 25900 gives 5180
        /// and channel 36. Any frequency from 3000 to 4999 gives 1.
        /// </summary>
        public static ushort StepToChannel(uint s)
        {
            ushort rt;

            uint freq = s / 5;

            if (freq < 3000)
            {// B/G band
                if (freq == 2484)
                    rt = 14;
                else
                    rt = (ushort)((freq - 2407) / 5);
            }
            else
            {
                if (freq >= 5000)
                { //  A/H band
                    rt = (ushort)((freq - 5000) / 5);
                }
                else
                {
                    rt = 1;
                }
            }
            return (rt);
        }

        private static uint BG_ToStep(int channel)
        {
            uint rt;

            // This inverts the B/G branch of StepToChannel: channel 6 gives (2412 + 25) * 5 =
            // 12185, and StepToChannel(12185) returns 6. Channel 14 and above all give 2484 * 5 =
            // 12420.
            if (channel < 14)
                rt = (uint)((2412 + ((channel - 1) * 5)) * 5);
            else
                rt = 2484 * 5;

            return (rt);
        }

        private static uint AH_ToStep(int channel)
        {
            // Channel 36 gives (5000 + 180) * 5 = 25900, which inverts the A/H branch of
            // StepToChannel.
            return ((uint)((5000 + (channel * 5)) * 5));
        }

        ////////////////////////////////////////////////////////////////
        // Internal Methods
        private static void StoreFirmwareVersion(byte[] data, uint length)
        {
            // All length bytes of the payload become the version text.
            FirmwareVersion = Encoding.ASCII.GetString(data, 0, (int)length);
        }

        private static void StoreSerialNumber(byte[] data, uint length)
        {
            // Exactly six bytes are read whatever the length, so the payload must hold at least
            // six.
            SerialNumber = System.Text.Encoding.ASCII.GetString(data, 0, 6);
        }

        private static void StoreCurrentFrequency(byte[] data, uint length)
        {
            // The four bytes are read in machine byte order, which is little-endian on x86 and
            // x64.
            uint freq = BitConverter.ToUInt32(data, 0);
            CurrentChannel = WiMax.StepToChannel(freq);
        }

        private static void StoreSpectrumData(byte[] data, uint length)
        {
            SpecData.Load(data, length);
            // A spectrum record flagged as trigger data clears TriggerWaiting.
            if (SpecData.TriggerData)
                TriggerWaiting = !true;
        }

		private static void StoreWiMaxData(byte[] data, uint length)
        {
            WiData.Load(data, length);
        }

		private static void StoreBatteryLevel(byte[] data, uint length)
        {
			// The payload holds flags at byte 0, percent at bytes 1–2, battery voltage at 3–4 and
			// the raw supply reading at 5–6, so it needs at least 7 bytes. Flags is set first so
			// that Percent sees the new ExtPower.
			Battery.Flags = data[0];
			Battery.Percent = BitConverter.ToUInt16(data, 1);
            Battery.BatteryVoltage = BitConverter.ToUInt16(data, 3);
            Battery.LoadSupplyVoltage(BitConverter.ToUInt16(data, 5));
        }

        private static void StoreBandData(byte[] data, uint length)
        {
            // Rf is loaded before SpecParms reads from it.
            Rf.Load(data, length);
            SpecParms.LoadRf(ref Rf);
        }

        private static void StoreGPSData(byte[] data, uint length)
        {
            ThisGPS.Load(data, length);
        }

        private static short StoreSNRData(byte[] data, uint length)
        {
            // Integer division truncates toward zero, so 320 gives 20 and -33 gives -2. The result
            // and the 4-byte interval from bytes 2–5 are stored at CurrentChannel.
            short rt = (short)(BitConverter.ToInt16(data, 0) / 16);
            Noise[CurrentChannel] = rt;
            Interval[CurrentChannel] = BitConverter.ToUInt32(data, 2);
            return (0);
        }

        public static string CreateHeaderString()
        {
            // comma records that a column has already been written, so each later column gets
            // exactly one Delimiter before it and the line never starts with one.
            bool comma = false;
            string rt = "";

            // Columns appear in this fixed order, and CreateOutputString follows the same order so
            // that values line up under their headings.
            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                rt += "\"GPS Date\"";
                comma = true;
            }

            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"GPS Time\"";
            }

            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"Latitude (Decimal Degrees)\"";
            }

            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"Longitude (Decimal Degrees)\"";
            }

            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"Ref Level (dBm)\"";
            }

            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"Res BW (kHz)\"";
            }

            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                // Five fixed spectrum headings come before the power heading.
                rt += "\"Center Frequency (MHz)\"";
                rt += Delimiter;
                rt += "\"Span (MHz)\"";
                rt += Delimiter;
                rt += "\"Start Frequency (MHz)\"";
                rt += Delimiter;
                rt += "\"Number of Readings\"";
                rt += Delimiter;
                rt += "\"Step (MHz)\"";
                rt += Delimiter;
                rt += "Power#1 (dBm)";
            }

            if ((SelectionKey & SK_WIMAX) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                // One heading per map entry, 114 with the current PreAmbleMap, with Delimiter
                // between headings but not after the last.
                for (int i = 0; i < WiData.PaMap.map.Length; i++)
                {
                    rt += "\"Preamble #" + i.ToString() + "\"";
                    if (i != (WiData.PaMap.map.Length - 1))
                        rt += Delimiter;
                }
            }

            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += "\"Preamble #\"";
                if ((SelectionKey & SK_IND_INFO) > 0)
                {
                    rt += Delimiter;
                    rt += "\"Cell ID\"";
                    rt += Delimiter;
                    rt += "\"Segment\"";
                    rt += Delimiter;
                    rt += "\"CINR (dB)\"";
                    rt += Delimiter;
                    rt += "\"RSSI (dBm)\"";
                }

                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    // There are FFT_Size / 3 Mp headings and FFT_Size Spec headings, matching the
                    // counts of values CreateOutputString writes.
                    for (int i = 0; i < (WiData.FFT_Size / 3); i++)
                    {
                        rt += Delimiter;
                        rt += "\"Mp #" + i.ToString() + "\"";
                    }
                }

                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    for (int i = 0; i < WiData.FFT_Size; i++)
                    {
                        rt += Delimiter;
                        rt += "\"Spec #" + i.ToString() + "\"";
                    }
                }
            }

            return (rt);
        }

        /// <summary>
        /// data_type is the bit ProcessRecord just set, and it picks which record block goes into
        /// the line. The GPS, ref-level and res-BW columns reuse the last stored values, so they
        /// repeat on every line until new records update them.
        /// </summary>
        private static string CreateOutputString(uint data_type)
        {
            bool comma = false;
            string rt = "";

            double center;
            double span;

            // Cleared first, and ProcessRecord assigns the returned string afterwards.
            OutputString = "";

            // GPS Date
            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                rt = String.Format("{0:D2}/{1:D2}/{2:D2}",
                                ThisGPS.Month, ThisGPS.Day, ThisGPS.Year);
                comma = true;
            }

            // GPS Time
            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += String.Format("{0:D2}:{1:D2}:{2:D2}",
                                ThisGPS.Hour, ThisGPS.Minute, ThisGPS.Second);
                comma = true;
            }

            // Latitude
            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                // Latitude and longitude are written with five decimals, for example 45.12345.
                rt += String.Format("{0:F05}",
                                ThisGPS.LatDegrees);
                comma = true;
            }

            // Longitude
            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += String.Format("{0:F05}",
                                ThisGPS.LonDegrees);
                comma = true;
            }

            // RefLevel
            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += String.Format("{0:D}",
                                SpecData.RefLevel);
                comma = true;
            }

            // ResBW
            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += String.Format("{0:D}",
                                SpecData.GetResBW());
                comma = true;
            }

            // The spectrum block is written only for a line built from a spectrum record, so a
            // WiMax line omits those columns rather than leaving them blank.
            if ((SelectionKey & SK_SPECTRUM) > 0 && data_type == WiMax.SK_SPECTRUM)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                // FirstBin / 20.0 fills the start-frequency column and Stride / 20.0 the step
                // column. For example, FirstBin 48000 gives 2400.0000.
                center = (SpecData.FirstBin / 20.0);
                span = (SpecData.Stride / 20.0);

                rt += SpecData.Center().ToString("F04") + Delimiter;
                rt += SpecData.Span().ToString("F04") + Delimiter;
                rt += center.ToString("F04") + Delimiter;
                rt += SpecData.Length.ToString() + Delimiter;
                rt += span.ToString("F04");

                // One value follows per reading, SpecData.Length in all, after the five fixed
                // columns.
                for (ushort i = 0; i < SpecData.Length; i++)
                {
                    rt += Delimiter;
                    rt += SpecData.rssi[i].ToString();
                }
            }

            if ((SelectionKey & SK_WIMAX) > 0 && data_type == WiMax.SK_WIMAX)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                for (ushort i = 0; i < WiData.PaMap.map.Length; i++)
                {
                    // The first value gets no Delimiter of its own, because the block's separator
                    // was already added above.
                    if (i > 0)
                        rt += Delimiter;
                    rt += WiData.PaMap.map[i].ToString();
                }
            }

            // This block does not test data_type, so it is appended to any line built while
            // SK_INDWIMAX is set, and it uses the first entry of WiData.Pa.
            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (comma)
                    rt += Delimiter;
                else
                    comma = true;
                rt += WiData.Pa[0].index.ToString();
                if ((SelectionKey & SK_IND_INFO) > 0)
                {
                    rt += Delimiter;
                    rt += WiData.Pa[0].CellID.ToString();
                    rt += Delimiter;
                    rt += WiData.Pa[0].Segment.ToString();
                    rt += Delimiter;
                    rt += WiData.Pa[0].cinr.ToString("F02");
                    rt += Delimiter;
                    rt += WiData.Pa[0].rssi.ToString("F02");
                }

                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    // Each Mp value is written as its percentage of the summed MagSq over FFT_Size
                    // / 3 entries. A total of 0 makes every value NaN under double division.
                    double total = 0;
                    double data;
                    int max_bin = WiData.FFT_Size / 3;
                    for (int i = 0; i < max_bin; i++)
                    {
                        total += WiData.Mp[i].MagSq;
                    }
                    for (int i = 0; i < max_bin; i++)
                    {
                        // Output starts 30 percent into the entries and wraps around. With
                        // FFT_Size 1024, max_bin is 341 and the offset 102, so column 0 shows
                        // Mp[102] and column 239 shows Mp[0].
                        data = (WiData.Mp[(i + (max_bin * 30 / 100)) % max_bin].MagSq * 100) / total;
                        rt += Delimiter;
                        rt += data.ToString("F02");
                    }
                }

                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    double data = 0;
                    for (int i = 0; i < WiData.FFT_Size; i++)
                    {
                        // Each bin is written in dB relative to SpecTotal, and an empty bin as -60
                        // instead of the negative infinity Log10 gives for zero. For example, a
                        // bin that is a tenth of the total gives -10.00.
                        if (WiData.Spec[i] == 0)
                            data = -60;
                        else
                            data = (10 * Math.Log10((double)(WiData.Spec[i]) / (double)(WiData.SpecTotal)));
                        rt += Delimiter;
                        rt += data.ToString("F02");
                    }
                }
            }
            return (rt);
        }
    }
}
