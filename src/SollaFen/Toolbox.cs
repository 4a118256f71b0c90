/*
 * Writes a uint, ushort or short into an existing byte array at a given offset, in the byte order
 * BitConverter uses on the running machine.
 */
using System;
using System.Windows.Forms;

namespace SollaFen
{
    static class Toolbox
    {
        public static void ToBytes (uint src, ref byte[] dest, short offset)
        {
            byte[] h = BitConverter.GetBytes(src);
            // BlockCopy throws if offset plus the value's size passes the array's end. A short
            // offset caps positions at 32767.
            Buffer.BlockCopy(h, 0, dest, offset, 4); 
        }
        public static void ToBytes(ushort src, ref byte[] dest, short offset)
        {
            byte[] h = BitConverter.GetBytes(src);
            Buffer.BlockCopy(h, 0, dest, offset, 2);
        }
        public static void ToBytes(short src, ref byte[] dest, short offset)
        {
            byte[] h = BitConverter.GetBytes(src);
            Buffer.BlockCopy(h, 0, dest, offset, 2);
        }
    }
}
