using System.IO;

namespace RalraTor
    {
    /// <summary>
    /// Writes records in the framing Process reads back: id byte, two-byte length, payload.
    /// </summary>
    public class Log
        {
        public string FileName = "";
        public string FileSize = "0 bytes";
        public bool Logging;

        private BinaryWriter LogFile;
        private FileStream fs;

        public Log()
            {
            }
        public void Open(string filename)
            {
            fs = new FileStream(filename, FileMode.Create);
            LogFile = new BinaryWriter(fs);
            FileName = filename;

            // Header record: bytes 0-5 tag, 6 version, 7-12 serial, 13-28 firmware, 29-30 band
            // count, then 8 bytes per band (start, stop). Three bands give 31 + 24 = 55 bytes.
            uint length = 31 + (WiMax.Rf.CBands * 8);

            byte[] band = new byte[length];

            band[0] = (byte)'B';
            band[1] = (byte)'V';
            band[2] = (byte)'S';
            band[3] = (byte)'Y';
            band[4] = (byte)'F';
            band[5] = (byte)' ';
            band[6] = (byte)1; // version



            for (int k = 0; k < 6; k++)
                {
                band[7 + k] = (byte)WiMax.chSerialNumber[k];
                }

            for (int k = 0; k < 16; k++)
                {
                band[13 + k] = (byte)WiMax.chFirmwareVersion[k];
                }

            Toolbox.ToBytes(WiMax.Rf.CBands, ref band, (short)29);
            var end = 31;

            for (var kk = 0; kk < WiMax.Rf.CBands; kk++)
                {
                Toolbox.ToBytes(WiMax.Rf.CBand[kk].Start, ref band, (short)end);
                end += 4;
                Toolbox.ToBytes(WiMax.Rf.CBand[kk].Stop, ref band, (short)end);
                end += 4;
                }

            // Id 0 has no case in ProcessRecord, so conversion reads past this header without
            // output.
            Write(0, band, length);

            Logging = true;
            }

        public void Write(byte id, byte[] data, uint bytes)
            {
            LogFile.Write((byte)id);
            // The length field is two bytes, so payloads must stay below 65536 bytes to
            // round-trip.
            LogFile.Write((ushort)bytes);
            LogFile.Write(data, 0, (int)bytes);

            FileSize = fs.Length.ToString() + " bytes";

            }

        public void Close()
            {
            Logging = false;
            // Closing the writer flushes it and closes the file under it.
            LogFile?.Close();
            }
        }
    }
