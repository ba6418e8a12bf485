using System;
using System.Diagnostics;

namespace ForeignMigratorCore.ZalnotorData
{
	/// <summary>
	/// The factory used when no panel version is found: it creates no panel data, and its
	/// instance runs programs as the current user.
	/// </summary>
	public class EmptyZalnotorObjectFactory : IZalnotorObjectFactory
	{
		/// <summary>
		/// Every member that needs panel data throws with this message.
		/// </summary>
		private const string NoPanel = "Zalnotor is not found on this computer.";

		public IClientTemplate CreateClientTemplate(int id) { throw new InvalidOperationException(NoPanel); }
		public IClientTemplate CreateClientTemplate(string templateName) { throw new InvalidOperationException(NoPanel); }
		public IDomainTemplate CreateDomainTemplate(int id) { throw new InvalidOperationException(NoPanel); }
		public IDomainTemplate CreateDomainTemplate(string templateName) { throw new InvalidOperationException(NoPanel); }
		public IDomainTemplate CreateDomainTemplate(string clientName, string templateName) { throw new InvalidOperationException(NoPanel); }
		public IIpAddressPool CreateIpAddressPool(int id) { throw new InvalidOperationException(NoPanel); }
		public IIpAddressPool CreateClientIpAddressPool(string clientLogin) { throw new InvalidOperationException(NoPanel); }
		public IIpAddressPool CreateClientTemplateIpAddressPool(string templateName) { throw new InvalidOperationException(NoPanel); }
		public ILogRotation CreateLogRotation(int id) { throw new InvalidOperationException(NoPanel); }
		public IZalnotorParams CreateZalnotorParams() { throw new InvalidOperationException(NoPanel); }
		public ILimits CreateLimits() { throw new InvalidOperationException(NoPanel); }
		public IUserDatabases UserDatabases { get { throw new InvalidOperationException(NoPanel); } }

		public IPsaInstance GetPsaInstance()
		{
			return new EmptyPsaInstance();
		}

		private class EmptyPsaInstance : IPsaInstance
		{
			/// <summary>
			/// Runs the program directly as the current user, with userDir as the working
			/// directory. Only standard output is captured.
			/// </summary>
			public uint RunAsAdmin(string application, string parameters, string userDir, out string Output)
			{
				ProcessStartInfo info = new ProcessStartInfo(application, parameters);
				info.WorkingDirectory = userDir;
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				using (Process process = Process.Start(info))
				{
					// Output is read to the end before WaitForExit. Otherwise a child that fills
					// the pipe buffer would never exit.
					Output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					// A negative exit code wraps: -1 becomes 4294967295.
					return (uint)process.ExitCode;
				}
			}

			/// <summary>
			/// There is no panel to elevate through: nothing is run and Done stays false.
			/// </summary>
			public int RunAsAdmin(ref bool Done)
			{
				Done = false;
				return 0;
			}

			/// <summary>
			/// These members do not throw. They report no user, null directories and zero limits.
			/// </summary>
			public bool UserExists(string userName) { return false; }
			public string PsaRootDirectory { get { return null; } }
			public string PsaVHostDirectory { get { return null; } }
			public string TomCatDirectory { get { return null; } }
			public string MySqlBinDirectory { get { return null; } }
			/// <summary>
			/// Unlike the members around it, this one throws.
			/// </summary>
			public MigrationInfoBase CreateMigrationInfo() { throw new InvalidOperationException(NoPanel); }
			public int MaxClientsCount { get { return 0; } }
			public int MaxDomainsCount { get { return 0; } }
			public int MaxWebUsersCount { get { return 0; } }
			public int MaxMailNamesCount { get { return 0; } }
		}
	}
}
