using System;
using System.IO;
using System.Management;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography;




using System.Data;

namespace ForeignMigratorCore
{
	/// <summary>
	///  ласс дл€ работы с бэкапом хостинговой платформы, упрощает создание tgz файла
	/// </summary>	
	public class HostingServiceBackup
	{
		/// <summary>
		/// ”конструктор
		/// </summary>
		/// <param name="destDir">хранит путь к папке назначени€, куда сохран€етс€ tgz файл</param>
		public HostingServiceBackup(string destDir)
		{
			// Every instance starts from the same folder under the temp path, so two backups
			// running at once share one staging tree.
			rootDir = Path.Combine(Path.GetTempPath(), @"hosting service/");
			this.destDir = destDir;
		}

		private string destDir;
		private string rootDir;
		private string domainName;


		/// <summary>
		/// «аполн€ем значение domainName, предварительно добавив в m_rootDir папку с названием домена
		/// </summary>
		public string DomainName
		{
			get {return domainName;}
			set
			{
				// Each non-null set appends to rootDir rather than replacing it, so setting the
				// name twice nests the folders; only Clear resets the root.
				domainName = value;
				if (domainName != null)
					rootDir = Path.Combine(rootDir, domainName);
			}
		}


		/// <summary>
		/// —оздаем директорию в которую будем сохран€ть домен
		/// </summary>
		public void CreateRootDir()
		{
			// Creates the whole chain of folders, including the domain folder added by DomainName.
			if (!Directory.Exists(@rootDir))
				Directory.CreateDirectory(@rootDir);
		}


		/// <summary>
		/// ”дал€ем все файлы из приемной папки
		/// </summary>
		public void Clear()
		{
			try
			{
				if (Directory.Exists(@rootDir))
				{
					try
					{
						// A recursive delete can fail, for example on read-only entries; the
						// fallback then deletes level by level.
						Directory.Delete(@rootDir, true);
					}
					catch
					{
						DeleteDirectory(@rootDir);
					}
				}

				// Resets the root to the bare staging folder, so DomainName must be set again
				// before the next domain is added.
				rootDir = Path.Combine(Path.GetTempPath(), @"hosting service/");
			}
			catch(Exception ex)
			{
				rootDir = Path.Combine(Path.GetTempPath(), @"hosting service/");
				// Resets the root here too, so a failed delete still leaves the object ready for
				// the next domain.
				Msc.HandleException(ex, true, true);
			}
		}


		/// <summary>
		/// ƒобовление файла по указанному пути в приемную папку
		/// </summary>
		/// <param name="sourceFile">путь к исходному файлу дл€ добавлени€</param>
		/// <param name="relativeTargetFile">путь к файлу в приемной дирректории</param>
		public void AddFile(string sourceFile, string relativeTargetFile)
		{
			try
			{
				// если путь к файлу назначени€ содержит каталоги то создаем их в приемной папке 
				string ParentDirectory = Path.GetDirectoryName(relativeTargetFile);
				// A bare file name gives an empty parent, and combining it with the root names the
				// root itself, which already exists.
				if (ParentDirectory != null)
				{
					string parentDir = Path.Combine(rootDir, ParentDirectory);
					if (!Directory.Exists(parentDir))
						Directory.CreateDirectory(parentDir);
				}

				// Overwrites any file already staged at the same relative path.
				File.Copy(sourceFile, Path.Combine(rootDir, relativeTargetFile), true);
			}
			catch(Exception ex)
			{
				Msc.HandleException(ex, true, true);
			}
		}


		/// <summary>
		/// добавлени€ директории по указанному пути
		/// </summary>
		/// <param name="sourceDirectory">путь к исходной директории дл€ добавлени€</param>
		/// <param name="relativeTargetDirectory">путь к файлу в приемной дирректории</param>
		public void AddDirectory(string sourceDirectory, string relativeTargetDirectory)
		{
			try
			{
				// Junctions and other reparse folders are logged and skipped, so a link cannot
				// pull the same tree in twice or loop back on itself.
				if (FileUtils.IsReparseDir(sourceDirectory))
				{
					string seeLogMsg = CoreLocalization.GetString("WRG_SKIP_JUNCTION", sourceDirectory, FileUtils.GetReparseDirTarget(sourceDirectory));
					Logger.Logger.Admin(seeLogMsg);
					Logger.Logger.Debug(seeLogMsg);
					return;
				}
			}
			catch (Exception ex)
			{
				// If the reparse check itself fails, the folder is skipped quietly rather than
				// copied.
				Logger.Logger.IgnoreError(ex);
				return;
			}

			try
			{
				Directory.CreateDirectory(Path.Combine(rootDir, relativeTargetDirectory));

				DirectoryInfo di = new DirectoryInfo(sourceDirectory);

				if (Directory.Exists(sourceDirectory))
				{
					// The file and folder lists are each read twice; the loop count comes from the
					// first read and the items from the second.
					int count = di.GetFiles().Length;
					if (count!=0)
					{
						FileInfo[] arrFiles = di.GetFiles();
						for (int i=0; i<count; i++)
						{
							AddFile(arrFiles[i].FullName, Path.Combine(relativeTargetDirectory, @arrFiles[i].Name));
						}
					}

					count = di.GetDirectories().Length;
					if (count!=0)
					{
						DirectoryInfo[] arrDirs = di.GetDirectories();
						for (int i=0; i<count; i++)
						{
							// Recurses with the target path extended by one level, so the staged
							// tree mirrors the source tree.
							AddDirectory(arrDirs[i].FullName ,Path.Combine(relativeTargetDirectory, @arrDirs[i].Name));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, true, true);
			}
		}


		/// <summary>
		/// —оздаем tgz arhive
		/// </summary>
		public void Backup()
		{
			try
			{
				if (Directory.Exists(@rootDir))
				{
					// An empty staging folder yields no archive, but it is still cleared.
					if (Directory.GetFileSystemEntries(@rootDir).Length!=0)
					{
						// For example, domain "example.com" gives "<destDir>/example.com.tgz".
						string fileName = Path.Combine(destDir, domainName+@".tgz");
						using(TgzArchive tgz=new TgzArchive())
						{
							tgz.CreateTgzArchiveFromDirectory(fileName, rootDir, false);
						}
					}
					Clear();
				}
				else
				{
					// A missing staging folder is reported with the folder path added to the
					// standard message.
					Exception ex = new Exception(new DirectoryNotFoundException().Message+"("+rootDir+")");
					Msc.HandleException(ex, false, true);
				}
			}
			catch(Exception ex)
			{
				Msc.HandleException(ex, true, true);
			}
		}


		/// <summary>
		/// Children must be removed before their parent, because the final delete is not recursive.
		/// </summary>
		private void DeleteDirectory(string path)
		{
			{
				string[] files = Directory.GetFiles(path);
				foreach (string filename in files)
				{
					File.Delete(filename);
				}
			}
			{
				string[] dirs = Directory.GetDirectories(path);
				foreach (string dir in dirs)
				{
					DeleteDirectory(dir);
				}
				Directory.Delete(path, false);
			}
		}
	}
}
