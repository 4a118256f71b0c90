/*
 * Holds the state of one spectrum sweep, decoded from binary packets. Load reads a fixed header
 * and then Length signed 16-bit readings into the rssi buffer. It tracks the strongest reading
 * across the packets of a sweep, derives the center and span from the header, and sets
 * RangeChanged when the scanned range differs from the previous packet. Center, Span and
 * RangeChanged reflect only the latest successful Load.
 */
using System;
using RalraTor;

namespace SollaFen
{
    public class SpectrumData
    {
        /// <summary>
        /// These flag bits are tested together in Load, and either one being set makes TriggerData
        /// true.
        /// </summary>
        public const ushort FLAG_TRIGGER_DELAYED = 1;
        public const ushort FLAG_TRIGGER_TIMEOUT = 2;

        /// <summary>
        /// This is static and shared by all instances. It sizes rssi when an instance is built, so
        /// changing it later does not resize existing buffers. GetSize reports it.
        /// </summary>
        public static int size = 20000;
        
        public uint StartBin = 48000;
        public uint TotalBins = 1000;
        public ushort Stride = 1;
        public ushort ResBW = 16000;
        public short TriggerPower = -80;

        public byte RangeIndex;
        public ushort TriggerDelay;

        public short RefLevel = -40;
        public ushort Flags;
        public uint FirstBin = 48000;
        public ushort Length = 200;
        public short[] rssi = new short[size];

        public RF Radio = new RF();
        /// <summary>
        /// PeakFrequency and PeakRSSI form a running peak. Load resets it only when a packet begins
        /// at StartBin, so it accumulates across all packets of one sweep.
        /// </summary>
        public double PeakFrequency = 2222;
        public int PeakRSSI = -22;

        public bool RangeChanged = false;

        /// <summary>
        /// These are snapshots of the range fields, taken at the start of Load so that RangeChanged
        /// can compare against the previous packet.
        /// </summary>
        uint OldStartBin;
        uint OldTotalBins;
        ushort OldStride;

        
        public bool TriggerData = false;

        double CenterF;
        double SpanF;


        public double Center()
        {
            return CenterF;
        }

        public double Span()
        {
            return SpanF;
        }

        /// <summary>
        /// This assigns the source's array reference, so both instances read and write the same
        /// rssi buffer. Every other field keeps its initializer value.
        /// </summary>
        public SpectrumData(SpectrumData sd)
        {
            rssi = sd.rssi;
        }

        public SpectrumData()
        {
            // Every slot starts at -120, so bins not yet loaded hold that value.
            for (int c = 0; c < size; c++)
            {
                rssi[c] = -120;
            }
        }

        /// <summary>
        /// The header is a 1-byte RangeIndex, then StartBin and TotalBins at 4 bytes each, six
        /// 2-byte fields, FirstBin (4) and Length (2), so readings begin at offset 27. Any
        /// exception, such as a buffer shorter than 27 + 2 * Length bytes, is swallowed. Fields
        /// assigned before it keep their new values, and RangeChanged is left unchanged.
        /// </summary>
        public void Load(byte[] data, uint length)
        {
            try
            {
                OldStartBin = StartBin;
                OldTotalBins = TotalBins;
                OldStride = Stride;

                int pos = 0;
                RangeIndex = data[pos];
                pos++;

                StartBin = BitConverter.ToUInt32(data, pos);
                pos += 4;

                TotalBins = BitConverter.ToUInt32(data, pos);
                pos += 4;

                Stride = BitConverter.ToUInt16(data, pos);
                pos += 2;

                ResBW = BitConverter.ToUInt16(data, pos);
                pos += 2;

                TriggerPower = BitConverter.ToInt16(data, pos);
                pos += 2;

                TriggerDelay = BitConverter.ToUInt16(data, pos);
                pos += 2;

                RefLevel = BitConverter.ToInt16(data, pos);
                pos += 2;

                Flags = BitConverter.ToUInt16(data, pos);
                pos += 2;

                FirstBin = BitConverter.ToUInt32(data, pos);
                pos += 4;

                Length = BitConverter.ToUInt16(data, pos);
                pos += 2;

                if ((Flags & (FLAG_TRIGGER_DELAYED | FLAG_TRIGGER_TIMEOUT)) != 0)
                {
                    TriggerData = true;
                }
                else
                {
                    TriggerData = false;
                }

                // A packet starting at StartBin begins a new sweep, so the peak is reset to -150,
                // a value any reading will beat.
                if (FirstBin == StartBin)
                {
                    PeakFrequency = 0;
                    PeakRSSI = -150;
                }

                for (uint c = 0; c < Length; c++)
                {
                    // Raw values are divided by 16, truncating toward zero: -1928 becomes -120,
                    // not -121.
                    rssi[c] = BitConverter.ToInt16(data, pos);
                    rssi[c] /= 16;

                        // The frequency uses bin FirstBin + c - 1 scaled by 0.05. With FirstBin
                        // 48000, the first reading maps to 47999 * 0.05 = 2399.95.
                        if (rssi[c] > PeakRSSI)
                        {
                            PeakRSSI = rssi[c];
                            PeakFrequency = (FirstBin + c - 1) * .05;
                        }

                    pos += 2;
                }

                // With StartBin 48000 and TotalBins 1000, the center is 48500 * 0.05 = 2425.
                // TotalBins / 2 uses integer division, and Stride scales both: at stride 2 the
                // center is 49000 * 0.05 = 2450 and the span 1000 * 2 * 0.05 = 100.
                CenterF = (StartBin + (TotalBins / 2) * Stride) * .05;
                SpanF = (TotalBins * Stride) * .05;

                // RangeChanged is true when any of StartBin, TotalBins or Stride differs from its
                // value before this call.
                if (OldStartBin != StartBin)
                {
                    RangeChanged = true;
                }
                else if (OldTotalBins != TotalBins)
                {
                    RangeChanged = true;
                }
                else if (OldStride != Stride)
                {
                    RangeChanged = true;
                }
                else
                {
                    RangeChanged = false;
                }
            }
            catch
            {
            }
        }

        public int GetSize()
        {
            return size;
        }

        /// <summary>
        /// Maps five recognized ResBW codes to another value; for example, 267 returns 300. Any
        /// other code, including the field's initial 16000, returns 0.
        /// </summary>
        public ushort GetResBW()
        {
            switch (ResBW)
            {
                case 80:
                    return 1000;

                case 160:
                    return 500;

                case 267:
                    return 300;

                case 800:
                    return 100;

                case 1600:
                    return 50;

                default:
                    return 0;
            }
        }
    }
}
