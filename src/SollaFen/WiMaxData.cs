/*
 * Decodes packets made of tagged elements into the latest WiMAX measurements: a multipath array, a
 * spectrum, CINR and RSSI, total RSSI, bandwidth and BSID. Load frames each element as a 2-byte
 * id, 2 skipped bytes and an id-specific payload. It verifies DLFP elements with CheckSum before
 * taking BSID from them. DebugLoad uses the same framing but follows FFT_Size for its array loops
 * and reads FFT_Size from a parameters element. Callers read the public fields and the NewMp,
 * NewSpec and PaCount markers after a load.
 */
using System;
using System.Linq;
using RalraTor;

namespace SollaFen
{
    public class WiMaxData
    {
        public const ushort EID_PREAMBLE_DETECT = 1;
        public const ushort EID_MULTIPATH = 2;
        public const ushort EID_INDIVIDUAL_SPECTRUM = 3;
        public const ushort EID_TOTAL_CINR_RSSI = 4;
        public const ushort EID_PREAMBLE_MAP = 5;
        public const ushort EID_TOTAL_RSSI = 6;
        public const ushort EID_PARAMETERS = 7;
        public const ushort EID_D_PARAMETERS = 8;
        public const ushort EID_DLFP = 9;
        /// <summary>
        /// This bounds the Mp and Spec arrays. Load reads at most a quarter of it (256 entries) per
        /// element, while DebugLoad reads up to FFT_Size entries.
        /// </summary>
        public const short MAX_FFT_SIZE = 1024;

        public Complex[] Mp = new Complex[MAX_FFT_SIZE];
        public short[] Spec = new short[MAX_FFT_SIZE]; 
        /// <summary>
        /// FFT_Size is changed only by an EID_PARAMETERS element in DebugLoad. It bounds
        /// DebugLoad's multipath and spectrum loops.
        /// </summary>
        public ushort FFT_Size = 1024;
        public ushort BSID = 6;

        /// <summary>
        /// The loaders set these when a multipath or spectrum element was parsed. Load clears them
        /// at the start; DebugLoad does not.
        /// </summary>
        public bool NewMp = false;
        public bool NewSpec = false;
        public double Cinr = -20.0;
        public double Rssi = -120.0;
        public int SpecTotal;
        public ushort Bandwidth = 0;
        public int TotalRssi = 0;
        /// <summary>
        /// PaCount is 1 after the latest Load parsed a DLFP element that passed CheckSum, and 0
        /// otherwise.
        /// </summary>
        public ushort PaCount = 0;

        /// <summary>
        /// Copies BSID and rebuilds each Mp entry from the source's re and im. Spec is filled with
        /// -120 instead of being copied, and the other fields keep their initializer values.
        /// </summary>
        public WiMaxData(WiMaxData wmd)
        {
            BSID = wmd.BSID;

            for (int pos = 0; pos < MAX_FFT_SIZE; pos++)
            {
                Mp[pos] = new Complex(wmd.Mp[pos].re, wmd.Mp[pos].im);
                Spec[pos] = -120;
            }
        }

        /// <summary>
        /// Every Mp slot gets an entry so the loaders can assign re and im in place. Spec keeps the
        /// array default of zero.
        /// </summary>
        public WiMaxData()
        {
            for (int pos = 0; pos < MAX_FFT_SIZE; pos++)
            {
                Mp[pos] = new Complex(0, 0);
            }
        }

        public void ClearPa()
        {
            PaCount = 0;
        }

        /// <summary>
        /// Ids with no case here consume no payload, so the bytes after their 4-byte header are
        /// read as the next element's header. A premature end breaks out of the current element.
        /// Any exception is swallowed, leaving fields decoded so far in place.
        /// </summary>
        public void Load(byte[] data, uint length)
        {
            ushort val = 0;     
            PaCount = 0;

            NewMp = false;
            NewSpec = false;
            
            try
            {
                int pos = 0;

                while ((length - (ulong)pos) > 0)
                {
                    val = BitConverter.ToUInt16(data, pos);
                    pos += 2;

                    //Skipping ESID
                    pos += 2;

                    //We have a premature packet
                    if (pos > length - 1)
                    {
                        break;
                    }
                    switch (val)
                    {

                        case EID_MULTIPATH:

                            NewMp = true;
                                // Reads up to 256 pairs of signed 16-bit re and im values, 4 bytes
                                // per pair. Entries after the last one read keep their earlier
                                // values.
                                for (ushort i = 0; i < MAX_FFT_SIZE / 4; i++)
                                {                            
                                    Mp[i].re = BitConverter.ToInt16(data, pos);
                                    pos += 2;

                                    if ((pos > length - 1) || pos >= length)
                                    {
                                        break;
                                    }
                                    Mp[i].im = BitConverter.ToInt16(data, pos);
                                    pos += 2;

                                    //We have a premature packet
                                    if (pos > length - 1)
                                    {
                                        break;
                                    }
                                }

                            break;

                        case EID_INDIVIDUAL_SPECTRUM:

                            NewSpec = true;
                            // SpecTotal sums only the values read by this element, up to 256 of
                            // them.
                            SpecTotal = 0;
                            for (ushort i = 0; i < MAX_FFT_SIZE / 4; i++)
                            {
                                Spec[i] = BitConverter.ToInt16(data, pos);
                                SpecTotal += Spec[i];
                                pos += 2;

                                //We have a premature packet
                                if (pos > length - 1)
                                {
                                    break;
                                }
                            }
                            
                            break;

                        case EID_TOTAL_CINR_RSSI:
                            // Both values are divided by 16.0, so a raw 160 gives 10.0. Rssi is
                            // read only if at least one byte remains after Cinr.
                            Cinr = (BitConverter.ToInt16(data, pos)) / 16.0;
                            pos += 2;

                            if (pos <= length - 1)
                            { 
                                Rssi = (BitConverter.ToInt16(data, pos)) / 16.0;
                                pos += 2;

                                //We have a premature packet
                                if (pos > length - 1)
                                {
                                    break;
                                }
                            }                            
                            
                            break;

                        case EID_TOTAL_RSSI:

                            // Integer division truncates toward zero, so a raw -1928 gives -120.
                            TotalRssi = BitConverter.ToInt16(data, pos) / 16;
                            pos += 2;

                            break;

                        case EID_D_PARAMETERS:
                            
                            // Stored as the raw 16-bit value, unlike DebugLoad, which maps a
                            // parameter byte to 5 or 10.
                            Bandwidth = BitConverter.ToUInt16(data, pos);
                            pos += 2;

                            //We have a premature packet
                            if (pos > length - 1)
                            {
                                break;
                            }
                            
                            break;

                        case EID_DLFP:

                            // A failed check ends the whole Load and skips any elements after this
                            // one. NewMp, NewSpec and values already decoded stay as set.
                            if (!CheckSum(data, pos, 11))
                            {
                                return;
                            }

                            PaCount = 1;
                            // BSID is the high nibble of the first payload byte: 0xA3 masks to
                            // 0xA0 and divides to 10, already within the 0 to 15 clamp.
                            BSID = (ushort)(data[pos] & 0xF0);
                            BSID /= 16;
                            BSID = (ushort)Math.Max(Math.Min((int)BSID, 15), 0);

                            // Advances past 12 payload bytes, one more than the 11 bytes checked.
                            pos += 12;
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs a bitwise CRC-8 with polynomial 0x07 over len bytes, most significant bit first.
        /// Each data bit is shifted into result, and when the bit shifted out is 1 the polynomial
        /// is XORed in. Bytes that end with their own CRC leave 0, which returns true. For the
        /// single byte 0x80, the 1 bit reaches the top after eight shifts without being shifted
        /// out, so result is 0x80 and the check fails.
        /// </summary>
        private bool CheckSum(byte[] data, int startpos, int len)
        {
            byte polynomial = 7;         //X8 + X2 + X + 1   
            byte result = 0;
            int pos = startpos;
            byte cur_bit;

            byte poly_bit;

            for (int x = 0; x < len; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    // Math.Pow(2, 7 - y) builds the masks 0x80 down to 0x01, one per bit.
                    if ((data[pos] & (byte)(Math.Pow(2, 7 - y))) > 0)
                        {
                            cur_bit = 1;
                    }
                    else
                        {
                            cur_bit = 0;
                    }

                    poly_bit = (byte)( result & 0x80);    //Leftmost bit

                    result = (byte)(result * 2 + cur_bit);

                    if (poly_bit > 0)
                    {
                        result ^= polynomial;
                    }
                }
                pos++;
            }

            if (result == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same element framing as Load, but NewMp and NewSpec are not cleared first.
        /// EID_PARAMETERS is handled here. DLFP and D_PARAMETERS have no case, so their payload
        /// bytes are read as the next header.
        /// </summary>
        public void DebugLoad(byte[] data, uint length)
        {
            ushort val = 0;
            PaCount = 0;

            try
            {
                int pos = 0;

                while ((length - (ulong)pos) > 0)
                {
                    val = BitConverter.ToUInt16(data, pos);
                    pos += 2;

                    //Skipping ESID
                    pos += 2;

                    //We have a premature packet
                    if (pos > length - 1)
                    {
                        break;
                    }
                    ushort i;

                    switch (val)
                    {

                        case EID_MULTIPATH:

                            NewMp = true;
                            // Unlike Load, the pair count follows FFT_Size, so a value set by an
                            // earlier EID_PARAMETERS element changes how many bytes this element
                            // consumes.
                            for (i = 0; i < FFT_Size; i++)
                            {
                                Mp[i].re = BitConverter.ToInt16(data, pos);
                                pos += 2;

                                if ((pos > length - 1) || pos >= length)
                                {
                                    break;
                                }
                                Mp[i].im = BitConverter.ToInt16(data, pos);
                                pos += 2;

                                //We have a premature packet
                                if (pos > length - 1)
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
                                Spec[i] = BitConverter.ToInt16(data, pos);
                                SpecTotal += Spec[i];
                                pos += 2;

                                //We have a premature packet
                                if (pos > length - 1)
                                {
                                    break;
                                }
                            }

                            break;

                        case EID_TOTAL_CINR_RSSI:
                            Cinr = (BitConverter.ToInt16(data, pos)) / 16.0;
                            pos += 2;

                            if (pos <= length - 1)
                            {
                                Rssi = (BitConverter.ToInt16(data, pos)) / 16.0;
                                pos += 2;

                                //We have a premature packet
                                if (pos > length - 1)
                                {
                                    break;
                                }
                            }

                            break;

                        case EID_TOTAL_RSSI:

                            TotalRssi = BitConverter.ToInt16(data, pos) / 16;
                            pos += 2;

                            break;

                        case EID_PARAMETERS:

                            // A first byte of 1 gives Bandwidth 5, and any other value gives 10.
                            // FFT_Size follows only if a byte remains, and it bounds the loops of
                            // later elements and later DebugLoad calls.
                            if (data[pos] == 1)
                            {
                                Bandwidth = 5;
                            }
                            else
                            {
                                Bandwidth = 10;
                            }
                            pos++;

                            if (pos <= length - 1)
                            {
                                FFT_Size = BitConverter.ToUInt16(data, pos);
                                pos += 2;                                
                            }

                            break;
                    }
                }
            }
            catch
            {
            }
        }

    }
}
