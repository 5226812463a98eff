/*
 * Converts byte arrays to lowercase hexadecimal text and back, two characters per byte with the
 * high four bits first; decoding accepts either letter case.
 */
using System;

namespace pdfMachineMerge
{
	// simple class to convert byte arrays to strings and back again
	class HexStr
	{
		private static Char[] hexChars = new Char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};	

		private static Char encodeOneHexChar(byte b)
		{
			// Only values 0 to 15 are accepted; encode masks each byte into two 4-bit halves, so
			// it never trips this check.
			if (b >= hexChars.Length) throw new Exception("Cannot be encoded by a hex char");
			return hexChars[b];
		}

		public static String encode(byte[] input)
		{
			string result = "";
			for (int i = 0; i < input.Length; i++)
			{
				// For example, 0x3C gives "3" from its upper four bits and "c" from its lower
				// four.
				result += encodeOneHexChar((byte)((input[i] & 0xF0) >> 4)).ToString();
				result += encodeOneHexChar((byte)(input[i] & 0x0F)).ToString();
			}
			return result;
		}

		private static byte decodeOneHexChar(Char c)
		{
			if (c >= '0' && c <= '9')
				return ((byte)((c - '0')));
			if (c >= 'a' && c <= 'f')
				return ((byte)((10 + (c - 'a'))));
			if (c >= 'A' && c <= 'F')
				return ((byte)((10 + (c - 'A'))));
			throw new Exception("Illegal hex char");
		}

		public static byte[] decode(String input)
		{
			// An odd-length input throws, because the last pair reads past the end of the string.
			// For example, "3C" decodes to 3 << 4 = 48 plus 12, giving 60.
			byte[] result = new byte[input.Length / 2];
			int i_result = 0;
			for (int i = 0; i < input.Length; i += 2)
			{
				byte value = (byte)((decodeOneHexChar(input[i])) << 4);
				value += decodeOneHexChar(input[i + 1]);
				result[i_result++] = value;

			}
			return result;
		}
	}
}
