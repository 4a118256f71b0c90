using System;
using System.Text;

namespace RalraTor
{
	
	/// <summary>
	/// This class represents the Acquision Class GPSData Command.
	/// Data returned by command will be in this format if not
	/// based in a log file.  The Load method is used to load
	/// a data readout into this format from the log file.
	/// </summary>
	public class GPSData
	{
		public String StatusString = "UNKNOWN";

		/// <summary>DWRD 2 Bit 31 0 =NORTH, 1 =SOUTH</summary>
		public byte LatitudeSign;
		/// <summary>DWRD3  Bits 30-0 Latitude (LSB = 90/2<SUP>31</SUP></summary>
		public uint Latitude;
		public double LatDegrees;
		/// <summary>DWRD4   Bits 32-0,Longitude (Degrees, LSB = 180/2<SUP>31</SUP></summary>
		public int Longitude;
		public double LonDegrees;
		/// <summary>DWRD5  Bit 31 Altitude Direction UP= 0, DOWN=1</summary>
		public byte AltitudeDirection;
		/// <summary>DWRD5  Bits 30-0 Altitude (LSB = 1/256 meter)</summary>
		public uint AltitudeRaw;
		/// <summary>DWRD6  Bits 31-24 1-sigma Error uncertainty (meter) semi-major axis</summary>
		public byte SemiMajorUncertaintyValue;
		/// <summary>DWRD6  Bits 23-16 1-sigma error uncertainty (meter)  semi-minor axis </summary>
		public byte SemiMinorUncertaintyValue;
		/// <summary>DWRD6  Bits 15-8,1-sigma error clockwise from IEEE north</summary>
		public byte MajorAxisOrientation;
		/// <summary>DWRD6  Bits 7-0,1-sigma error uncertainty (meter) Altitude</summary>
		public byte AltitudeUncertaintyValue;
		/// <summary>DWRD7  Bits 15-8 Confidence (Percentage, LSB = 1%)</summary>
		public byte Confidence;
		/// <summary>DWRD7  Bits 23-0 Speed (LSB=1/256 meter/second)</summary>
		public uint SpeedRaw;
		/// <summary>DWRD8  Bits 23-0,Course (IEEE North, LSB=360/2<SUP>24</SUP> degree)</summary>
		public uint Bearing;
		/// <summary>DWRD9  Bits 31-16 GPS Week Number 0 to 65,535 (wraparound defined in IGS-200)</summary>
		public ushort Week;
		/// <summary>DWRD9  Bits 15-0 GPS Time of Week ms (0 to 604,799)</summary>
		public uint Milliseconds;
		/// <summary>DWRD10 Bits 15-0 GPS Time of Week us</summary>
		public ushort Microseconds;
		/// <summary>DWRD10 Bits 31-16 GPS Time of Week ns</summary>
		public ushort Nanoseconds;
		/// <summary>DWRD11  Bits 24-31,Visible satellite count at time of fix</summary>
		public byte VisSats;
		/// <summary>DWRD11  Bits 16-23,Tracked satellite count at time of fix</summary>
		public byte TrkSats;
		/// <summary>DWRD11  Bits0-15,  Dilution of precision at time of fix (LSB=0.02)</summary>
		public ushort Dop;
		/// <summary>DWRD14 Bits 15-0</summary>
		public ushort Status;
		public bool Lock2D;
		public bool Lock3D;

		public byte Hour;
		public byte Minute;
		public byte Second;
		public Int32 Month;
		public Int32 Day;
		public Int32 Year;
		public double Altitude;
		public double Speed;
		DateTime RefDate;

		public bool NewGPS;

		public GPSData(GPSData sd)
		{
			this.RefDate = new DateTime( 1999, 8, 22, 0, 0, 0 );
		}
		public GPSData()
		{
		}

		/// <summary>
		/// Parses the GPSData command from the log file
		/// to this format.
		/// </summary>
		/// <param name="data">Raw bytes from log file</param>
		/// <param name="length">Number of bytes to load.</param>
		public void Load(byte[] data, uint length)
		{
			try
			{
				int cntr = 4; // start at buffer offset 4 with previous header information

				LatitudeSign = data[cntr++];
				Latitude = this.FlipUInt32(data, cntr);
				cntr += 4;
				// LSB is 90/2^31 degree, so a raw 0x40000000 (2^30) gives 45.0. The hemisphere is
				// held separately in LatitudeSign, and south comes out negative.
				LatDegrees = Latitude * 90.0 / Math.Pow(2, 31);
				if( LatitudeSign != 0)
				{
					LatDegrees = -LatDegrees;
				}

				Longitude = this.FlipInt32(data, cntr);
				cntr += 4;
				// Signed with LSB 180/2^31 degree, so a raw -2^30 gives -90.0. West comes out
				// negative without a separate sign byte.
				LonDegrees = Longitude / Math.Pow( 2, 31) * 180;

				AltitudeDirection = data[cntr++];
				AltitudeRaw = this.FlipUInt32(data, cntr);
				cntr += 4;

				SemiMajorUncertaintyValue = data[cntr++];
				SemiMinorUncertaintyValue = data[cntr++];
				MajorAxisOrientation = data[cntr++];
				AltitudeUncertaintyValue = data[cntr++];

				Confidence = data[cntr++];

				// C# evaluates operands left to right, so the three post-increments take the bytes
				// most significant first. Bytes 01 02 03 give 66051, which is about 258.0 m/s
				// after the /256 below.
				SpeedRaw = (uint)(data[cntr++] * Math.Pow(2, 16) + data[cntr++] * 256 + data[cntr++]);


				// Here the byte at cntr is the least significant, the reverse of SpeedRaw. The
				// fixed indexes do not move cntr, so it is advanced separately.
				Bearing = (uint)(data[cntr+2] * Math.Pow(2, 16) + data[cntr+1] * 256 + data[cntr+0]);
				cntr += 3;

				Week = this.FlipUInt16(data, cntr);
				cntr += 2;

				Milliseconds = this.FlipUInt32(data, cntr);
				cntr += 4;

				Microseconds = this.FlipUInt16(data, cntr);
				cntr += 2;

				Nanoseconds = this.FlipUInt16(data, cntr);
				cntr += 2;

				// Both updates read Week and Milliseconds, so they must run after those fields are
				// loaded.
				this.UpdateDate();
				this.UpdateTime();

				VisSats = data[cntr++];
				TrkSats = data[cntr++];

				// Taken in machine byte order, not flipped like the neighbouring fields.
				Dop = BitConverter.ToUInt16(data, cntr); // already little endian
				cntr += 2;

				// Skips a four-byte field that is not kept.
				cntr += 4; // Bit Error Rate

				Status = this.FlipUInt16(data, cntr);
				cntr += 2;
        
				// Bit 7 (128) marks a 3D fix and bit 6 (64) a 2D fix. When both are set,
				// StatusString reports 3D.
				if((Status & 128) != 0)
				{
					Lock3D = true;
				}
				else
				{
					Lock3D = false;
				}
				if((Status & 64) != 0)
				{
					Lock2D = true;
				}
				else
				{
					Lock2D = false;
				}
				if(Lock3D)
					StatusString = "3D Lock";
				else
					if(Lock2D)
						StatusString = "2D Lock";
					else
						StatusString = "UNLOCKED";

				// LSB is 1/256, so a raw 512 means 2.0 m of altitude or 2.0 m/s of speed, which is
				// kept as 7.2 km/h.
				Altitude = AltitudeRaw / 256.0;
				Speed	=	SpeedRaw / 256.0 * 3.6;

				

			}
			catch
			{

			}


		}

		/// <summary>
		/// Parses one comma-separated sentence in GGA field order: [1] hhmmss, [2]/[3] latitude and
		/// N/S, [4]/[5] longitude and E/W, [6] fix quality, [7] satellites, [9] altitude. A missing
		/// or malformed field ends parsing silently, and fields set before it stay set.
		/// </summary>
		public void LoadNew(byte[] data, uint length )
		{
			this.NewGPS = true;
			string buffer;
			ASCIIEncoding enc = new ASCIIEncoding();

			try
			{
				buffer = enc.GetString( data, 0, (int)length);
				string[] abuffer = buffer.Split( ',');
				String subone;
				double rawval;
				int intval;
				if( abuffer[1].Length >= 6)
				{
					subone = abuffer[1].Substring( 0,6);
					intval = Int32.Parse( subone);
					// Only the first six digits are used, so fractional seconds are dropped. For
					// example, 123456 gives 12:34:56.
					this.Hour = (byte)((double)intval / 10000);
					this.Minute = (byte)((double)(intval - (this.Hour * 10000)) / 100);
					this.Second = (byte)(intval - ((this.Hour * 10000) + (this.Minute * 100)));
				}// end of if
				rawval = Double.Parse( abuffer[2]);
				intval = (int)(rawval/100);
				// Converts ddmm.mmmm to degrees: 4807.038 gives 48 + 7.038/60 = 48.1173.
				this.LatDegrees = ((rawval - (intval* 100))/60.0) + intval;
				// LatitudeSign records the hemisphere and south comes out negative; any letter
				// other than 'N' counts as south.
				if( abuffer[3][0] == 'N')
				{
					this.LatitudeSign = 0;
				}// end of if
				else
				{
					this.LatitudeSign = 1;
					this.LatDegrees = -this.LatDegrees;
				}// end of else

				rawval = Double.Parse( abuffer[4]);
				intval = (int)(rawval/100);
				this.LonDegrees = ((rawval - (intval * 100))/60.0) + intval;
				if( abuffer[5][0] =='W')
				{
					this.LonDegrees = -this.LonDegrees;
				}// end of if

				intval = Int32.Parse( abuffer[6]);
				// Any nonzero fix quality counts as a 3D lock. Lock2D is not touched here.
				if( intval > 0)
				{
					this.Lock3D = true;
				}// end of if
				else
				{
					this.Lock3D = false;
				}// end of else
				if( this.Lock3D)
				{
					this.StatusString = "3D Lock";
				}// end of if
				else
				{
					this.StatusString = "No Lock";
				}// end of else
				this.TrkSats = Byte.Parse( abuffer[7]);

				this.Altitude = Double.Parse( abuffer[9]);


			}// end of try
			catch(Exception)
			{
			}// end of catch
		}// end of LoadNew

		private void UpdateDate()
		{
			// The date is the reference date plus whole weeks plus whole seconds of the week.
			// Milliseconds / 1000 is integer division, so the sub-second part is lost.
			this.WeekSeconds = this.Week * 7 * 24 * 60 * 60;
			DateTime ReferenceDate = new DateTime ( 1999, 8, 22 );
			ReferenceDate = ReferenceDate.AddSeconds( this.WeekSeconds);

			this.SubWeekSeconds = this.Milliseconds / 1000;
			ReferenceDate = ReferenceDate.AddSeconds(this.SubWeekSeconds);

			this.Month = ReferenceDate.Month;
			this.Day = ReferenceDate.Day;
			this.Year = ReferenceDate.Year;
		}
		private void UpdateTime()
		{
			// Time of day comes from time of week alone. For example, 90,061,000 ms is 25 h 1 min
			// 1 s, which gives Hour 1, Minute 1, Second 1.
			this.Hour = (byte) (((this.Milliseconds)/(1000 * 60 * 60)) % 24);
			this.Minute = (byte)(((this.Milliseconds)/(1000 * 60))%60);
			this.Second = (byte)(((this.Milliseconds)/(1000))%60);
		}

		public double WeekSeconds, SubWeekSeconds;

		
		/// <summary>
		/// data[pos] is the most significant byte. Reversing the bytes lets BitConverter, which
		/// works in machine order, return the big-endian value on a little-endian host.
		/// </summary>
		private uint FlipUInt32(byte[] data, int pos)
		{
			byte[] result = new byte[4];
			result[0] = data[pos+3];
			result[1] = data[pos+2];
			result[2] = data[pos+1];
			result[3] = data[pos];
			return BitConverter.ToUInt32( result, 0);
		}
		private int FlipInt32(byte[] data, int pos)
		{
			byte[] result = new byte[4];
			result[0] = data[pos+3];
			result[1] = data[pos+2];
			result[2] = data[pos+1];
			result[3] = data[pos];
			return BitConverter.ToInt32( result, 0);

		}
		private ushort FlipUInt16(byte[] data, int pos)
		{
			byte[] result = new byte[2];
			result[0] = data[pos+1];
			result[1] = data[pos];
			return BitConverter.ToUInt16( result, 0);

		}
	}


}
