using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RalraTor;
using Xunit;

// WiMax keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SollaFen.Tests
{
    /// <summary>
    /// Writes input logs with the program's Log and converts them with Process as frmMain does.
    /// </summary>
    static class Logs
    {
        /// <summary>
        /// One record: its id byte, then the payload that the writer gives.
        /// </summary>
        public static byte[] Record(int id, Action<BinaryWriter> payload)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)id);
            payload(w);
            return ms.ToArray();
        }

        public static string Write(params byte[][] records)
        {
            string path = Path.GetTempFileName();
            Log log = new Log();
            log.Open(path);
            foreach (byte[] r in records)
            {
                log.Write(r[0], r.Skip(1).ToArray(), (uint)(r.Length - 1));
            }
            log.Close();
            return path;
        }

        public static string[] Convert(ulong key, byte units, params byte[][] records)
        {
            string output = Path.GetTempFileName();
            Process p = new Process(Write(records), output);
            p.SelectionKey = key;
            p.Units = units;
            p.Start();
            Wait(p);
            return File.ReadAllLines(output);
        }

        /// <summary>
        /// Joins the worker thread, which ends once the output is closed.
        /// </summary>
        public static void Wait(Process p)
        {
            ((Thread)typeof(Process).GetField("t", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p)).Join();
        }

        /// <summary>
        /// Spectrum record 19: StartBin 48000, 1000 bins at stride 1, FirstBin 48000.
        /// </summary>
        public static byte[] Spectrum(short refLevel, ushort resBW, params short[] raw)
        {
            return Record(WiMax.rspSpectrumData, w =>
            {
                w.Write((byte)0);
                w.Write(48000u);
                w.Write(1000u);
                w.Write((ushort)1);
                w.Write(resBW);
                w.Write((short)-80);
                w.Write((ushort)0);
                w.Write(refLevel);
                w.Write((ushort)0);
                w.Write(48000u);
                w.Write((ushort)raw.Length);
                foreach (short s in raw)
                {
                    w.Write(s);
                }
            });
        }

        /// <summary>
        /// An element header: element ID, then an ESID that Load skips.
        /// </summary>
        public static void Element(BinaryWriter w, ushort eid)
        {
            w.Write(eid);
            w.Write((ushort)0);
        }

        /// <summary>
        /// CINR 20.00, RSSI -60.00 and total RSSI -62, then a DLFP element whose first byte holds
        /// the base ID and whose eleventh byte is the CRC-8 of the ten before it.
        /// </summary>
        public static void Base(BinaryWriter w, byte first, byte crc)
        {
            Element(w, WiMaxData.EID_TOTAL_CINR_RSSI);
            w.Write((short)320);
            w.Write((short)-960);
            Element(w, WiMaxData.EID_TOTAL_RSSI);
            w.Write((short)-1000);
            Element(w, WiMaxData.EID_DLFP);
            w.Write(first);
            w.Write(new byte[9]);
            w.Write(crc);
            w.Write((byte)0);
        }

        // Base ID 3 with its CRC; 0xB2 fails the check.
        public static readonly byte[] Base3 = Record(WiMax.rspWiMaxData, w => Base(w, 0x30, 0xB1));

        public static byte[] Frequency(uint steps)
        {
            return Record(WiMax.rspFrequencyChanged, w => w.Write(steps));
        }

        public static byte[] FrequencyList(params uint[] steps)
        {
            return Record(WiMax.rspSetWiFrequency, w =>
            {
                w.Write((byte)steps.Length);
                foreach (uint s in steps)
                {
                    w.Write(s);
                }
            });
        }
    }
}
