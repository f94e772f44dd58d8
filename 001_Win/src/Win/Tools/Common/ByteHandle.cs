/*
 * Byte-array helpers, used as extension or static calls, that slice and reverse arrays and convert
 * between integers, strings and bytes. The integer-to-bytes methods write the least significant
 * byte first. ArByteToLong and BytesToLong read the first byte as the most significant. Bytes
 * produced by one side therefore need ReverseByte before the other side reads them back to the
 * same number. Zero converts to a single 0x00 byte in every integer-to-bytes method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class ByteHandle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ReverseByte(this byte[] arByte)
        {
            // Builds a new reversed array and leaves the input array as it was.
            return arByte.Reverse().ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] SubArByte(this byte[] arByte, int inStart, int inLenght)
        {
            // A request that runs past the end gives an empty array instead of throwing. With a
            // 5-byte input, start 1 and length 4 copies bytes 1 to 4, while start 2 and length 4
            // returns empty.
            if (inStart >= arByte.Length || inStart + inLenght > arByte.Length)
            {
                return new byte[0] { };
            }
            byte[] arByteSub = new byte[inLenght];
            Array.Copy(arByte, inStart, arByteSub, 0, arByteSub.Length);

            return arByteSub;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long ArByteToLong(byte[] arByte)
        {
            // Big-endian read: {0x01, 0x02} becomes 0x0102, which is 258. An empty array gives 0.
            long lonReturn = 0;
            if (arByte.Length > 0)
            {
                lonReturn = arByte[0];
            }

            for (int i = 1; i < arByte.Length; i = i + 1)
            {
                lonReturn = lonReturn << 8;
                if (i >= 8)
                {
                    break;
                }

                lonReturn = lonReturn | (long)(arByte[i] & 0xff);
            }
            return lonReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] IntToArByte(int inInt, int inLength)
        {
            // Writes exactly inLength bytes, least significant first, and raises inLength to 1
            // when it is below 1. For example, 0x1234 with length 3 gives {0x34, 0x12, 0x00}. A
            // zero value ignores inLength and yields one byte.
            if (inInt != 0)
            {
                List<byte> liByte = new List<byte>();
                if (inLength < 1)
                {
                    inLength = 1;
                }
                for (int i = 0; i < inLength; i++)
                {
                    liByte.Add((byte)((inInt >> i * 8) & 0x000000FF));
                }

                return liByte.ToArray();
            }
            else
            {
                return new byte[] { 0x00 };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] IntToArByte(int inInt)
        {
            // Emits only as many bytes as the value needs, least significant first, so 0x1234
            // gives {0x34, 0x12}.
            if (inInt != 0)
            {
                List<byte> liByte = new List<byte>();
                while (true)
                {
                    liByte.Add((byte)(inInt & 0x000000FF));
                    // The unsigned shift brings in zero bits, so a negative value still reaches
                    // zero. For example, -1 ends after four 0xFF bytes.
                    inInt = (int)((uint)inInt >> 8);
                    if (inInt < 1)
                    {
                        break;
                    }
                    if (liByte.Count == 9)
                    {
                        break;
                    }
                }

                return liByte.ToArray();
            }
            else
            {
                return new byte[] { 0x00 };

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] StringToArByte(string strString)
        {
            // Casts each char to a byte and keeps only its low 8 bits, giving one byte per
            // character with no text encoding applied.
            return strString.ToCharArray().Select(p => (byte)p).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CharToArByte(char cChar)
        {
            // Uses the same single-byte truncation as StringToArByte.
            return new byte[] { (byte)cChar };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] LongToArByte(long lonLong)
        {
            // Uses the same scheme as IntToArByte(int) over 64 bits, so -1 ends after eight 0xFF
            // bytes.
            if (lonLong != 0)
            {
                List<byte> liByte = new List<byte>();
                while (true)
                {
                    liByte.Add((byte)(lonLong & 0x00000000000000FF));
                    lonLong = (long)((ulong)lonLong >> 8);
                    if (lonLong < 1)
                    {
                        break;
                    }
                    if (liByte.Count == 9)
                    {
                        break;
                    }
                }

                return liByte.ToArray();
            }
            else
            {
                return new byte[] { 0x00 };

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long BytesToLong(byte[] arByte)
        {
            // Performs the same big-endian read as ArByteToLong.
            long lonReturn = 0;
            if (arByte.Length > 0)
            {
                lonReturn = arByte[0];
            }

            for (int i = 1; i < arByte.Length; i = i + 1)
            {
                lonReturn = lonReturn << 8;
                if (i >= 8)
                {
                    break;
                }

                lonReturn = lonReturn | (long)(arByte[i] & 0xff);
            }
            return lonReturn;
        }
    }
}
