// Stand-in for the third-party library realdev.net.idna (DnsIDNA, IDNAException), which no package
// registry serves: the conversions hand on to System.Globalization.IdnMapping.
using System;
using System.Globalization;

namespace realdev.net.idna
{
	public class IDNAException : Exception
	{
		public IDNAException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public class DnsIDNA
	{
		public static string toASCII(string name)
		{
			try
			{
				return new IdnMapping().GetAscii(name);
			}
			catch (ArgumentException e)
			{
				throw new IDNAException(e.Message, e);
			}
		}

		public static string toUnicode(string name)
		{
			try
			{
				return new IdnMapping().GetUnicode(name);
			}
			catch (ArgumentException e)
			{
				throw new IDNAException(e.Message, e);
			}
		}
	}
}
