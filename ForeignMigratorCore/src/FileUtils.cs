using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ForeignMigratorCore
{
	/// <summary>
	/// File and directory helpers used across the migrator. Reparse points are NTFS junctions on
	/// Windows and symbolic links elsewhere.
	/// </summary>
	public static class FileUtils
	{
		public static bool IsFileExists(string path)
		{
			return File.Exists(path);
		}

		public static bool IsDirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public static void CreateDirectory(string path)
		{
			CreateDirectory(path, false);
		}

		/// <summary>
		/// Creates the directory; with <paramref name="clean"/> an existing one is emptied first.
		/// </summary>
		public static void CreateDirectory(string path, bool clean)
		{
			if (clean && Directory.Exists(path))
				RemoveDirectory(path, true);
			Directory.CreateDirectory(path);
		}

		public static string[] GetFiles(string directory)
		{
			return Directory.GetFiles(directory);
		}

		public static string[] GetFiles(string directory, string mask)
		{
			return Directory.GetFiles(directory, mask);
		}

		public static string[] GetDirectories(string directory)
		{
			return Directory.GetDirectories(directory);
		}

		public static void DeleteFile(string path)
		{
			if (!File.Exists(path))
				return;
			// File.Delete refuses read-only files, so the attributes are reset first.
			File.SetAttributes(path, FileAttributes.Normal);
			File.Delete(path);
		}

		/// <summary>
		/// Removes a directory. A reparse point is removed as a link, its target is left alone.
		/// </summary>
		public static void RemoveDirectory(string directory, bool recursive)
		{
			// Checked before any recursion, so the contents of a link target are never deleted.
			if (IsReparseDir(directory))
			{
				// On Unix a symbolic link is removed as a file. The trailing slash is trimmed,
				// because with it the path would resolve to the target.
				if (Path.DirectorySeparatorChar == '/')
					File.Delete(directory.TrimEnd('/'));
				else
					Directory.Delete(directory, false);
				return;
			}
			if (recursive)
			{
				foreach (string file in GetFiles(directory))
					DeleteFile(file);
				foreach (string subdir in GetDirectories(directory))
					RemoveDirectory(subdir, true);
			}
			Directory.Delete(directory, false);
		}

		public static void CopyFile(string source, string destination)
		{
			CopyFile(source, destination, true);
		}

		public static void CopyFile(string source, string destination, bool overwrite)
		{
			string dir = Path.GetDirectoryName(destination);
			// GetDirectoryName gives "" for a bare file name, and then nothing is created.
			if (dir.Length > 0)
				Directory.CreateDirectory(dir);
			File.Copy(source, destination, overwrite);
		}

		/// <summary>
		/// Copies the files of a directory, without its subdirectories.
		/// </summary>
		public static void CopyDirectoryFiles(string source, string destination)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in GetFiles(source))
				CopyFile(file, Path.Combine(destination, Path.GetFileName(file)), true);
		}

		public static void CopyDirectory(string source, string destination, bool overwrite)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in GetFiles(source))
				CopyFile(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
			foreach (string subdir in GetDirectories(source))
				CopyDirectory(subdir, Path.Combine(destination, Path.GetFileName(subdir)), overwrite);
		}

		public static void MoveFile(string source, string destination)
		{
			MoveFile(source, destination, false);
		}

		public static void MoveFile(string source, string destination, bool overwrite)
		{
			if (overwrite)
				DeleteFile(destination);
			// Without overwrite, File.Move throws if the destination exists.
			File.Move(source, destination);
		}

		public static void MoveDirectory(string source, string destination)
		{
			MoveDirectory(source, destination, true);
		}

		/// <summary>
		/// Moves a directory. When the destination exists, its content is merged with the
		/// source's; <paramref name="overwrite"/> says whether files already there are replaced.
		/// </summary>
		public static void MoveDirectory(string source, string destination, bool overwrite)
		{
			// Trimmed so that GetDirectoryName("a/b/") gives "a", not "a/b".
			source = source.TrimEnd('/', '\\');
			destination = destination.TrimEnd('/', '\\');
			if (!Directory.Exists(destination))
			{
				string parent = Path.GetDirectoryName(destination);
				if (parent.Length > 0)
					Directory.CreateDirectory(parent);
				// Directory.Move needs the parent to exist and the destination to be absent.
				Directory.Move(source, destination);
				return;
			}
			foreach (string file in GetFiles(source))
			{
				string target = Path.Combine(destination, Path.GetFileName(file));
				// A skipped source file is still deleted by the final RemoveDirectory.
				if (File.Exists(target) && !overwrite)
					continue;
				MoveFile(file, target, true);
			}
			foreach (string subdir in GetDirectories(source))
				MoveDirectory(subdir, Path.Combine(destination, Path.GetFileName(subdir)), overwrite);
			RemoveDirectory(source, true);
		}

		public static bool IsReparseDir(string directory)
		{
			// With a trailing separator the path would resolve through the link, and the
			// attributes would be the target's.
			DirectoryInfo info = new DirectoryInfo(directory.TrimEnd('/', '\\'));
			return info.Exists && (info.Attributes & FileAttributes.ReparsePoint) != 0;
		}

		/// <summary>
		/// The full path a junction or symbolic link points at, or null for a plain directory.
		/// </summary>
		public static string GetReparseDirTarget(string directory)
		{
			if (!IsReparseDir(directory))
				return null;
			directory = directory.TrimEnd('/', '\\');
			if (Path.DirectorySeparatorChar == '/')
			{
				// readlink returns a byte count without a terminating zero, hence the explicit
				// length. A longer target is cut to 4096 bytes.
				byte[] buffer = new byte[4096];
				int length = readlink(directory, buffer, buffer.Length);
				if (length < 0)
					return null;
				string target = Encoding.UTF8.GetString(buffer, 0, length);
				// A relative target is resolved against the link's folder: link /srv/a/data to
				// "../b" gives /srv/b. An absolute target is kept as it is.
				return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(directory), target));
			}
			IntPtr handle = CreateFile(directory, 0, 7, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero);
			// CreateFile returns -1 as its invalid handle on failure.
			if (handle == new IntPtr(-1))
				return null;
			try
			{
				StringBuilder path = new StringBuilder(4096);
				uint size = GetFinalPathNameByHandle(handle, path, (uint)path.Capacity, 0);
				if (size == 0)
					return null;
				string result = path.ToString();
				// Strips the long-path prefix: "\\?\C:\data" becomes "C:\data".
				return result.StartsWith(@"\\?\") ? result.Substring(4) : result;
			}
			finally
			{
				// Released in finally, so the early return also closes the handle.
				CloseHandle(handle);
			}
		}

		/// <summary>
		/// The path of <paramref name="path"/> relative to <paramref name="basePath"/>, with ".."
		/// segments when it lies outside it; "." for the base itself.
		/// </summary>
		public static string ReletivePath(string basePath, string path)
		{
			char separator = Path.DirectorySeparatorChar;
			// Backslashes become '/' so both separators split the same way. Base "/srv/a/b" with
			// path "/srv/c" gives "../../c". Base "/srv/a" with path "/srv/a/x/y" gives "x/y".
			string[] baseParts = Path.GetFullPath(basePath).Replace('\\', '/').TrimEnd('/').Split('/');
			string[] parts = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/').Split('/');
			// Parts compare case-insensitively only where the separator is a backslash.
			bool ignoreCase = separator == '\\';
			int common = 0;
			while (common < baseParts.Length && common < parts.Length &&
				string.Compare(baseParts[common], parts[common], ignoreCase) == 0)
				common++;
			StringBuilder result = new StringBuilder();
			for (int i = common; i < baseParts.Length; i++)
				result.Append("..").Append(separator);
			for (int i = common; i < parts.Length; i++)
				result.Append(parts[i]).Append(separator);
			// Drops the trailing separator. An empty result means both paths are the same.
			return result.Length == 0 ? "." : result.ToString(0, result.Length - 1);
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int readlink(string path, byte[] buffer, int size);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr security,
			uint creation, uint flags, IntPtr template);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern uint GetFinalPathNameByHandle(IntPtr handle, StringBuilder path, uint size, uint flags);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
