/*
 * Converts between byte arrays and hexadecimal strings of two characters per byte, accepting
 * either letter case and writing upper case.
 */
using System;

namespace CrossSysAgentSup
{
	/// <summary>
	/// This is a helpful class describing the conversion from hex strings to byte arrays and back
	/// </summary>
	public class HexString
	{
		private HexString()
        {            
		}

		private static char[] hexDigits = { 
											'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 
											'A', 'B', 'C', 'D', 'E', 'F' 
										  };

		public static byte [] HexStringToBytes(string hexString) 
		{
			if( hexString == null)
				throw new ArgumentNullException("hexString");

			// check length
			if ( (hexString.Length/2) * 2 != hexString.Length )
				throw new FormatException();

			char[] value = hexString.ToUpper().ToCharArray();
					
			// Every character is checked before any conversion, so bad input fails with nothing
			// half built.
			foreach (char x in value)
				if (Array.IndexOf(hexDigits, x) == -1)
					throw new FormatException();

			// should be no exceptions here
			byte[] bytes = new byte[value.Length / 2];

			for (int i = 0; i < value.Length; i += 2)
			{
				int highvalue = Array.IndexOf(hexDigits, value[i]);
				int lowvalue = Array.IndexOf(hexDigits, value[i+1]);
				// Example: "0a" becomes "0A", giving 0 << 4 | 10 = 10.
				bytes[i/2] = (byte)((highvalue & 0xF) << 4 | (lowvalue & 0xF));
			}

			return bytes;
		}		

		public static string BytesToHexString(byte[] bytes)
		{
			if( bytes == null)
				throw new ArgumentNullException("bytes");

			char[] chars = new char[bytes.Length * 2];

			for (int i = 0; i < bytes.Length; i++)
			{
				int value = bytes[i];
				// The high nibble indexes the first character: 255 gives "FF", 10 gives "0A".
				chars[i * 2]     = hexDigits[value >> 4];
				chars[i * 2 + 1] = hexDigits[value & 0xF];
			}
			return new string(chars);
		}
	}
}
