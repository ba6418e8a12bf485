/*
 * Converts GUIDs between two text forms: braces with uppercase hex except in the third group, and
 * the plain hyphenated form.
 */
using System;

namespace ForeignMigratorCore
{
	public class GuidFormatConverter
	{
		public static string ToXMLFormat(string guid)
		{
			// Null, empty and unparsable strings all raise ArgumentException; for an unparsable
			// string it wraps the FormatException.
			if (null == guid || guid == String.Empty) throw new ArgumentException("guid");
			Guid g;
			try
			{
				g = new Guid(guid);
			}
			catch (FormatException xa)
			{
				throw new ArgumentException("guid", xa);
			}

			return ToXMLFormat(g);
		}

		public static string ToXMLFormat(Guid guid)
		{
			// For example, {0a1b2c3d-4e5f-6a7b-8c9d-0e1f2a3b4c5d} becomes
			// {0A1B2C3D-4E5F-6a7b-8C9D-0E1F2A3B4C5D}.
			string[] splitted = guid.ToString("B").ToUpper().Split('-');
			splitted[2] = splitted[2].ToLower();
			return String.Join("-", splitted);
		}


		public static string ToDbFormat(string guid)
		{
			if (null == guid || guid == String.Empty) throw new ArgumentException("guid");
			Guid g;
			try
			{
				g = new Guid(guid);
			}
			catch (FormatException xa)
			{
				throw new ArgumentException("guid", xa);
			}

			return ToDbFormat(g);
		}

		public static string ToDbFormat(Guid guid)
		{
			// The "D" format gives 32 lowercase hex digits in hyphenated groups, without braces.
			return guid.ToString("D");
		}
	}
}
