/*
 * Reads INI files through kernel32's private-profile functions, copying each result into unmanaged
 * memory that a finally block frees. A single value comes back as one string. Section names and a
 * section's lines come back as a packed run of null-terminated strings, closed by an empty string.
 * For those lists the buffer is regrown in 4096-character steps while the API reports it full. The
 * buffer is then walked two bytes at a time to split the strings into an array or a
 * StringDictionary.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Specialized;

namespace Legacy.Kernel
{
	public class IniFile
	{
		public const string KERNEL32 = "kernel32.dll";

		[DllImport(KERNEL32, SetLastError=true, CharSet = CharSet.Auto)]
		public static extern uint GetPrivateProfileString(
			string AppName,
			string KeyName,
			string Default,
			IntPtr ReturnedString,
			uint nSize,
			string FileName);

		[DllImport(KERNEL32, SetLastError=true, CharSet = CharSet.Unicode)]
		public static extern uint GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, uint Size, string FileName);

		[DllImport(KERNEL32, SetLastError=true, CharSet = CharSet.Unicode)]
		public static extern uint GetPrivateProfileSection(
			string AppName,
			IntPtr lpReturnedString,
			uint Size,
			string FileName);

		public static string GetStringFromIniFile(string Section, string Key, string DefaulValue, string FileName)
		{
			// This buffer is never grown, so the API truncates any value longer than 1023
			// characters.
			uint size = 1024;
			IntPtr buffer = Marshal.AllocHGlobal( (int)size * 2 /* Unicode */);
						
			try
			{				
				IniFile.GetPrivateProfileString(Section, Key, DefaulValue, buffer, size, FileName);				
				return Marshal.PtrToStringAuto(buffer);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		
		public static string[] GetSectionNames(string FileName)
		{
			uint size = 1024 * 4;
			IntPtr buffer = Marshal.AllocHGlobal( (int)size * 2 /* Unicode */);

			try
			{
				uint result = IniFile.GetPrivateProfileSectionNames(buffer, size, FileName);
				
				// The API returns size - 2 when the list did not fit, so the loop grows the buffer
				// and retries. For example, 4096 characters is tried first, then 8192 characters,
				// which is 16384 bytes.
				while (result == size - 2)
				{
					Marshal.FreeHGlobal(buffer); // free old one
					buffer = IntPtr.Zero; // invalidate it in case of failed realloc
					
					// Grow buffer size
					size += 1024 * 4;
                    buffer = Marshal.AllocHGlobal( (int)size * 2 /* Unicode */);

					result = IniFile.GetPrivateProfileSectionNames(buffer, size, FileName);
				}

				ArrayList List = new ArrayList();
				
				IntPtr Item;
				
				Item = buffer;				

				// result counts the characters still left; each string's characters and its
				// terminator are subtracted, and an empty string at the current position ends the
				// list.
				while (result > 0 && Marshal.ReadInt16(Item) != 0)
				{
					List.Add(Marshal.PtrToStringUni(Item));
					
					while (Marshal.ReadInt16(Item) != 0 && result > 0)
					{
						Item = new IntPtr(Item.ToInt64() + 2); // Unicode is 2 bytes per character
						--result;
					}
					Item = new IntPtr(Item.ToInt64() + 2); // Go beyond Empty string "\0"
					--result;
				}

				return (string[])List.ToArray(typeof(string));
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}


		public static StringDictionary GetSection(string Section, string FileName)
		{
			uint size = 1024 * 4;
			IntPtr buffer = Marshal.AllocHGlobal( (int)size * 2 /* Unicode */);

			try
			{
				uint result = GetPrivateProfileSection(Section, buffer, size, FileName);

				while (result == size - 2)
				{
					Marshal.FreeHGlobal(buffer); // free old one
					buffer = IntPtr.Zero; // invalidate it in case of failed realloc

					// Grow buffer size
					size += 1024 * 4;
					buffer = Marshal.AllocHGlobal( (int)size * 2 /* Unicode */);

					result = IniFile.GetPrivateProfileSection(Section, buffer, size, FileName);
				}

				StringDictionary List = new StringDictionary();

				string Item;

				IntPtr Ptr = buffer;
				
				while (result > 0 && Marshal.ReadInt16(Ptr) != 0)
				{					
					Item = Marshal.PtrToStringUni(Ptr);
					
					// A line without '=' becomes a key with a null value, and "a=b=c" gives the
					// key "a" and the value "b=c". Only the first of any duplicate keys is kept,
					// and StringDictionary ignores case when comparing them.
					int Pos = Item.IndexOf('=');

					if (Pos < 0)
					{
						if (!List.ContainsKey(Item))
							List.Add(Item, null);
					}
					else
					{						
						if (!List.ContainsKey(Item.Substring(0, Pos)))
							List.Add( Item.Substring(0, Pos), Item.Substring(Pos+1) );
					}
					                
					while (Marshal.ReadInt16(Ptr) != 0 && result > 0) // Not at end of string\0
					{
						Ptr = new IntPtr(Ptr.ToInt64() + 2); // Unicode is 2 bytes per character
						--result;
					}
					Ptr = new IntPtr(Ptr.ToInt64() + 2); // Go beyond Empty string "\0"
					--result;
				}
				return List;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
