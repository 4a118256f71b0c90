using System;

namespace RalraTor
{
	internal static class Toolbox
	{
		/// <summary>
		/// takes the unit input and converts it into on output byte aray at the
		/// position of the receiving buffer.
		/// </summary>
		/// <param name="src">Int to be parsed into a four byte output buffer.</param>
		/// <param name="dest">Ref to destination byte buffer</param>
		/// <param name="offset">offset in destinaation byte buffer where the parsed output is to go</param>
		public static void ToBytes( uint src, ref byte[] dest, short offset)
		{
			byte[] bytes = BitConverter.GetBytes( src);
			System.Buffer.BlockCopy( bytes, 0, dest, offset, 4);
		}
		/// <summary>
		/// The two-byte form; a ushort such as the merged-band count resolves to this overload.
		/// </summary>
		public static void ToBytes( ushort src, ref byte[] dest, short offset)
		{
			byte[] bytes = BitConverter.GetBytes( src);
			System.Buffer.BlockCopy( bytes, 0, dest, offset, 2);
		}
		public static void ToBytes( short src, ref byte[] dest, short offset)
		{
			byte[] bytes = BitConverter.GetBytes( src);
			System.Buffer.BlockCopy( bytes, 0, dest, offset, 2);
		}

	}
}
