/*
 * Appends formatted log lines to a text file. Each write builds one line with createMessage, opens
 * the file in append mode, writes and flushes the line, and closes the file again, so no handle is
 * kept between entries. The trace and admin subclasses differ in which levels they accept and in
 * line layout.
 */
namespace ForeignMigratorCore.Logger
{
    using System;
    using System.IO;
	using System.Threading;
	using System.Globalization;

	public abstract class FileLogWriter: AbstractLogWriter
	{
		#region ctor
			public FileLogWriter(string name, string fileName):base(name)
			{
				m_fileName=fileName;
				// Creates the missing log directory up front so the first write does not fail; a bare
				// file name names none.
				string dir = Path.GetDirectoryName(fileName);
				if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
				{
					FileUtils.CreateDirectory(dir);
				}
			}
		#endregion ctor

		#region static ctor
			static FileLogWriter()
		{
		}
		#endregion

		#region methods
			private StreamWriter GetWriter()
		{
			string fileName=m_fileName;
			// Up to five attempts, with a 15 ms pause after each IOException, so the wait is about
			// 75 ms at most. If all attempts fail, StreamWriter.Null is returned and the entry is
			// discarded without an error.
			for(int i=0;i<5;i++)
			{
				try
				{
					// Only a file that did not exist gets its creation time set, and it is set
					// from its own last write time.
					if(!File.Exists(fileName))
					{
						File.Create(fileName).Close();
						FileInfo info = new FileInfo(fileName);
						info.CreationTime = info.LastWriteTime;
					}

					// FileShare.Read lets other readers open the log, but a second writer makes
					// this open fail and the attempt is retried.
					FileStream fs=new FileStream(fileName,FileMode.Append,FileAccess.Write,FileShare.Read);
					return(new StreamWriter(fs));
				}
				catch(IOException)
				{
					Thread.Sleep(15);
				}
			}
			return(StreamWriter.Null);
		}
		protected virtual string createMessage(LogLevel level, DateTime date, string message, string details)
		{
			// This gives, for example, "Warning<tab>yyyy-MM-dd HH:mm:ssZ : text". The Z is part of
			// the pattern only, and the local time is not converted.
			string line=string.Format("{0}\t{1} : {2}", 
				level.ToString(),
				date.ToString(DateTimeFormatInfo.InvariantInfo.UniversalSortableDateTimePattern),
				message
				);
			if (details!=null && details!=string.Empty)
			{
				// Line breaks are turned into spaces only when details are present. A message
				// without details keeps its line breaks.
				line=string.Format("{0} ( {1} )", line.Replace(Environment.NewLine," "), details.Replace(Environment.NewLine," "));
			}
			return line;
		}
		protected override void physicalWrite(LogLevel level, DateTime date, string message, string details)
		{
			message=createMessage(level, date, message, details);
			// Disposing the writer closes the underlying FileStream as well, which releases the
			// file for the next write.
			using(StreamWriter writer=GetWriter())
			{
				writer.WriteLine(message);
				writer.Flush();
			}
		}
		#endregion methods

		#region properties
			public string LogPath
		{ get { return m_fileName; } }
		#endregion

		private string m_fileName;
	}

	public class TraceFileLogWriter: FileLogWriter
	{
		#region ctor
			public TraceFileLogWriter(string name, string fileName):
				base(name,fileName)
		{
		}
		#endregion ctor

		#region methods
			protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level != LogLevel.Admin);
		}
		#endregion methods
	}

	public class AdminFileLogWriter: FileLogWriter
	{
		#region ctor
			public AdminFileLogWriter(string name, string fileName):
				base(name,fileName)
		{
		}
		#endregion ctor

		#region methods
			protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level==LogLevel.Admin);
		}
		
		protected override string createMessage(LogLevel level, DateTime date, string message, string details)
		{
			// Admin lines drop the level and use the invariant "G" form, which is MM/dd/yyyy
			// HH:mm:ss.
			string line=string.Format(
				"{0} : {1}",
				date.ToString("G",CultureInfo.InvariantCulture),
				message
				);
			if (details!=null && details!=string.Empty)
			{
				line=string.Format("{0} ( {1} )", line.Replace(Environment.NewLine," "), details.Replace(Environment.NewLine," "));
			}
			return line;
		}
		#endregion methods
	}
}
