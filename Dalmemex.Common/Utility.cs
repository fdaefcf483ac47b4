/*
 * Converts a blittable struct to its unmanaged byte image and back through one block of unmanaged
 * memory. Marshal.SizeOf fixes the byte count, so the struct's layout attributes decide the wire
 * order. The memory is always freed in finally, even when marshaling throws.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Common
{
    /// <summary>
    /// Byte helpers shared by the configurator and the ZBus library: packed structs to and from
    /// their wire bytes, and the two halves of a 16-bit word.
    /// </summary>
    public static class Utility
    {
        public static byte[] GetBytes<T>(this T value) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        public static T FromBytes<T>(this byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // Zeroes the block first, so input shorter than the struct leaves its trailing
                // fields 0, while extra input bytes beyond the struct size are ignored.
                Marshal.Copy(new byte[size], 0, ptr, size);
                Marshal.Copy(data, 0, ptr, Math.Min(size, data.Length));
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static byte HiByte(ushort value) => (byte)(value >> 8);

        public static byte LoByte(ushort value) => (byte)value;

        /// <summary>
        /// Swaps the two bytes: 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort ReverseBytes(ushort value) => (ushort)((value >> 8) | (value << 8));
    }
}
