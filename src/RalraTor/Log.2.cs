/*
 * Writes a binary log as a series of records, each a one-byte id, a 16-bit length and that many
 * data bytes, which is the layout Process reads back. Open creates or overwrites the file and
 * writes a header record with id 0 before any other record. Write appends a record and refreshes
 * FileSize, and Close ends logging.
 */
using System.IO;

namespace RalraTor
    {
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

            // The header has 29 bytes of tag, version, serial and firmware, then two bytes at
            // offsets 29–30 for the band count, then 8 bytes per band. For example, 3 bands give
            // 31 + 24 = 55 bytes.
            uint length = 31 + (WiMax.Rf.CBands * 8);

            byte[] header = new byte[length];

            header[0] = (byte)'B';
            header[1] = (byte)'V';
            header[2] = (byte)'S';
            header[3] = (byte)'Y';
            header[4] = (byte)'F';
            header[5] = (byte)' ';
            header[6] = (byte)1; // version



            for (int k = 0; k < 6; k++)
                {
                // Only the low byte of each char is kept, so chSerialNumber must hold at least 6
                // entries and chFirmwareVersion at least 16.
                header[7 + k] = (byte)WiMax.chSerialNumber[k];
                }

            for (int k = 0; k < 16; k++)
                {
                header[13 + k] = (byte)WiMax.chFirmwareVersion[k];
                }

            Toolbox.ToBytes(WiMax.Rf.CBands, ref header, (short)29);
            var pos = 31;

            for (var i = 0; i < WiMax.Rf.CBands; i++)
                {
                Toolbox.ToBytes(WiMax.Rf.CBand[i].Start, ref header, (short)pos);
                pos += 4;
                Toolbox.ToBytes(WiMax.Rf.CBand[i].Stop, ref header, (short)pos);
                pos += 4;
                }

            // Id 0 matches no case in WiMax.ProcessRecord, so Process skips this header when it
            // converts a log.
            Write(0, header, length);

            Logging = true;
            }

        public void Write(byte id, byte[] data, uint bytes)
            {
            LogFile.Write(id);
            LogFile.Write((ushort)bytes);
            LogFile.Write(data, 0, (int)bytes);

            FileSize = fs.Length.ToString() + " bytes";

            }

        public void Close()
            {
            // Logging is cleared before the writer closes, and Write may only be called between
            // Open and Close.
            Logging = false;
            // Closing the writer flushes it and closes the file under it.
            LogFile?.Close();
            }
        }
    }
