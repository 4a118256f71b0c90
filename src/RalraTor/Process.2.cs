/*
 * Converts a binary log file into delimited text lines on a background thread. Start opens both
 * files and launches ProcessThread, which copies Delimiter and SelectionKey into WiMax's shared
 * statics and writes an optional header line. It then reads records made of an id byte, a 16-bit
 * length and the data, passes each to WiMax.ProcessRecord, and writes WiMax.OutputString when a
 * record produces output. The caller polls GetPercentComplete, Complete and Abend, and can stop
 * the loop with Cancel.
 */
using System;
using System.IO;
using System.Threading;
namespace RalraTor
{
    class Process
    {
        string InFile;
        string OutFile;
        FileStream input;
        FileStream output;
        BinaryReader reader;
        StreamWriter writer;

        bool ShuttingDown;

        public long BytesRead;
        public long TotalBytes;

        bool Completed;
        bool Cancelled;
        public uint SelectionKey;
        public string Delimiter = "\t";

        public Process(string inf, string outf)
        {
            this.InFile = inf;
            this.OutFile = outf;
        }

        public void Start()
        {
            // If the input cannot be opened, the exception propagates before any other stream is
            // created.
            input = new FileStream(InFile, FileMode.Open, FileAccess.Read);
            reader = new BinaryReader(input);

            try
            {
                output = new FileStream(OutFile, FileMode.Create, FileAccess.Write);
            }
            catch (Exception)
            {
                // Closing the reader also closes the input stream, so a failed output open leaves
                // no input handle open.
                reader.Close();
                throw;
            }
            writer = new StreamWriter(output);

            BytesRead = 0;

            Completed = false;
            Cancelled = false;
            t = new Thread(new ThreadStart(ProcessThread));
            t.Start();
        }

        Thread t;
        byte id;
        uint length;
        byte[] buffer = new byte[1024];


        public void ProcessThread()
        {
            // These must be set before the header line is built, because CreateHeaderString and
            // ProcessRecord read the WiMax copies.
            WiMax.Delimiter = this.Delimiter;
            WiMax.SelectionKey = this.SelectionKey;

            TotalBytes = input.Length;

            if ((SelectionKey & WiMax.SK_HEADER) > 0)
                writer.WriteLine(WiMax.CreateHeaderString());

            // ShuttingDown is checked once per record, so a cancel takes effect after the current
            // record finishes.
            while (!ShuttingDown)
            {
                try
                {
                    // At the end of the file ReadByte throws, and the catch below turns that into
                    // the normal exit from the loop.
                    id = reader.ReadByte();
                    BytesRead += 1;
                    length = reader.ReadUInt16();
                    BytesRead += 2;
                    buffer = reader.ReadBytes((int)length);
                    BytesRead += length;

                    // ProcessRecord returns 0 for status records, so only selected data records
                    // produce lines.
                    if (WiMax.ProcessRecord(id, buffer, length) > 0)
                        writer.WriteLine(WiMax.OutputString);
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a record too short for its decoder, ends
                    // the conversion without setting Cancelled, so Abend then reports false.
                    break;
                }
            }
            // Cancelled is set only when the loop ended because Cancel was called.
            if (ShuttingDown)
                Cancelled = true;

            try
            {
                reader.Close();
                writer.Close();
                input.Close();
                output.Close();
            }
            catch (Exception ex)
            {

            }

            // This is set once the streams are closed, so a poller that sees completion can read
            // the whole output.
            Completed = true;
        }

        public UInt16 GetPercentComplete()
        {
            // BytesRead * 100 is computed in long, so large files do not overflow. Example: 512 of
            // 2048 bytes read gives 25. TotalBytes stays once the input is closed; an empty input
            // gives 0.
            return ((UInt16)((BytesRead * 100) / Math.Max(TotalBytes, 1)));
        }

        public bool Complete() { return Completed; }
        public bool Abend() { return Cancelled; }

        public void Cancel() { ShuttingDown = true; }
    }
}
