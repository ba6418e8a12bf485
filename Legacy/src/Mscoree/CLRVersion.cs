/*
 * Asks mscoree for the runtime version string and throws if the HRESULT is a failure. It then
 * parses the first run of digits and dots into a Version, or returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Legacy.Mscoree
{
	public class CLRVersion
	{
		[DllImport("Mscoree", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
		public extern static int GetCORVersion(StringBuilder pbuffer, int cchBuffer, out int dwlength);

		public static Version GetCORVersion()
		{
			StringBuilder Buffer = new StringBuilder(20);
			int Length;
			int Result = GetCORVersion(Buffer, Buffer.Capacity, out Length);

			if (Result != 0)
				Marshal.ThrowExceptionForHR(Result);

			// For a string such as "v2.0.50727", the captured value is "2.0.50727".
			Match Group = Regex.Match(Buffer.ToString(), @"(?<Ver>[\d\.]+)");
			Group Ver = Group.Groups["Ver"];

			if (Ver != null)
				if (Ver.Captures.Count > 0)
				{
					Capture Value = Ver.Captures[0];
					return new Version(Value.Value);
				}

			return null;
		}
	}
}
