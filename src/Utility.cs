/*
 * Static helpers for the frame code: a CRC-16 over a byte range, conversions between structs and
 * their marshalled bytes, and rounding a weight to and from a scaled integer.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaVik
{
    class Utility
    {
        /// <summary>
        /// start is an inclusive index and end an exclusive one. The CRC starts at 0 and shifts
        /// each byte in most significant bit first, so an empty range returns 0.
        /// </summary>
        public static ushort CalcCRC16(byte[] buffer, int start, int end)
        {
            //CRC-CCITT (XModem) polynomial: x^16 + x^12 + x^5 + 1  (0x1021)
            int i, j;
            ushort crc = 0;

            for (i = start; i < end; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else crc <<= 1;
                }

            }
            return crc;
        }

        /// <summary>
        /// Copies Marshal.SizeOf(structType) bytes through unmanaged memory, which is freed in
        /// finally even on failure. bytes must be at least that long, or Marshal.Copy throws.
        /// </summary>
        public static Object BytesToStruct(Byte[] bytes, Type structType)
        {
            Int32 size = Marshal.SizeOf(structType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Marshals the struct into unmanaged memory and copies it back out, so the result follows
        /// the struct's marshalling layout.
        /// </summary>
        public static Byte[] StructToBytes(Object structObj)
        {
            Int32 size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                Byte[] bytes = new Byte[size];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

        }
        /// <summary>
        /// Scales by dec and rounds half away from zero: 2.5 with dec 1 gives 3, -2.5 gives -3, and
        /// 0.1234 with dec 1000 gives 123.
        /// </summary>
        public static Int64 TransWeight(double dbweight, Int64 dec)
        {
            Int64 lweight;
            if (dbweight > 0)
            {
                lweight = (Int64)(dbweight * dec + 0.5);
            }
            else
            {
                // Zero also takes this branch, and -0.5 truncates to 0.
                lweight = (Int64)(dbweight * dec - 0.5);
            }

            return lweight;
        }

        /// <summary>
        /// Reverses the scaling, e.g. 1250 with dec 1000 gives 1.25. A dec of 0 yields an infinite
        /// or NaN double, and the cast to Decimal then throws OverflowException.
        /// </summary>
        public static Decimal TransWeight(Int64 lweight, Double dec)
        {
            Decimal dweight = (Decimal)(lweight/(Double)dec);
            return dweight;
        }
    }
}
