/*
 * Converts a binary record file into delimited text lines on a worker thread. Start opens both
 * files and launches ProcessThread. ProcessThread copies this object's delimiter, selection key
 * and units into the shared static WiMax settings. It then reads records made of a one-byte id, a
 * two-byte length and that many payload bytes, and writes one line for each record that
 * WiMax.ProcessRecord accepts. The calling thread polls GetPercentComplete, Complete and Abend,
 * and Cancel asks the loop to stop before the next record.
 */
using System;
using System.IO;
using SollaFen;

namespace RalraTor
{
    class Process
    {
        #region Private Data

        private String InFile;
        private String OutFile;
        private FileStream input;
        private FileStream output;
        private BinaryReader reader;
        private StreamWriter writer;
        /// <summary>
        /// Written by Cancel on the caller's thread and checked by the worker once per record, so a
        /// cancel takes effect between records.
        /// </summary>
        private bool ShuttingDown;

        /// <summary>
        /// Counts the declared sizes: 3 header bytes plus the length field for each record, so a
        /// record with length 10 adds 13.
        /// </summary>
        public long BytesRead;
        public long TotalBytes;
        private bool Completed;
        private bool Cancelled;

        private byte[] buffer = new byte[1024];
        
        public ulong SelectionKey;
        public String Delimiter = "\t";
        public byte Units = WiMax.UNITS_METRIC;
        private System.Threading.Thread t;

        private byte id;
        private uint length;

        #endregion

        public Process(String inf, String outf)
        {
            InFile = inf;
            OutFile = outf;
        }

        public void Start()
        {
            // The input opens first. If the output cannot be created, closing the reader also
            // closes this input stream before the exception is rethrown to the caller.
            input = new FileStream(InFile, FileMode.Open, FileAccess.Read);
            reader = new BinaryReader(input);
            try
            {
                output = new FileStream(OutFile, FileMode.Create, FileAccess.Write);
            }
            catch (Exception)
            {
                reader.Close();
                throw;
            }
            writer = new StreamWriter(output);

            BytesRead = 0;
            Completed = false;
            Cancelled = false;

            t = new System.Threading.Thread(ProcessThread);
            t.Start();
        }

        public void ProcessThread()
        {
            WiMax.Delimiter = Delimiter;
            WiMax.SelectionKey = SelectionKey;
            WiMax.Units = Units;
            WiMax.GPS_Stored = false;
            WiMax.WiData.ClearPa();
            TotalBytes = input.Length;

            if ((SelectionKey & WiMax.SK_HEADER) > 0)
            {
                writer.WriteLine(WiMax.CreateHeaderString());
                writer.WriteLine(WiMax.CreateHeaderString2());
            }
            
            while (!ShuttingDown)
            {
                try
                {
                    // Any exception ends the loop. This includes the end-of-stream exception that
                    // ReadByte throws at end of file, which is how a normal run finishes.
                    id = reader.ReadByte();
                    BytesRead += 1;

                    length = reader.ReadUInt16();
                    BytesRead += 2;

                    // ReadBytes returns a shorter array if the file ends early, and the next
                    // ReadByte then ends the loop.
                    buffer = reader.ReadBytes((int)length);
                    BytesRead += length;

                    if (WiMax.ProcessRecord(id, buffer, length) > 0)
                    {
                        writer.WriteLine(WiMax.OutputString);
                    }
                }
                catch (Exception)
                {
                    break;
                }
            }

            // Set only when the loop left because of Cancel, not on end of file or a read error.
            if (ShuttingDown)
            {
                Cancelled = true;
            }

            try
            {
                reader.Close();
                // Closing the writer flushes buffered lines into the output file; errors while
                // closing are ignored.
                writer.Close();
                input.Close();
                output.Close();
            }
            catch (Exception)
            {
            }

            // Set once the output is closed, so a poller that sees it can read the whole file.
            Completed = true;

        }

        /// <summary>
        /// Integer percentage, for example 512 of 2048 bytes gives 25. It reads TotalBytes, which
        /// stays once the input is closed; an empty input gives 0.
        /// </summary>
        public UInt16 GetPercentComplete()
        {
            return (UInt16)((BytesRead * 100) / Math.Max(TotalBytes, 1));
        }

        public bool Complete()
        {
            return Completed;
        }

        public bool Abend()
        {
            return Cancelled;
        }

        public void Cancel()
        {
            ShuttingDown = true;
        }

 
        
    }
}
