/*
 * Decodes a binary TLV payload into preamble, multipath, spectrum and RSSI measurements.
 * WiMaxData.Load walks the payload and fills the preamble table Pa, the 114-entry preamble map,
 * the multipath and spectrum arrays, and TotalRssi. Each CINR and RSSI sample goes through an
 * Average, which keeps one smoothed value per frequency and preamble index in a PreambleBin. The
 * smoothing weight and the frequency are read from the static WiMax class on each call, so they
 * must be set before Load runs. PreAmble and WiMaxData derive a cell id and segment from each
 * preamble index with the same mapping.
 */
using System;
using System.Collections.Generic;

namespace RalraTor
{
    #region COMPLEX NUMBER

    public class Complex
    {
        public double re;
        public double im;

        public Complex(double real, double imaginary)
        {
            re = real;
            im = imaginary;
        }

        public double Mag
        {
            // The modulus, so 3 + 4i gives 5; MagSq skips the square root.
            get { return (Math.Sqrt(re * re + im * im)); }
        }

        public double MagSq
        {
            get { return (re * re + im * im); }
        }

        public double Arg
        {
            get { return (Math.Atan2(im, re)); } 
        }

        public static Complex operator +(Complex c1, Complex c2)
        {
            return (new Complex(c1.re + c2.re, c1.im + c2.im));
        }

        public static Complex operator *(Complex c1, Complex c2)
        {
            // (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for example (1+2i)(3+4i) = -5 + 10i.
            return (new Complex(c1.re * c2.re - c1.im * c2.im, c1.re * c2.im + c2.re * c1.im));
        }

        public override string ToString()
        {
            return (string.Format("{0} + {1}i", re, im));
        }
    }

    #endregion

    #region WIMAX

    public class PreambleBin
    {
        public double frequency;
        public int preamble;
        private double CurrentVal;
        /// <summary>
        /// Update reloads this from WiMax.AvgParm before every blend.
        /// </summary>
        private double alpha = 0.25;

        public PreambleBin(double frequency, int preamble, double val)
        {
            this.frequency = frequency;
            this.preamble = preamble;
            CurrentVal = val;
        }


        public double Update(double NewVal)
        {
            alpha = (double)WiMax.AvgParm / 100.0;
            // Exponential moving average: with AvgParm 25, a current -80 and a new -60 give
            // 0.75*-80 + 0.25*-60 = -75. AvgParm 100 follows each new value, and 0 keeps the first
            // value.
            CurrentVal = (1.0 - alpha) * CurrentVal + alpha * NewVal;

            return (CurrentVal);
        }
    }

    public class Average
    {
        List<PreambleBin> PreambleList = new List<PreambleBin>();

        public double Add(double frequency, int preamble, double val)
        {
            double avg = 0;

            // Linear search with exact double equality on frequency, so a frequency that differs
            // in its last bit starts a new bin; the list grows until Reset.
            PreambleBin pb = PreambleList.Find(delegate(PreambleBin p) { return p.frequency == frequency && p.preamble == preamble; });

            if (pb == null)
            {
                PreambleList.Add(new PreambleBin(frequency, preamble, val));
                // The first sample for a key is stored and returned unchanged.
                return (val);
            }

            avg = pb.Update(val);

            return (avg);
            
        }

        public void Reset()
        {
            PreambleList.Clear();
        }
    }

    public class PreAmble
    {
        public byte index;
        public UInt16 frequency_offset;
        public double cinr;
        public double rssi;
        public bool Updated;
        public UInt32 IdleCount;
        public int CellID;
        public int Segment;

        public PreAmble()
        {
            // Byte.MaxValue marks an unused slot; it maps to cell id 255 - 96 = 159 and segment
            // 159 % 3 = 0.
            index = Byte.MaxValue;
            CellID = GetCellID(index);
            Segment = GetSegment(index);
            frequency_offset = 0;
            cinr = 0;
            rssi = 0;
            Updated = false;
            IdleCount = 0;
        }

        public PreAmble(PreAmble pa)
        {
            index = pa.index;
            CellID = GetCellID(index);
            Segment = GetSegment(index);
            frequency_offset = pa.frequency_offset;
            cinr = pa.cinr;
            rssi = pa.rssi;
            Updated = pa.Updated;
            IdleCount = pa.IdleCount;
        }

        /// <summary>
        /// Indices below 96 split into three groups of 32, so index 70 gives cell 6, segment 2.
        /// From 96 up, the cell id is index - 96 and the segment is that id modulo 3, so 100 gives
        /// cell 4, segment 1.
        /// </summary>
        private int GetCellID(int index)
        {
            if (index < 96)
            {
                return (index % 32);
            }
            else
            {
                return (index - (96));
            }
        }

        private int GetSegment(int index)
        {
            if (index < 96)
            {
                return (index / 32);
            }
            else
            {
                return (GetCellID(index) % 3);
            }
        }
    }

    public class PreAmbleMap
    {
        public double[] map;

        public PreAmbleMap()
        {
            // One entry per preamble index 0 to 113, filled in order by the EID_PREAMBLE_MAP case
            // of Load.
            map = new double[114];
        }
    }

    public class WiMaxData
    {
        /// <summary>
        /// TLV type codes matched by the switch in Load; any other type is skipped using its
        /// length.
        /// </summary>
        public const UInt16 EID_PREAMBLE_DETECT     = 0x0001;
        public const UInt16 EID_MULTIPATH           = 0x0002;
        public const UInt16 EID_INDIVIDUAL_SPECTRUM = 0x0003;
        public const UInt16 EID_TOTAL_CINR_RSSI     = 0x0004;
        public const UInt16 EID_PREAMBLE_MAP        = 0x0005;
        public const UInt16 EID_TOTAL_RSSI          = 0x0006;
        public const UInt16 EID_PARAMETERS          = 0x0007;

        public const Int16 MAX_FFT_SIZE = 1024;
        public Boolean NewMp;
        public Boolean NewSpec;

        public Int32 SpecTotal;
        public Int32 TotalRssi;

        public UInt16 FFT_Size = (UInt16)MAX_FFT_SIZE;
        public Byte Bandwidth = 10;

        public UInt16 PaCount = 0;
        /// <summary>
        /// Slots are reused across Load calls: PaCount restarts at 0, and only the first PaCount
        /// entries hold data from the latest payload.
        /// </summary>
        public PreAmble[] Pa = new PreAmble[114];
        public PreAmbleMap PaMap = new PreAmbleMap();

        public Complex[] Mp = new Complex[MAX_FFT_SIZE];
        public Int16[] Spec = new Int16[MAX_FFT_SIZE];

        private Average CinrAvg = new Average();
        private Average RssiAvg = new Average();

        /// <summary>
        /// Copies only each preamble's index and frequency offset, the map and the multipath
        /// values. CINR, RSSI, FFT_Size and Bandwidth start from defaults, every spectrum value is
        /// set to -120, and the averaging history starts empty.
        /// </summary>
        public WiMaxData(WiMaxData wmd)
        {
            // Preambles.
            for (Int16 i = 0; i < 114; i++)
            {
                Pa[i] = new PreAmble();
                Pa[i].index = wmd.Pa[i].index;
                Pa[i].CellID = GetCellID(Pa[i].index);
                Pa[i].Segment = GetSegment(Pa[i].index);
                Pa[i].frequency_offset = wmd.Pa[i].frequency_offset;
            }

            // Preamble Map.
            for (Int16 i = 0; i < 114; i++)
            {
                PaMap.map[i] = wmd.PaMap.map[i];
            }

            // Multipath and Individual Spectrum
            for (int i = 0; i < MAX_FFT_SIZE; i++)
            {
                Mp[i] = new Complex(wmd.Mp[i].re, wmd.Mp[i].im);
                Spec[i] = -120;
            }

        }

        public WiMaxData()
        {

            for (Int16 i = 0; i < 114; i++)
            {
                Pa[i] = new PreAmble();
            }

            for (Int16 i = 0; i < 114; i++)
            {
                PaMap.map[i] = 0;
            }

            for (int i = 0; i < MAX_FFT_SIZE; i++)
            {
                Mp[i] = new Complex(0.0, 0.0);
            }

        }

        private int GetCellID(int index)
        {
            if (index < 96)
            {
                return (index % 32);
            }
            else
            {
                return (index - (96));
            }
        }

        private int GetSegment(int index)
        {
            if (index < 96)
            {
                return (index / 32);
            }
            else
            {
                return (GetCellID(index) % 3);
            }
        }

        public void Reset()
        {
            // Clears only the smoothing history; the decoded arrays keep their values.
            CinrAvg.Reset();
            RssiAvg.Reset();
        }

        /// <summary>
        /// The payload is a list of TLVs: a 2-byte type, a 2-byte length, then a value decoded by
        /// type; the next TLV starts where the length says. An index past the end of data or of an
        /// array is caught, and Load returns false.
        /// </summary>
        public Boolean Load(Byte[] data, UInt32 length)
        {
            UInt16 t = 0;
            PaCount = 0;
            Int32 j = 0;
            UInt16 i;
            Int16 is16;
            Boolean AllRssi;
            Int32 r;
            Int32 next;

            try
            {
                while ((length - j) > 1)
                {
                    // Get TLV type.
                    t = BitConverter.ToUInt16(data, j);
                    j += 2;

                    // Get TLV length.
                    next = j + 2 + BitConverter.ToUInt16(data, j);
                    j += 2;


                    if (j > (length - 1))
                    {
                        break;
                    }

                    switch (t)
                    {
                        case EID_PREAMBLE_DETECT:

                            // Each detect TLV fills the next slot, and PaCount advances only if
                            // the two offset bytes also fit before length.
                            Pa[PaCount].index = data[j];
                            Pa[PaCount].CellID = GetCellID(Pa[PaCount].index);
                            Pa[PaCount].Segment = GetSegment(Pa[PaCount].index);
                            j += 1;
                            if (j <= (length - 1))
                            {
                                Pa[PaCount].frequency_offset = BitConverter.ToUInt16(data, j);
                                PaCount += 1;
                                j += 2;
                            }

                            break;

                        case EID_MULTIPATH:
                            NewMp = true;

                            // Reads FFT_Size / 3 complex pairs, 341 for the default 1024, stopping
                            // early at the end of the payload.
                            for (i = 0; i < (FFT_Size / 3); i++)
                            {
                                Mp[i].re = BitConverter.ToInt16(data, j);
                                j += 2;

                                if (j > (length - 1) || (j >= length))
                                {
                                    break;
                                }

                                Mp[i].im = BitConverter.ToInt16(data, j);
                                j += 2;

                                if (j > (length - 1))
                                {
                                    break;
                                }
                            }
                            break;

                        case EID_INDIVIDUAL_SPECTRUM:
                            NewSpec = true;
                            SpecTotal = 0;
                            for (i = 0; i < FFT_Size; i++)
                            {
                                Spec[i] = BitConverter.ToInt16(data, j);
                                SpecTotal += Spec[i];
                                j += 2;

                                if (j > (length - 1))
                                {
                                    break;
                                }
                             }

                            break;

                        case EID_TOTAL_CINR_RSSI:
                            // Applies to the most recently detected preamble, so this TLV must
                            // follow an EID_PREAMBLE_DETECT; with PaCount 0 the index is -1. Raw
                            // values are sixteenths, so -1280 gives -80.0 before smoothing.
                            Pa[PaCount - 1].cinr = ((double)BitConverter.ToInt16(data, j)) / 16;
                            Pa[PaCount - 1].cinr = CinrAvg.Add(WiMax.WiMaxFrequency, Pa[PaCount - 1].index, Pa[PaCount - 1].cinr);
                            j += 2;
                            if (j <= (length - 1))
                            {
                                Pa[PaCount - 1].rssi = ((double)BitConverter.ToInt16(data, j)) / 16;
                                Pa[PaCount - 1].rssi = RssiAvg.Add(WiMax.WiMaxFrequency, Pa[PaCount - 1].index, Pa[PaCount - 1].rssi);
                                j += 2;

                                if (j > (length - 1))
                                {
                                    break;
                                }
                            }
                            break;

                        case EID_PREAMBLE_MAP:
                            for (is16 = 0; is16 < 114; is16++)
                            {
                                // Also in sixteenths, so raw 320 gives 20.0.
                                PaMap.map[is16] = ((double)BitConverter.ToInt16(data, j)) / 16;
                                j += 2;

                                if (j > (length - 1))
                                {
                                    break;
                                }
                            }
                            break;

                        case EID_TOTAL_RSSI:
                            // Integer division truncates toward zero, so raw -1288 gives -80
                            // rather than -80.5.
                            TotalRssi = BitConverter.ToInt16(data, j) / 16;
                            j += 2;
                            break;

                        case EID_PARAMETERS:
                            // A first byte of 1 selects 5 and any other value selects 10. The
                            // following FFT_Size sets how many multipath and spectrum values later
                            // TLVs read.
                            if (data[j] == 1)
                            {
                                Bandwidth = 5;
                            }
                            else
                            {
                                Bandwidth = 10;
                            }
                            j += 1;
                            if (j <= (length - 1))
                            {
                                FFT_Size = BitConverter.ToUInt16(data, j);
                                j += 2;
                            }

                            break;
                    }
                    j = next;
                }

                // True only if at least one preamble was detected and each one's RSSI is not
                // positive and lies within 12 of TotalRssi. With TotalRssi -80, a preamble at -70
                // passes and one at -95 fails.
                AllRssi = false;
                for (r = 0; r < PaCount; r++)
                {
                    if (Math.Abs(TotalRssi - Pa[r].rssi) > 12)
                    {
                        AllRssi = false;
                        break;
                    }

                    if (Pa[r].rssi > 0)
                    {
                        AllRssi = false;
                        break;
                    }

                    AllRssi = true;

                }

                return (AllRssi);
               
            }
            catch (Exception)
            {
                return(false);
            }

        }

    }

    #endregion

}
