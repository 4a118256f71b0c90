/*
 * Decodes binary records from the measurement device by record id, copies their fields into shared
 * static state, and for some record kinds builds one delimited text row for logging. ProcessRecord
 * is the entry point: its switch hands each payload to a Store method, and the SelectionKey bit
 * mask decides whether that record produces a row and which columns the row holds.
 * CreateHeaderString and CreateHeaderString2 build the two header rows, and CreateOutputString
 * builds the data rows; all three add columns in the same order, so changing one means changing
 * the others. Some state carries between calls. The frequency list must arrive before a
 * single-index record reads it, and frequency-changed records shift the current WiMAX frequency
 * into the previous one.
 */
using System;
using System.Text;
using RalraTor;

namespace SollaFen
{
    /// <summary>
    /// All members are static, so every caller shares one set of device state, one selection mask
    /// and one output buffer.
    /// </summary>
    static class WiMax
    {
        // From Host to Chameleon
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

        // From Chameleon to Host
        public const int rspGetFirmwareVersion = 1;
        public const int rspGetSerialNumber = 2;
        public const int rspSetMode = 3;
        public const int rspSetFrequency = 4;
        public const int rspSetScanData = 6;
        public const int rspGetBandData = 7;
        public const int rspSetGPSPower = 9;
        public const int rspGetBatteryLevel = 10;
        public const int rspSetProcessingFlags = 12;
        public const int rspSetSingleIndex = 13;
        public const int rspSetWiFrequency = 14;
        public const int rspGetWiFrequency = 15;
        public const int rspGPSData = 16;
        public const int rspSpectrumData = 19;
        public const int rspWiMaxData = 22;
        public const int rspSingleIndexData = 23;
        public const int rspWiMaxDData = 24;
        public const int rspFrequencyChanged = 33;
        public const int rspNewGPSData = 48;

        //Modes
        public const byte IDLE_MODE = 0x00;
        public const byte SPECTRUM_MODE = 0x03;
        public const byte WIMAX_MODE = 0x05;
        public const byte SINGLE_INDEX_MODE = 0x06;

        //Data Structure size allocations
        private const int NOISE_ARRAY_MAX = 200;

        public static byte SingleIndex = 0;

        /// <summary>
        /// Set from the first payload byte of a GPS power response: a zero byte makes it true, and
        /// any other value makes it false.
        /// </summary>
        public static bool GPSError = false;

        public static bool ChannelListFlipped = false;
        public static string FirmwareVersion = "Not Acquired";
        public static char[] chFirmwareVersion = new char[16];
        public static string SerialNumber = "Not Acquired";
        public static char[] chSerialNumber = new char[6];
        public static string MACString = "";
        public static bool Closing = false;
        public static bool GPSPowerIsOff = false;
        public static SpectrumData SpecData = new SpectrumData();
        public static SpectrumParms SpecParms = new SpectrumParms();
        public static WiMaxData WiData = new WiMaxData();
        public static GPSData ThisGPS = new GPSData();
        public static RF Rf = new RF();
        public static bool TriggerOn = false;
        public static bool TriggerWaiting = false;
        /// <summary>
        /// Written by StoreCurrentFrequency through StepToChannel, and used as the index into Noise
        /// and Interval, so it must stay below NOISE_ARRAY_MAX.
        /// </summary>
        public static ushort CurrentChannel = 0;

        /// <summary>
        /// Becomes true on the first firmware-version response. Nothing in this class sets it back
        /// to false.
        /// </summary>
        public static bool ItsAlive = false;

        /// <summary>
        /// Noise and Interval are parallel arrays indexed by channel number. InitializeNoiseData
        /// zeroes both whenever the device echoes a mode change.
        /// </summary>
        public static short[] Noise = new short[NOISE_ARRAY_MAX];
        public static uint[] Interval = new uint[NOISE_ARRAY_MAX];

        public static bool FrequencyListUpdated = false;
        public static bool FrequencyListAccess = true;
        public static byte FrequencyListLength = 0;
        /// <summary>
        /// Holds up to 50 raw frequency values, filled by StoreFrequencyList. Only the first
        /// FrequencyListLength entries are meaningful, and StoreSetSingleIndexData reads entry 0.
        /// </summary>
        public static uint[] FrequencyList = new uint[50];
        public static byte FrequencyListIndex = 0;

        public static byte CurrentPreamble = 0;
        /// <summary>
        /// Index 0 holds 0, and the other 23 entries are channel numbers in the form AH_ToStep
        /// accepts. For example, 36 maps to 25900.
        /// </summary>
        public static int[] AHBand = new[]{0, 36, 40, 44, 48, 52, 56, 60, 64, 100, 104, 108, 112,
           116, 120, 124, 128, 132, 136, 140, 149, 153, 157, 161};

        public static string Unit_MAC = "";
        public static string IP_Address = "";
        public static ushort TcpPort = 0;
        public static string ConnectionDate = "";
        public static string ConnectionTime = "";
        public static string OutputString = "";
        public static string Delimiter = "\t";
        /// <summary>
        /// Bit mask made of the SK_ flags below. A set bit turns on a column group in the header
        /// and data rows, and the mask also decides which record ids produce a row at all.
        /// </summary>
        public static ulong SelectionKey = 0x0;

        /// <summary>
        /// Chooses the speed and altitude units in both header and data rows. Any value other than
        /// UNITS_METRIC is treated as English.
        /// </summary>
        public static byte Units = UNITS_METRIC;

        //Selection Keys
        public static ulong SK_HEADER = 0x1;
        /// <summary>
        /// Each key doubles the one before it, giving single bits: SK_HEADER is 1, SK_SPECTRUM is
        /// 2, SK_WIMAX_SCAN_DETECT is 8 and SK_INDWIMAX is 16. These are static fields, not
        /// constants, so their initializers run in textual order. Moving a line above the key it
        /// multiplies would make it, and every key after it, zero.
        /// </summary>
        public static ulong SK_SPECTRUM = SK_HEADER * 0x2;
        public static ulong SK_WIMAX = SK_SPECTRUM * 0x2;
        public static ulong SK_WIMAX_SCAN_DETECT = SK_WIMAX * 0x2;
        public static ulong SK_INDWIMAX = SK_WIMAX_SCAN_DETECT * 0x2;
        public static ulong SK_IND_INFO = SK_INDWIMAX * 0x2;
        public static ulong SK_IND_MP = SK_IND_INFO * 0x2;
        public static ulong SK_IND_SPEC = SK_IND_MP * 0x2;
        public static ulong SK_RESBW = SK_IND_SPEC * 0x2;
        public static ulong SK_REFLEVEL = SK_RESBW * 0x2;
        public static ulong SK_WIMAX_FREQUENCY = SK_REFLEVEL * 0x2;
        public static ulong SK_WIMAX_TOTALRSSI = SK_WIMAX_FREQUENCY * 0x2;
        public static ulong SK_GPSDATE = SK_WIMAX_TOTALRSSI * 0x2;
        public static ulong SK_GPSTIME = SK_GPSDATE * 0x2;
        public static ulong SK_LATITUDE = SK_GPSTIME * 0x2;
        public static ulong SK_LONGITUDE = SK_LATITUDE * 0x2;
        public static ulong SK_GPS_STATUS = SK_LONGITUDE * 0x2;
        public static ulong SK_GPS_SPEED = SK_GPS_STATUS * 0x2;
        public static ulong SK_GPS_ALTITUDE = SK_GPS_SPEED * 0x2;
        public static ulong SK_FREQUENCY_CHANGED = SK_GPS_ALTITUDE * 0x2;
        public static ulong SK_PLACEHOLDER = SK_FREQUENCY_CHANGED * 0x2;
        /// <summary>
        /// Continuing the doubling: SK_FREQUENCY_CHANGED is 524288, SK_PLACEHOLDER is 1048576 and
        /// SK_RSSI_ONLY is 2097152.
        /// </summary>
        public static ulong SK_RSSI_ONLY = SK_PLACEHOLDER * 0x2;


        public const byte UNITS_ENGLISH = 1;
        public const byte UNITS_METRIC = 2;

        /// <summary>
        /// A WiMAX record counts for individual output only when its BSID equals this value (see
        /// StoreWiMaxData).
        /// </summary>
        public static ushort UseBase = 0;

        public static byte CurrentMode = IDLE_MODE;
        public static bool GPS_Stored = false;
        public static bool PreambleDetected = false;
        public static bool WiMaxDetected = false;
        /// <summary>
        /// WiMaxFrequency is the frequency now in use, and LastWiMaxFrequency is the one before it.
        /// A frequency-changed row reports the previous value, because that row closes the interval
        /// that just ended.
        /// </summary>
        public static double WiMaxFrequency = 0;
        public static double LastWiMaxFrequency = 0;
        /// <summary>
        /// While true, the next frequency-changed record sets both frequencies to the same value,
        /// so the first interval has no separate previous frequency.
        /// </summary>
        public static bool FirstFrequency = true;


        /// <summary>
        /// Takes a record id, its payload and the payload length, and updates state through the
        /// matching Store method. It returns a non-zero SK_ value when a row was built into
        /// OutputString, and 0 otherwise. Most handlers index into data without checking bytes, so
        /// callers must pass a payload of the size that id carries.
        /// </summary>
        public static ulong ProcessRecord(int id, byte[] data, uint bytes)
        {
            ulong data_type = 0;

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
                    // The device echoes the new mode in byte 0. The per-channel noise history is
                    // cleared because it belongs to the previous mode.
                    CurrentMode = data[0];
                    InitializeNoiseData();
                    break;

                case rspSetFrequency:
                    StoreCurrentFrequency(data, bytes);
                    break;

                case rspSpectrumData:
                    // Spectrum payloads are decoded and turned into a row only when the spectrum
                    // column group is selected. Otherwise SpecData keeps its previous contents.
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
                case rspWiMaxDData:
                    // Both WiMAX record ids go through the same path. In scan-detect mode every
                    // record yields a row. In individual mode a row is built only when
                    // StoreWiMaxData accepts the record. Scan detect is checked first, so it wins
                    // when both bits are set.
                    if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
                    {
                        StoreWiMaxData(data, bytes);
                        // The whole mask is returned here, not a single bit. It can never equal
                        // SK_SPECTRUM or SK_FREQUENCY_CHANGED, because it contains the scan-detect
                        // bit, so CreateOutputString takes its ordinary branches.
                        data_type = SelectionKey;
                        // Marks that the current frequency interval produced data, which stops the
                        // frequency-changed case from adding an empty placeholder row.
                        WiMaxDetected = true;
                    }
                    else if ((SelectionKey & SK_INDWIMAX) > 0)
                    {
                        // Here the return value of StoreWiMaxData decides whether a row is built.
                        // WiData is overwritten either way.
                        if (StoreWiMaxData(data, bytes))
                        {
                            data_type = SK_INDWIMAX;
                        }
                    }
                    break;

                case rspSetWiFrequency:
                case rspGetWiFrequency:
                    StoreFrequencyList(data, bytes);
                    break;

                case rspSetSingleIndex:
                    StoreSetSingleIndexData(data, bytes);
                    break;

                // A frequency-changed row is produced only when scan detect and the placeholder
                // bit are both selected and no WiMAX record was stored since the previous change.
                // Its base cells stay empty, as the last base was read on an earlier frequency.
                // WiMaxDetected is then cleared so each frequency interval starts unflagged.
                case rspFrequencyChanged:
                    StoreWiMaxFrequency(data, bytes);
                    if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
                    {
                        if ((SelectionKey & SK_PLACEHOLDER) > 0)
                        {
                            if (!WiMaxDetected)
                            {
                                data_type = SK_FREQUENCY_CHANGED;
                                WiData.ClearPa();
                            }
                        }
                    }
                    WiMaxDetected = false;
                    break;

                // These command ids share the values 5, 6 and 12, which have no handler of their
                // own. Records carrying those ids fall through to default and change nothing.
                case cmdGetFrequency:
                case cmdSetScanData:
                case cmdSetProcessingFlags:

                default:
                    break;
            }



            // Only a non-zero type rebuilds OutputString and clears PreambleDetected. A record
            // that produced no row leaves the previous OutputString in place.
            if (data_type > 0)
            {

                OutputString = CreateOutputString(data_type);
                PreambleDetected = false;
                return data_type;
            }
            return 0;
        }

        /// <summary>
        /// Zeroes all 200 slots of both noise arrays. It is called on every set-mode response.
        /// </summary>
        public static void InitializeNoiseData()
        {
            var num = 0;
            while (num < NOISE_ARRAY_MAX)
            {
                Noise[num] = 0;
                Interval[num] = 0;
                num++;
            }
        }

        /// <summary>
        /// Converts a raw step value to a channel number. It divides by 5 to get a frequency, then
        /// maps 2.4 GHz and 5 GHz values using fixed offsets. For example, step 12060 gives 2412
        /// and channel 1, and step 25900 gives 5180 and channel 36.
        /// </summary>
        public static ushort StepToChannel(uint s)
        {
            var freq = s / 5;
            ushort ret;

            if (freq < 3000)
            {
                // 2484 does not fit the five-unit spacing of the other low-band channels, so it is
                // mapped to 14 directly. For example, step 12420 gives 14.
                if (freq == 2484)
                {
                    ret = 14;
                }
                else
                {
                    ret = (ushort)((freq - 2407) / 5);
                }
            }
            else if (freq >= 5000)  // A/H 
            {
                // For example, freq 5745 gives (5745 - 5000) / 5 = 149, which matches an entry in
                // AHBand.
                ret = (ushort)((freq - 5000) / 5);
            }
            else
            {
                // Frequencies from 3000 up to 4999 fall back to channel 1.
                ret = 1;
            }

            return (ret);
        }

        /// <summary>
        /// The inverse of the low-band branch of StepToChannel: channel 6 gives (2412 + 25) * 5 =
        /// 12185. Channel 14 and above return 12420, the step that StepToChannel maps back to 14.
        /// </summary>
        private static uint BG_ToStep(int channel)
        {
            uint num;
            if (channel < 14)
            {
                num = (uint)((((2412 + (channel - 1) * 5)) * 5));
            }
            else
            {
                num = 12420u;
            }

            return (num);
        }

        /// <summary>
        /// The inverse of the high-band branch of StepToChannel: channel 36 gives 5180 * 5 = 25900.
        /// </summary>
        private static uint AH_ToStep(int channel)
        {
            return ((uint)((5000 + channel * 5) * 5));
        }

        private static void StoreFirmwareVersion(byte[] data, uint length)
        {
            // Uses the full reported length as ASCII text, so the version string can be any length
            // the device sends.
            FirmwareVersion = Encoding.ASCII.GetString(data, 0, (int)length);
        }

        private static void StoreSerialNumber(byte[] data, uint length)
        {
            // Always takes exactly six bytes, whatever length is passed, so the payload must hold
            // at least six.
            SerialNumber = Encoding.ASCII.GetString(data, 0, 6);
        }

        private static void StoreCurrentFrequency(byte[] data, uint length)
        {
            // The first four payload bytes form the step value, in the machine byte order that
            // BitConverter uses.
            var s = BitConverter.ToUInt32(data, 0);
            CurrentChannel = StepToChannel(s);
        }

        private static void StoreSpectrumData(byte[] data, uint length)
        {
            SpecData.Load(data, length);
            // A spectrum sweep flagged as trigger data ends the wait for a trigger.
            if (SpecData.TriggerData)
            {
                TriggerWaiting = false;
            }
        }

        /// <summary>
        /// Scales the raw 32-bit value by 0.05: raw 70000 gives 3500.0. On the first call both
        /// frequencies become 3500.0. If the next raw value is 70400, Last becomes 3500.0 and the
        /// current frequency becomes 3520.0.
        /// </summary>
        private static void StoreWiMaxFrequency(byte[] data, uint length)
        {
            if (FirstFrequency)
            {
                LastWiMaxFrequency = BitConverter.ToUInt32(data, 0) * 0.05;
                FirstFrequency = false;
            }
            else
            {
                LastWiMaxFrequency = WiMaxFrequency;
            }
            WiMaxFrequency = BitConverter.ToUInt32(data, 0) * 0.05;
        }

        /// <summary>
        /// Byte 0 becomes the current preamble. The frequency is taken from the first list entry,
        /// and both frequencies are set to that value. A list that was never loaded yields 0.0.
        /// </summary>
        private static void StoreSetSingleIndexData(byte[] data, uint length)
        {

            CurrentPreamble = data[0];
            FrequencyListIndex = 0;
            WiMaxFrequency = FrequencyList[FrequencyListIndex] * 0.05;
            LastWiMaxFrequency = WiMaxFrequency;
        }

        /// <summary>
        /// Payload layout: one count byte, then count four-byte values. A count above 50 is
        /// rejected before anything changes. For example, a count of 3 needs at least 1 + 3 * 4 =
        /// 13 bytes.
        /// </summary>
        private static void StoreFrequencyList(byte[] data, uint length)
        {
            var num = 0;
            byte count = data[num++];
            if (count > FrequencyList.Length)
            {
                return;
            }
            FrequencyListLength = count;
            // A payload too short for the declared count leaves the list entries untouched.
            if ((FrequencyListLength * 4) + 1 > length)
            {
                return;
            }
            for (byte i = 0; i < FrequencyListLength; i++)
            {
                FrequencyList[i] = BitConverter.ToUInt32(data, num);
                num += 4;
            }
        }

        /// <summary>
        /// Decodes the record into WiData, then decides whether it should become an individual-mode
        /// row. The BSID must equal UseBase, and the freshness test depends on the mask. Only the
        /// first of RSSI_ONLY, IND_MP and IND_SPEC that is set is checked.
        /// </summary>
        private static bool StoreWiMaxData(byte[] data, uint length)
        {
            WiData.Load(data, length);
            if (WiData.BSID == UseBase)
            {
                if ((SelectionKey & SK_RSSI_ONLY) > 0)
                {
                    // In RSSI-only mode a record is accepted only when it carries neither a new
                    // multipath profile nor a new spectrum, so the row has no array columns to
                    // fill.
                    if (!WiData.NewMp && !WiData.NewSpec)
                    {
                        return true;
                    }
                }
                else if ((SelectionKey & SK_IND_MP) > 0)
                {
                    if (WiData.NewMp)
                    {
                        return true;
                    }
                }
                else if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    if (WiData.NewSpec)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static void StoreBatteryLevel(byte[] data, uint length)
        {
            // Layout: flag byte at offset 0, then three 16-bit values at offsets 1, 3 and 5. The
            // payload needs at least seven bytes.
            Battery.Flags = data[0];
            Battery.Percent = BitConverter.ToUInt16(data, 1);
            Battery.BatteryVoltage = BitConverter.ToUInt16(data, 3);
            Battery.LoadSupplyVoltage(BitConverter.ToUInt16(data, 5));
        }

        private static void StoreBandData(byte[] data, uint length)
        {
            // Rf must be loaded first, because SpecParms then takes its band settings from it.
            Rf.Load(data, length);
            SpecParms.LoadRf(ref Rf);
        }

        private static void StoreGPSData(byte[] data, uint length)
        {
            ThisGPS.Load(data, length);
        }

        private static void StoreNewGPSData(byte[] data, uint length)
        {
            ThisGPS.LoadNew(data, length);
        }

        private static short StoreSNRData(byte[] data, uint length)
        {
            // The raw signed value is divided by 16 with integer division, which truncates toward
            // zero: -33 gives -2. The result and the four-byte interval at offset 2 go into the
            // slot for CurrentChannel. The method always returns 0.
            var num = (short)(BitConverter.ToInt16(data, 0) / 16);
            Noise[CurrentChannel] = num;
            Interval[CurrentChannel] = BitConverter.ToUInt32(data, 2);
            return 0;
        }

        /// <summary>
        /// Builds the first header row of quoted column titles. The delimiter flag places a
        /// separator only between columns, so the row never starts with one. The group order here
        /// must match CreateHeaderString2 and CreateOutputString.
        /// </summary>
        public static string CreateHeaderString()
        {
            bool delimiter = false;
            string str = "";

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                str += "\"GPS Date\"";
                delimiter = true;
            }

            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str = str + "\"GPS Time\"";
            }

            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Latitude\"";
            }

            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Longitude\"";
            }

            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"GPS Status\"";
            }

            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Speed\"";
            }

            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Altitude\"";
            }

            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"WiMax Frequency\"";
            }

            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"WiMax Total Rssi\"";
            }

            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Ref Level\"";
            }

            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Res BW\"";
            }

            // The spectrum group always adds six titles after a single leading separator: five
            // fixed fields plus one title for the variable-length list of power readings.
            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Center Frequency\"";
                str += Delimiter;
                str += "\"Span\"";
                str += Delimiter;
                str += "\"Start Frequency\"";
                str += Delimiter;
                str += "\"Readings\"";
                str += Delimiter;
                str += "\"Step\"";
                str += Delimiter;
                str += "Power";
            }

            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "\"Base ID\"";
                str += Delimiter;
                str += "\"CINR\"";
                str += Delimiter;
                str += "\"RSSI\"";
            }

            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }

                str += "\"Base ID\"";
                str += Delimiter;
                str += "\"CINR\"";
                str += Delimiter;
                str += "\"RSSI\"";

                // Individual mode adds 3 base columns, then 256 multipath titles and 256 spectrum
                // titles when those bits are set. These counts must match the 256-entry loops in
                // CreateOutputString.
                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    for (int i = 0; i < 256; i++)
                    {
                        str += Delimiter;
                        str += "\"Mp\"";
                    }
                }

                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    for (int i = 0; i < 256; i++)
                    {
                        str += Delimiter;
                        str += "\"Spectrum\"";
                    }
                }
            }
            return (str);
        }

        /// <summary>
        /// Builds the second header row with each column's unit. It follows the same groups and
        /// order as CreateHeaderString, so units line up under their titles.
        /// </summary>
        public static string CreateHeaderString2()
        {
            bool delimiter = false;
            string str = "";

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                str += "(MM/DD/YYYY)";
                delimiter = true;
            }

            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(HH:MM:SS)";
            }

            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(Decimal Degrees)";
            }

            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(Decimal Degrees)";
            }

            // GPS status has no unit, but the separator is still added so the columns after it
            // stay aligned.
            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
            }

            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                if (Units == UNITS_METRIC)
                {
                    str += "(km/h)";
                }
                else
                {
                    str += "(MPH)";
                }
            }

            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                if (Units == UNITS_METRIC)
                {
                    str += "(meters)";
                }
                else
                {
                    str += "(feet)";
                }
            }

            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(MHz)";
            }

            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(dBm)";
            }

            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(dBm)";
            }

            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(kHz)";
            }

            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "(MHz)";
                str += Delimiter;
                str += "(MHz)";
                str += Delimiter;
                str += "(MHz)";
                str += Delimiter;
                str += "#";
                str += Delimiter;
                str += "(MHz)";
                str += Delimiter;
                str += "(dBm)";
            }

            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "#";
                str += Delimiter;
                str += "(dB)";
                str += Delimiter;
                str += "(dBm)";
            }

            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += "#";
                str += Delimiter;
                str += "(dB)";
                str += Delimiter;
                str += "(dBm)";

                // Multipath and spectrum columns are numbered #0 to #255 instead of given units.
                if ((SelectionKey & SK_IND_MP) > 0)
                {
                    for (int i = 0; i < 256; i++)
                    {
                        str += Delimiter;
                        str = str + "#" + (i).ToString();
                    }
                }

                if ((SelectionKey & SK_IND_SPEC) > 0)
                {
                    for (int i = 0; i < 256; i++)
                    {
                        str += Delimiter;
                        str = str + "#" + (i).ToString();
                    }
                }
            }
            return (str);
        }

        /// <summary>
        /// Builds one data row from the current GPS, spectrum and WiMAX state, group by group in
        /// header order. data_type changes only the frequency column and whether the spectrum group
        /// is written.
        /// </summary>
        private static string CreateOutputString(ulong data_type)
        {
            bool delimiter = false;
            string str = "";
            // OutputString is cleared here, and ProcessRecord assigns the returned row to it
            // afterwards.
            OutputString = "";

            double magNorm = 0;

            if ((SelectionKey & SK_GPSDATE) > 0)
            {
                // The date is written month first, which matches the (MM/DD/YYYY) unit in the
                // second header. D2 pads each part to at least two digits.
                str = string.Format("{0:D2}/{1:D2}/{2:D2}", ThisGPS.Month,
                   ThisGPS.Day, ThisGPS.Year);
                delimiter = true;
            }

            if ((SelectionKey & SK_GPSTIME) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += string.Format("{0:D2}:{1:D2}:{2:D2}", ThisGPS.Hour,
                   ThisGPS.Minute, ThisGPS.Second);
                delimiter = true;
            }

            if ((SelectionKey & SK_LATITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += string.Format("{0:F06}", ThisGPS.LatDegrees);
                delimiter = true;
            }

            if ((SelectionKey & SK_LONGITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += string.Format("{0:F06}", ThisGPS.LonDegrees);
                delimiter = true;
            }

            if ((SelectionKey & SK_GPS_STATUS) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += ThisGPS.StatusString;
                delimiter = true;
            }

            if ((SelectionKey & SK_GPS_SPEED) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }

                if (Units == UNITS_METRIC)
                {
                    str += string.Format("{0:F02}", ThisGPS.Speed);
                }
                else
                {
                    // Converts to miles per hour when English units are selected: 100 km/h is
                    // written as 62.14.
                    str += string.Format("{0:F02}", ThisGPS.Speed * 0.6214);
                }
                delimiter = true;
            }

            if ((SelectionKey & SK_GPS_ALTITUDE) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }

                if (Units == UNITS_METRIC)
                {
                    str += string.Format("{0:F02}", ThisGPS.Altitude);
                }
                else
                {
                    // Converts meters to feet: 100 m is written as 328.08.
                    str += string.Format("{0:F02}", ThisGPS.Altitude * 3.2808);
                }
                delimiter = true;
            }

            if ((SelectionKey & SK_WIMAX_FREQUENCY) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }

                // A frequency-changed row reports the frequency of the interval that just ended,
                // which StoreWiMaxFrequency moved into LastWiMaxFrequency.
                if (data_type == SK_FREQUENCY_CHANGED)
                {
                    str += string.Format("{0:F04}", LastWiMaxFrequency);
                }
                else
                {
                    str += string.Format("{0:F04}", WiMaxFrequency);
                }
                delimiter = true;
            }

            if ((SelectionKey & SK_WIMAX_TOTALRSSI) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                // With no preamble count, the cell stays empty but its separator is still written.
                if (WiData.PaCount > 0)
                {
                    str += string.Format("{0:D}", WiData.TotalRssi);
                }
                delimiter = true;
            }

            if ((SelectionKey & SK_REFLEVEL) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += string.Format("{0:D}", SpecData.RefLevel);
                delimiter = true;
            }

            if ((SelectionKey & SK_RESBW) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                str += string.Format("{0:D}", SpecData.GetResBW());
                delimiter = true;
            }

            if ((SelectionKey & SK_SPECTRUM) > 0)
            {
                // Spectrum cells are written only for a spectrum record. For any other record this
                // group adds nothing, not even separators.
                if (data_type == SK_SPECTRUM)
                {
                    if (delimiter)
                    {
                        str += Delimiter;
                    }
                    else
                    {
                        delimiter = true;
                    }
                    // Scaled by the same 0.05 factor as the WiMAX frequencies: a FirstBin of 48000
                    // gives 2400.0000. After the five fixed fields, Length readings follow, one
                    // per cell.
                    double firstBin = SpecData.FirstBin * .05;
                    double binStride = SpecData.Stride * .05;

                    str = str + ((SpecData.Center()).ToString("F04")) + Delimiter +
                        ((SpecData.Span()).ToString("F04")) + Delimiter +
                        ((firstBin).ToString("F04")) + Delimiter +
                        ((SpecData.Length).ToString()) + Delimiter +
                        ((binStride).ToString("F04"));

                    for (ushort i = 0; i < SpecData.Length; i++)
                    {
                        str += Delimiter;
                        str += (SpecData.rssi[i]).ToString();
                    }
                }
            }

            if ((SelectionKey & SK_WIMAX_SCAN_DETECT) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }
                // When PaCount is above zero, each pass of the loop appends the same BSID, Cinr
                // and Rssi values. When it is zero, two separators produce three empty cells, as
                // on the frequency-changed path after ClearPa.
                if (WiData.PaCount > 0)
                {
                    for (int i = 0; i < WiData.PaCount; i++)
                    {
                        str += WiData.BSID;
                        str += Delimiter;
                        str += WiData.Cinr.ToString("F02");
                        str += Delimiter;
                        str += WiData.Rssi.ToString("F02");
                    }
                }
                else
                {
                    str += Delimiter;
                    str += Delimiter;
                }
            }

            if ((SelectionKey & SK_INDWIMAX) > 0)
            {
                if (delimiter)
                {
                    str += Delimiter;
                }
                else
                {
                    delimiter = true;
                }

                str += WiData.BSID.ToString();
                str += Delimiter;
                str += WiData.Cinr.ToString("F02");
                str += Delimiter;
                str += WiData.Rssi.ToString("F02");

                // NewMp is cleared once the profile is written. StoreWiMaxData checks this flag
                // when it judges the next record.
                if (((SelectionKey & SK_IND_MP) > 0) && (WiData.NewMp))
                {
                    WiData.NewMp = false;
                    double accumMag = 0.0, mpNorm = 0.0;
                    int len = 256;
                    for (int i = 0; i < len; i++)
                    {
                        accumMag = accumMag + WiData.Mp[i].MagSq;
                    }

                    for (int i = 0; i < len; i++)
                    {
                        // Each cell is one tap's share of the total power, as a percentage. The
                        // index is rotated by 256 * 30 / 100 = 76 (integer division), so cell 0
                        // shows tap 76 and cell 180 shows tap 0.
                        mpNorm = WiData.Mp[(i + (len * 30 / 100)) % len].MagSq * 100.0 / accumMag;
                        str += Delimiter;
                        str = str + mpNorm.ToString("F02");
                    }

                }

                if (((SelectionKey & SK_IND_SPEC) > 0) && (WiData.NewSpec))
                {
                    WiData.NewSpec = false;
                    for (int i = 0; i < 256; i++)
                    {
                        // A zero bin has no logarithm, so it is written as a fixed floor of
                        // -60.00.
                        if ((WiData.Spec[i]) == 0)
                        {
                            magNorm = -60.0;
                        }
                        else
                        {
                            // Each bin is given in dB relative to the total: a bin holding one
                            // hundredth of SpecTotal is written as -20.00.
                            magNorm = 10.0 * Math.Log10((double)WiData.Spec[i] / WiData.SpecTotal);
                        }
                        str += Delimiter;
                        str = str + magNorm.ToString("F02");
                    }
                }
            }


            return (str);
        }
    }
}
