using System.IO;
using SollaFen;

namespace RalraTor
{
	/// <summary>
	/// Used to log data provided from HCI into File.  Based on
	/// Chameleon Library tests.lib
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Flag to indicate log has been opened and is recording packets.
		/// writes should only be made after this value is set.
		/// </summary>
		public bool Logging;

		/// <summary>
		/// Name of log file.
		/// </summary>
		public string FileName = "";

		/// <summary>
		/// Size of current open log file.
		/// </summary>
		public string FileSize = "0 bytes";

		/// <summary>
		/// Low level Binary file writer.
		/// </summary>
		private BinaryWriter LogFile;

		/// <summary>
		/// Low level file object that supports
		/// binary.
		/// </summary>
		private FileStream fs;
		public Log()
		{
			
		}// end of constructor

		public void Open( string filename)
		{
			// FileMode.Create replaces any existing file with the same name.
			fs = new FileStream( filename,
				FileMode.Create);
			LogFile = new BinaryWriter(fs);

			FileName = filename;
			// The header is 6 tag bytes, a version byte, 6 serial characters, 16 firmware
			// characters, a ushort band count at offset 29, then 8 bytes per merged band from
			// offset 31. Three bands give 55 bytes.
			uint fileheader_size = 31u + WiMax.Rf.CBands * 8u;
			byte[] buffer = new byte[fileheader_size];

			buffer[0] = (byte)'B';
			buffer[1] = (byte)'V';
			buffer[2] = (byte)'S';
			buffer[3] = (byte)'Y';
			buffer[4] = (byte)'F';
			buffer[5] = (byte)' ';
			buffer[6] = 1;
			int pos;
			for( pos = 0; pos < 6; pos++)
			{
				buffer[7+pos] = (byte)WiMax.chSerialNumber[pos];
			}// end of for
			for( pos = 0; pos < 16; pos++)
			{
				buffer[13+pos] = (byte)WiMax.chFirmwareVersion[pos];
			}// end of for

			Toolbox.ToBytes( WiMax.Rf.CBands, ref buffer, 29);
			short p = 31;
			for( int i = 0; i < WiMax.Rf.CBands; i++)
			{
				Toolbox.ToBytes( WiMax.Rf.CBand[i].Start, ref buffer, p);
				p += 4;
				Toolbox.ToBytes( WiMax.Rf.CBand[i].Stop, ref buffer, p);
				p+=4;
			}// end of for
			
			// The header is written as packet id 0 through Write, so it carries the same id and
			// length prefix as every other record.
			this.Write( 0, buffer, fileheader_size);
			this.Logging = true;
		}

		/// <summary>
		/// Writes data to open file.
		/// </summary>
		/// <param name="id">ID of packet to be logged</param>
		/// <param name="data">Data to be logged</param>
		/// <param name="bytes">length of data to be logged</param>
		public void Write( byte id, byte[] data, uint bytes)
		{
			// Each record is a 1-byte id, a ushort length in little-endian, then the payload
			// bytes.
			LogFile.Write( id);
			LogFile.Write( (ushort)bytes);
			LogFile.Write( data, 0, (int)bytes);
			this.FileSize = this.fs.Length.ToString() + " bytes";
		}// end of write method
		public void Close()
		{
			this.Logging = false;
			// Closing the writer flushes it and closes the file under it.
			LogFile?.Close();
		}
	}// end of Log Class
}
