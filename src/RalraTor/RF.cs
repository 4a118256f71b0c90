using System;

namespace RalraTor
{
	/// <summary>
	/// This class defines a bands start and stop values (in units of .05MHz steps)
	/// </summary>
	public class BandCls
	{
		/// <summary>
		///  Holds the starting point value of the band. <BR>
		/// the value will be in terms of of 0.05 MHz increments from
		/// from the base point of 70.000 MHz.<BR>
		/// bottom_freq = base_freq + .05MHz * step_size
		/// </summary>
		public uint Start;

		/// <summary>
		///  Holds the ending point value of the band. <BR>
		/// the value will be in terms of of 0.05 MHz increments from
		/// from the base point of 70.000 MHz.<BR>
		/// top_freq = base_freq + .05MHz * step_size
		/// </summary>
		public uint Stop;
		public BandCls()
		{
			
		}
	}

	/// <summary>
	/// RF Bands Class.  Defines a series of Band Classes
	/// and their characteristics.  It can also merge
	/// overlapping bands into a combined set of bands.
	/// </summary>
	public class RF
	{
		/// <summary>
		/// Number of valid bands
		/// </summary>
		public ushort Bands;
		
		/// <summary>
		/// Array of predefined Band Classes
		/// </summary>
		public BandCls[] Band;

		/// <summary>
		/// Number of merged bands
		/// </summary>
		public ushort CBands;
		/// <summary>
		/// Array of merged bands
		/// </summary>
		public BandCls[] CBand;
		public RF()
		{
			
		}// end of constructor
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="rf">Class to copy</param>
		public RF( RF rf)
		{
			this.Bands = rf.Bands;
			this.Band = new BandCls[this.Bands];
			// There are always exactly 10 merged slots, preallocated here. CombineBands relies on
			// them existing.
			this.CBand = new BandCls[10];
			for( ushort i = 0; i < 10; i++)
			{
				this.CBand[i] = new BandCls();
			}// end of for
			for( ushort i = 0; i < this.Bands; i++)
			{
				this.Band[i] = new BandCls();
				this.Band[i].Start = rf.Band[i].Start;
				this.Band[i].Stop = rf.Band[i].Stop;
			}// end of for
			this.CombineBands();

		}// end of copy constructor
		/// <summary>
		/// Layout is a ushort band count, then a uint start and a uint stop per band, in machine
		/// byte order. Reading stops once pos reaches length, and Bands then counts only the bands
		/// read whole.
		/// </summary>
		public void Load( byte[] data, uint length)
		{
			this.Bands = BitConverter.ToUInt16( data, 0);

			this.Band = new BandCls[Bands];
			this.CBand = new BandCls[10];
			for( ushort i = 0; i < 10; i++)
			{
				this.CBand[i] = new BandCls();
			}// end of for
			
			Int64 i64;
			ushort pos = 2;
			for( ushort i = 0; i < Bands; i++)
			{
				Band[i] = new BandCls();
				i64 = BitConverter.ToUInt32( data, pos);
				// The stored value times 4 gives steps: a stored 350 becomes 1400 steps, which is
				// 70.00 MHz.
				Band[i].Start = (uint)(i64 << 2);
				pos+=4;
				if( pos >= length)
				{
					this.Bands = i;
					break;
				}
				i64 = BitConverter.ToUInt32( data, pos);
				Band[i].Stop = (uint)(i64<<2);
				pos+=4;
				if( pos >= length)
				{
					this.Bands = (ushort)(i + 1);
					break;
				}
			}
			this.CombineBands();

		}

		/// <summary>
		/// For overlapping bands, Combines the bands
		/// into larger bands and counts how many
		/// are left.
		/// </summary>
		void CombineBands()
		{
			short i, j;
			bool merged = false;
			if( this.Bands == 0)
			{
				this.CBands = 0;
				return;
			}
			this.CBands = 1;
			this.CBand[this.CBands-1].Start = this.Band[0].Start;
			this.CBand[this.CBands-1].Stop = this.Band[0].Stop;
			for( i = 1; i < this.Bands; i++)
			{
				merged = false;
				for( j = 0; j < this.CBands; j++)
				{
					// Check to see if the i interval overlaps or touches
					// the j interval, and widen j to cover both.
					if( this.Band[i].Start <= this.CBand[j].Stop && this.Band[i].Stop >= this.CBand[j].Start)
					{
						this.CBand[j].Start = Math.Min( this.CBand[j].Start, this.Band[i].Start);
						this.CBand[j].Stop = Math.Max( this.CBand[j].Stop, this.Band[i].Stop);
						merged = true;
					}
				}
				if( !merged)
				{
					// Guards the 10 preallocated slots; once they are full, returning here leaves
					// any later bands out of the merged set.
					if( this.CBands >= 10)
					{
						return;
					}
					else
					{
						this.CBands++;
						this.CBand[this.CBands-1].Start = this.Band[i].Start;
						this.CBand[this.CBands-1].Stop = this.Band[i].Stop;
					}
				}// end of if( !merged)
			}// end of for
		}// end of CombineBands method
		/// <summary>
		/// Converts a frequency value into the number
		/// of 0.05 MHz steps it holds
		/// </summary>
		/// <param name="frequency">Frequency</param>
		/// <returns>Number of steps (.05 MHz each)</returns>
		public uint StepCount( double frequency)
		{
			// Truncates toward zero, so 0.12 MHz gives 2 steps. The quotient is first rounded to six
			// places, so 2300.35 MHz, which divides to just under 46007, gives 46007.
			return (uint)Math.Round( frequency / 0.05, 6);
		}// end of StepCount method
		/// <summary>
		/// Converts a number of steps into the actual
		/// frequency value.
		/// </summary>
		/// <param name="step_count">Number of steps</param>
		/// <returns>MHz equivalent</returns>
		public double MHz( uint step_count)
		{
			return step_count * 0.05;
		}// end of MHz method
		/// <summary>
		/// Checks to see if the specified frequency
		/// is in a non-overlapping band.
		/// </summary>
		/// <param name="frequency">frequency in MHz</param>
		/// <returns>True if in band, otherwise false</returns>
		public bool InBand( double frequency)
		{
			return InBand( this.StepCount( frequency));
		}

		/// <summary>
		/// Takes steps, not MHz. Both band edges count as inside, and with no merged bands the
		/// result is false.
		/// </summary>
		public bool InBand( uint frequency)
		{
			bool inband = false;
			for( ushort i = 0; i < this.CBands; i++)
			{
				if( frequency >= this.CBand[i].Start && frequency <= this.CBand[i].Stop)
				{
					inband = true;
					break;
				}
			}
			return inband;
		}
		/// <summary>
		/// Takes frequency as step size 
		/// and returns true if frequency is both in
		/// a band and meets the left and right
		/// margins in the specified unit steps.
		/// </summary>
		/// <param name="frequency">Step size</param>
		/// <param name="lmargin">left margin</param>
		/// <param name="rmargin">right margin</param>
		/// <returns></returns>
		public bool InMargins( uint frequency, uint lmargin, uint rmargin)
		{
			bool inmargin = false;
			for( ushort i =0; i < this.CBands; i++)
			{
				// Both margins shrink the band inward. If lmargin plus rmargin exceeds the band
				// width, no frequency in that band passes.
				if( frequency >= (this.CBand[i].Start + lmargin) && frequency <= (this.CBand[i].Stop - rmargin))
				{
					inmargin = true;
					break;
				}
			}
			return inmargin;
		}// end of InMargins

		/// <summary>
		/// Moves the specified frequency into a
		/// non-overlapping band with the given margin.
		/// </summary>
		/// <param name="frequency">frequency in MHz</param>
		/// <param name="margin">margin in MHz</param>
		/// <returns>Recommended frequency in MHz</returns>
		public double Normalize( double frequency, double margin)
		{
			return this.MHz( this.Normalize( this.StepCount( frequency), this.StepCount( margin)));
		}

		/// <summary>
		/// Determines which Non_Overlapping band the requested frequency
		/// is in, (if any) and then checks to see if it is within an
		/// acceptable distance from the edge.  If not then it will
		/// return the nearest band edge moved inward by the margin.
		/// </summary>
		/// <param name="f">Frequency to be checked</param>
		/// <param name="margin">Margin from acceptable edge in steps.</param>
		/// <returns>Recommend Frequency value</returns>
		public uint Normalize(uint f, uint margin)
		{
			// f - Start is unsigned and wraps when f is below Start, and the int cast recovers the
			// signed gap. For example, f 1390 and Start 1400 give -10, so the distance is 10.
			int center_diff = Math.Abs((int)(f- this.CBand[0].Start));
			uint seed = this.CBand[0].Start + margin;
			int diff = Math.Abs((int)(f - this.CBand[0].Stop));
			if( diff < center_diff)
			{
				center_diff = diff;
				seed = this.CBand[0].Stop - margin;

			}// end of if
			for( ushort i = 1; i < this.CBands; i++)
			{
				diff = Math.Abs((int)( f - this.CBand[i].Start));
				if( diff < center_diff)
				{
					center_diff = diff;
					seed = this.CBand[i].Start + margin;
				}
				diff = Math.Abs((int)(f - this.CBand[i].Stop));
				if( diff < center_diff)
				{
					center_diff = diff;
					seed = this.CBand[i].Stop - margin;
				}

			}// end of for
			if( this.InBand( f))
			{
				// If inband, but greater than margin, ok to use.
				if( center_diff >= margin)
				{
					return f;
				}// end of if
			}
			return seed;
		}

		/// <summary>
		/// Moves the specified frequency into a
		/// non-overlapping band with left and 
		/// right margins.
		/// </summary>
		/// <param name="frequency">frequency in MHz</param>
		/// <param name="lmargin">Left margin in MHz</param>
		/// <param name="rmargin">right margin in MHz</param>
		/// <returns>Recommended frequency in MHz</returns>
		public double Normalize( double frequency, double lmargin, double rmargin)
		{
			return this.MHz( this.Normalize( this.StepCount( frequency), 
				this.StepCount( lmargin), 
				this.StepCount( rmargin)));
		}

		/// <summary>
		/// Determines which Non_Overlapping band the requested frequency
		/// is in, (if any) and then checks to see if it is within an
		/// acceptable distance from the edge.  If not then it will
		/// return the nearest band edge moved inward by the margin.
		/// </summary>
		/// <param name="f">Frequency to be checked</param>
		/// <param name="lmargin">left margin from acceptable edge in steps.</param>
		/// <param name="rmargin">right margin from acceptable Edge</param>
		/// <returns>Recommend Frequency value</returns>
		public uint Normalize(uint f, uint lmargin, uint rmargin)
		{
			// Unlike the single-margin overload, the margin test comes first, and only frequencies
			// that fail it are snapped. For band 1400-1600 with lmargin 10 and rmargin 20, f 1595
			// gives 1580.
			if( this.InMargins( f, lmargin, rmargin))
			{
				return f;
			}// end of
			
			int center_diff = Math.Abs((int)(f- this.CBand[0].Start));
			uint seed = this.CBand[0].Start + lmargin;
			int diff = Math.Abs((int)(f - this.CBand[0].Stop));
			if( diff < center_diff)
			{
				center_diff = diff;
				seed = this.CBand[0].Stop - rmargin;

			}// end of if
			for( ushort i = 1; i < this.CBands; i++)
			{
				diff = Math.Abs((int)( f - this.CBand[i].Start));
				if( diff < center_diff)
				{
					center_diff = diff;
					seed = this.CBand[i].Start + lmargin;
				}
				diff = Math.Abs((int)(f - this.CBand[i].Stop));
				if( diff < center_diff)
				{
					center_diff = diff;
					seed = this.CBand[i].Stop - rmargin;
				}

			}// end of for
			
			return seed;
		}

	}// end of class RF
}// end of namespace
