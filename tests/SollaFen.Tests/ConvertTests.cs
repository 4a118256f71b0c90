/*
 * Builds binary input logs record by record through Logs, converts them with Process the way the
 * main form does, and checks the text rows, the static WiMax and Battery state those records
 * leave, the log framing and the sweep limits of SpectrumParms. Each Logs.Convert call writes a
 * temporary log, starts a Process, joins its worker thread and reads the output lines back. WiMax
 * state set by one test, such as UseBase or the merged bands, stays for later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RalraTor;
using Xunit;

namespace SollaFen.Tests
{
    /// <summary>
    /// Across these tests, frequencies in steps come out at 0.05 MHz per step: 52000 steps prints
    /// as 2600.0000 and 46000 as a band start of 2300 MHz.
    /// </summary>
    public class ConvertTests
    {
        static readonly byte METRIC = WiMax.UNITS_METRIC;

        // Band data record 7: two bands, 2300 to 2500 and 2500 to 2700 MHz, that merge into one.
        static readonly byte[] Bands = BandRecord(2, 11500, 12500, 12500, 13500);

        /// <summary>
        /// A WiMAX data record with no elements still ends a row, so the GPS tests get their rows
        /// with the three scan-detect cells left empty.
        /// </summary>
        static readonly byte[] NoBase = Logs.Record(WiMax.rspWiMaxData, w => { });

        // Binary GPS record 16: 45 S, 90 W, 100 m, 10 m/s, week 1000, 01:02:03, 3D lock.
        static readonly byte[] Gps = Logs.Record(WiMax.rspGPSData, w =>
        {
            w.Write(new byte[4]);
            w.Write((byte)1);
            w.Write(BigEndian(0x40000000));
            w.Write(BigEndian(0xC0000000));
            w.Write((byte)0);
            w.Write(BigEndian(25600));
            w.Write(new byte[5]);
            w.Write(new byte[] { 0, 0x0A, 0 });
            w.Write(new byte[3]);
            w.Write(new byte[] { 0x03, 0xE8 });
            // 3723000 milliseconds is 3600000 + 120000 + 3000, the 01:02:03 of the row.
            w.Write(BigEndian(3723000));
            w.Write(new byte[12]);
            w.Write(new byte[] { 0, 0x80 });
        });

        // A band count, then the start and stop of each band.
        static byte[] BandRecord(ushort count, params uint[] edges)
        {
            return Logs.Record(WiMax.rspGetBandData, w =>
            {
                // The count is written apart from the edges, so a record can claim more bands than
                // it holds.
                w.Write(count);
                foreach (uint e in edges)
                {
                    w.Write(e);
                }
            });
        }

        static byte[] BigEndian(uint value)
        {
            // On a little-endian host, reversing BitConverter's bytes puts the most significant
            // byte first, the order of the binary GPS fields.
            byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            return b;
        }

        [Fact]
        public void Header_PutsNamesAndUnitsRowsFirst()
        {
            string[] lines = Logs.Convert(WiMax.SK_HEADER | WiMax.SK_SPECTRUM, METRIC, Logs.Spectrum(-40, 160, -1000));

            Assert.Equal(3, lines.Length);
            Assert.Equal("\"Center Frequency\"\t\"Span\"\t\"Start Frequency\"\t\"Readings\"\t\"Step\"\tPower", lines[0]);
            Assert.Equal("(MHz)\t(MHz)\t(MHz)\t#\t(MHz)\t(dBm)", lines[1]);
            // StartBin 48000 is 2400 MHz and 1000 bins of 0.05 MHz span 50, so the centre is 2425;
            // the reading -1000 divided by 16 is -62.5, printed as -62.
            Assert.Equal("2425.0000\t50.0000\t2400.0000\t1\t0.0500\t-62", lines[2]);
        }

        [Fact]
        public void Spectrum_WritesRefLevelResBwAndOnePowerPerReading()
        {
            string[] lines = Logs.Convert(WiMax.SK_SPECTRUM | WiMax.SK_REFLEVEL | WiMax.SK_RESBW, METRIC,
                Logs.Spectrum(-40, 160, -1000, -800, -1600));

            // Res BW 160 prints as 500, and the three readings -1000, -800 and -1600 each divide
            // by 16.
            Assert.Equal(new[] { "-40\t500\t2425.0000\t50.0000\t2400.0000\t3\t0.0500\t-62\t-50\t-100" }, lines);

            // At stride 2 the 1000 bins span 100 MHz, centred on 2450.
            byte[] stride2 = Logs.Spectrum(-40, 160, -1000);
            // Byte 10 is the low byte of the stride, after the id byte, a zero byte and the two
            // four-byte counts.
            stride2[10] = 2;
            Assert.Equal(new[] { "2450.0000\t100.0000\t2400.0000\t1\t0.1000\t-62" }, Logs.Convert(WiMax.SK_SPECTRUM, METRIC, stride2));
        }

        [Fact]
        public void ScanDetect_WritesBaseFrequencyTotalRssiAndPlaceholders()
        {
            string[] lines = Logs.Convert(WiMax.SK_WIMAX_SCAN_DETECT | WiMax.SK_WIMAX_FREQUENCY |
                WiMax.SK_WIMAX_TOTALRSSI | WiMax.SK_PLACEHOLDER, METRIC,
                Logs.Base3, Logs.Frequency(52000), Logs.Base3, Logs.Frequency(53000), Logs.Frequency(54000));

            // The first row carries the frequency of an earlier run; 2650 MHz had no WiMAX record.
            Assert.Equal(3, lines.Length);
            // Row 0 comes from the first Base3, before Frequency(52000) sets 2600 MHz; the second
            // Base3 gives row 1.
            Assert.Equal("2600.0000\t-62\t3\t20.00\t-60.00", lines[1]);
            // 53000 steps, 2650 MHz, is followed by another frequency with no base between, so the
            // placeholder writes an empty row for it; the last frequency, 54000, writes none.
            Assert.Equal("2650.0000\t\t\t\t", lines[2]);
        }

        [Fact]
        public void ScanDetect_FailedDlfpCrcLeavesBaseCellsEmpty()
        {
            string[] lines = Logs.Convert(WiMax.SK_WIMAX_SCAN_DETECT | WiMax.SK_WIMAX_TOTALRSSI, METRIC,
                Logs.Record(WiMax.rspWiMaxDData, w => Logs.Base(w, 0x30, 0xB2)));

            // With the CRC failing, even the CINR, RSSI and total RSSI cells stay empty, not just
            // the base ID.
            Assert.Equal(new[] { "\t\t\t" }, lines);
        }

        [Fact]
        public void IndividualBase_FollowsChosenBaseInEachMode()
        {
            // UseBase is static and stays 3 for the tests after this one; the record from base 5
            // writes no row.
            WiMax.UseBase = 3;
            byte[] base5 = Logs.Record(WiMax.rspWiMaxData, w => Logs.Base(w, 0x50, 0xD4));
            Assert.Equal(new[] { "3\t20.00\t-60.00" },
                Logs.Convert(WiMax.SK_INDWIMAX | WiMax.SK_RSSI_ONLY, METRIC, base5, Logs.Base3));

            // Multipath: bin 0 holds all the power, and the columns start at bin 76.
            string[] mp = Logs.Convert(WiMax.SK_INDWIMAX | WiMax.SK_IND_MP, METRIC, Logs.Record(WiMax.rspWiMaxData, w =>
            {
                Logs.Base(w, 0x30, 0xB1);
                Logs.Element(w, WiMaxData.EID_MULTIPATH);
                w.Write((short)3);
                w.Write((short)4);
                w.Write(new byte[255 * 4]);
            }))[0].Split('\t');
            Assert.Equal(3 + 256, mp.Length);
            // The pair 3, 4 is the only nonzero bin among 256 four-byte bins; with columns
            // starting at bin 76, bin 0 lands in column 256 - 76 = 180.
            Assert.Equal("100.00", mp[3 + 180]);
            Assert.Equal(255, mp.Count(c => c == "0.00"));

            // Spectrum: each bin against the total in dB, an empty bin as -60.
            string[] spec = Logs.Convert(WiMax.SK_INDWIMAX | WiMax.SK_IND_SPEC, METRIC, Logs.Record(WiMax.rspWiMaxData, w =>
            {
                Logs.Base(w, 0x30, 0xB1);
                Logs.Element(w, WiMaxData.EID_INDIVIDUAL_SPECTRUM);
                w.Write((short)10);
                w.Write((short)90);
                w.Write(new byte[254 * 2]);
            }))[0].Split('\t');
            // The total is 10 + 90 = 100, so 10·log10(10/100) is -10.00 and 10·log10(90/100) is
            // -0.46.
            Assert.Equal(new[] { "3", "20.00", "-60.00", "-10.00", "-0.46", "-60.00" }, spec.Take(6));
            Assert.Equal(3 + 256, spec.Length);
        }

        [Fact]
        public void Gps_BinaryAndTextRecordsFillTheGpsColumns()
        {
            byte[] gga = Logs.Record(WiMax.rspNewGPSData,
                w => w.Write(Encoding.ASCII.GetBytes("$GPGGA,123456,4807.038,S,01131.000,W,1,08,0.9,545.4,M,46.9,M,,")));

            string[] lines = Logs.Convert(WiMax.SK_GPSDATE | WiMax.SK_GPSTIME | WiMax.SK_LATITUDE | WiMax.SK_LONGITUDE |
                WiMax.SK_GPS_STATUS | WiMax.SK_GPS_SPEED | WiMax.SK_GPS_ALTITUDE | WiMax.SK_WIMAX_SCAN_DETECT, METRIC,
                Gps, NoBase, gga, NoBase);

            // The text record gives 48 + 7.038/60 = 48.117300 and 11 + 31/60 = 11.516667, negative
            // for S and W, and 123456 as 12:34:56; date, status and speed carry over from the
            // binary record.
            Assert.Equal(new[] {
                "10/21/2018\t01:02:03\t-45.000000\t-90.000000\t3D Lock\t36.00\t100.00\t\t\t",
                "10/21/2018\t12:34:56\t-48.117300\t-11.516667\t3D Lock\t36.00\t545.40\t\t\t" }, lines);
        }

        [Theory]
        [InlineData(2, "(km/h)\t(meters)\t#", "36.00\t100.00\t\t\t")]
        [InlineData(1, "(MPH)\t(feet)\t#", "22.37\t328.08\t\t\t")]
        public void Units_ChooseTheUnitsRowAndTheValues(byte units, string unitsRow, string row)
        {
            string[] lines = Logs.Convert(WiMax.SK_HEADER | WiMax.SK_GPS_SPEED | WiMax.SK_GPS_ALTITUDE |
                WiMax.SK_WIMAX_SCAN_DETECT, units, Gps, NoBase);

            Assert.StartsWith(unitsRow, lines[1]);
            Assert.Equal(row, lines[2]);
        }

        [Fact]
        public void StateRecords_AreKeptForLaterRows()
        {
            // Key 0 selects no columns, so the records here only change static state.
            Logs.Convert(0, METRIC,
                Logs.Record(WiMax.rspGetFirmwareVersion, w => w.Write(Encoding.ASCII.GetBytes("FW 2.1"))),
                Logs.Record(WiMax.rspGetSerialNumber, w => w.Write(Encoding.ASCII.GetBytes("SN1234"))),
                Logs.Record(WiMax.rspSetMode, w => w.Write(WiMax.WIMAX_MODE)),
                Logs.Record(WiMax.rspSetFrequency, w => w.Write(12060u)),
                Bands,
                Logs.Record(WiMax.rspSetGPSPower, w => w.Write((byte)0)),
                Logs.Record(WiMax.rspGetBatteryLevel, w =>
                {
                    w.Write((byte)0x04);
                    w.Write((ushort)150);
                    w.Write((ushort)3700);
                    w.Write((ushort)512);
                }));

            Assert.Equal("FW 2.1", WiMax.FirmwareVersion);
            Assert.Equal("SN1234", WiMax.SerialNumber);
            Assert.Equal(WiMax.WIMAX_MODE, WiMax.CurrentMode);
            Assert.Equal(1, WiMax.CurrentChannel);
            Assert.Equal(1, WiMax.Rf.CBands);
            // 2300 to 2500 and 2500 to 2700 MHz touch, so they merge into one band of 46000 to
            // 54000 steps.
            Assert.Equal(46000u, WiMax.Rf.CBand[0].Start);
            Assert.Equal(54000u, WiMax.Rf.CBand[0].Stop);
            Assert.Same(WiMax.Rf, WiMax.SpecParms.Rf);
            Assert.True(WiMax.GPSError);
            // The record's 150 reads back as a percent of 100.
            Assert.Equal(100, Battery.Percent);
            Assert.True(Battery.ExtPower);
            Assert.Equal(7750, Battery.SupplyVoltage);
        }

        [Fact]
        public void BandData_KeepsWhatTheRecordHoldsAndTheRunGoesOn()
        {
            // No bands, then a record that names three bands but holds two.
            byte[] spectrum = Logs.Spectrum(-40, 160, -1000);
            string[] lines = Logs.Convert(WiMax.SK_SPECTRUM, METRIC,
                BandRecord(0), spectrum, BandRecord(3, 11500, 12500, 13000, 13500), spectrum);

            // Neither the band record with no bands nor the one that falls short stops the run:
            // both spectra still write a row.
            Assert.Equal(2, lines.Length);
            // 11500 to 12500 and 13000 to 13500 leave a gap, so the two bands stay apart.
            Assert.Equal(2, WiMax.Rf.CBands);

            // Ten bands apart from each other take all ten merged slots; the last is 2660 to 2680.
            Logs.Convert(0, METRIC, BandRecord(10, Enumerable.Range(0, 10)
                .SelectMany(k => new[] { 11500u + 200u * (uint)k, 11600u + 200u * (uint)k }).ToArray()));
            // Band k runs from 2300 + 40k to 2320 + 40k MHz, so k = 9 gives 2660 to 2680, and gaps
            // keep all ten apart.
            Assert.Equal(10, WiMax.Rf.CBands);
            Assert.True(WiMax.Rf.InBand(2670.0));
        }

        [Fact]
        public void SingleIndex_MovesWiMaxFrequencyToTheListsFirstEntry()
        {
            string[] lines = Logs.Convert(WiMax.SK_WIMAX_SCAN_DETECT | WiMax.SK_WIMAX_FREQUENCY, METRIC,
                Logs.FrequencyList(52000, 53000), Logs.Frequency(49000),
                Logs.Record(WiMax.rspSetSingleIndex, w => w.Write((byte)7)), Logs.Base3);

            // Frequency(49000) set 2450 MHz, but the single-index record moves the frequency to
            // 2600, the list's first entry, and its byte becomes CurrentPreamble.
            Assert.Equal(new[] { "2600.0000\t3\t20.00\t-60.00" }, lines);
            Assert.Equal(7, WiMax.CurrentPreamble);
        }

        [Fact]
        public void FrequencyList_LongerThan50IsIgnored()
        {
            uint[] tooLong = Enumerable.Repeat(52000u, 51).ToArray();
            string[] lines = Logs.Convert(WiMax.SK_WIMAX_SCAN_DETECT | WiMax.SK_WIMAX_FREQUENCY, METRIC,
                Logs.FrequencyList(54000), Logs.FrequencyList(tooLong),
                Logs.Record(WiMax.rspSetSingleIndex, w => w.Write((byte)0)), Logs.Base3);

            // The list of 51 is dropped, so the earlier one-entry list stays and index 0 gives
            // 54000 steps, 2700 MHz.
            Assert.Equal(new[] { "2700.0000\t3\t20.00\t-60.00" }, lines);
            Assert.Equal(1, WiMax.FrequencyListLength);
        }

        [Fact]
        public void Log_FramesHeaderAndRecords()
        {
            // Loading Bands first puts one merged band in WiMax.Rf, which the new log's header
            // then carries.
            Logs.Convert(0, METRIC, Bands);
            string path = Logs.Write(Logs.Frequency(52000));
            // Close lets the file go, so it opens unshared.
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            byte[] b = File.ReadAllBytes(path);

            // Header record: id 0, length 31 + 8 per merged band, tag, version, band count, bands.
            Assert.Equal(0, b[0]);
            Assert.Equal(39, BitConverter.ToUInt16(b, 1));
            Assert.Equal("BVSYF ", Encoding.ASCII.GetString(b, 3, 6));
            Assert.Equal(1, b[9]);
            Assert.Equal(1, BitConverter.ToUInt16(b, 3 + 29));
            Assert.Equal(46000u, BitConverter.ToUInt32(b, 3 + 31));
            Assert.Equal(54000u, BitConverter.ToUInt32(b, 3 + 35));
            // The record is framed as id byte 33, a two-byte length of 4, then 52000
            // little-endian: 0xCB20 is 203·256 + 32.
            Assert.Equal(new byte[] { 33, 4, 0, 0x20, 0xCB, 0, 0 }, b.Skip(3 + 39));
        }

        [Fact]
        public void SpectrumParms_KeepsTheSweepInsideTheBands()
        {
            Logs.Convert(0, METRIC, Bands);
            SpectrumParms sp = WiMax.SpecParms;

            // Centring on 2450 MHz gives 2000 bins, 100 MHz, starting at 2400 MHz, step 48000.
            sp.SetCenterFrequency(2450);
            Assert.Equal(48000u, sp.StartBin);
            Assert.Equal(2000u, sp.NumberOfBins);
            Assert.Equal(0, sp.Validate());

            // A start of 2200 and a stop of 2800 MHz are pulled in to the band edges 46000 and
            // 54000, and a 1000 MHz span is cut to the 8000 bins between them.
            sp.SetStart(2200);
            Assert.Equal(46000u, sp.StartBin);
            sp.SetStop(2800);
            Assert.Equal(54000u, sp.StartBin + sp.NumberOfBins);
            sp.SetSpan(1000);
            Assert.Equal(8000u, sp.NumberOfBins);
            Assert.Equal(0, sp.Validate());

            sp.SetTriggerOn();
            sp.SetResBW(300);
            sp.SetRefLvl(-50);
            byte[] packet = new byte[21];
            Assert.Equal(21, sp.CreatePacket(ref packet, 0));
            Assert.Equal(0x000F, BitConverter.ToUInt16(packet, 0));
            Assert.Equal(-50, BitConverter.ToInt16(packet, 6));
            Assert.Equal(46000u, BitConverter.ToUInt32(packet, 9));
            Assert.Equal(8000u, BitConverter.ToUInt32(packet, 13));
            Assert.Equal(267, BitConverter.ToUInt16(packet, 19));

            sp.StartBin = 40000;
            // Step 40000 is 2000 MHz, below the band, so Validate returns -1.
            Assert.Equal(-1, sp.Validate());

            // At stride 2 the bins count strides; 2300.35 MHz is 46007 steps.
            sp.Stride = 2;
            sp.SetCenterFrequency(2450);
            sp.SetSpan(100);
            Assert.Equal(48000u, sp.StartBin);
            Assert.Equal(1000u, sp.NumberOfBins);
            sp.SetStop(2600);
            Assert.Equal(2000u, sp.NumberOfBins);
            // 2300.35 / 0.05 = 46007 steps; up to the stop at 52000 that is 5993 steps, which at
            // stride 2 is 2996 bins.
            sp.SetStart(2300.35);
            Assert.Equal(46007u, sp.StartBin);
            Assert.Equal(2996u, sp.NumberOfBins);
            Assert.Equal(0, sp.Validate());
        }

        [Fact]
        public void Cancel_EndsTheRunAsAbend()
        {
            string output = Path.GetTempFileName();
            Process p = new Process(Logs.Write(Logs.Base3), output);
            p.SelectionKey = WiMax.SK_WIMAX_SCAN_DETECT;
            // Cancelled before the worker reads a record, so no run is fast enough to finish.
            p.Cancel();
            p.Start();
            Logs.Wait(p);

            // Cancelling first still lets the run end: it completes as an abend with 0 percent and
            // an empty output file.
            Assert.True(p.Complete());
            Assert.True(p.Abend());
            Assert.Equal(0, p.GetPercentComplete());
            Assert.Empty(File.ReadAllLines(output));
        }
    }
}
