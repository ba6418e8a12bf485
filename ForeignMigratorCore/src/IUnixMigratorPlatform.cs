/*
 * Supplies what a Unix agent needs: agent file names, source and target folders, quick-info and
 * dump script names with their arguments, and the names of the result files. GetUnixAgent binds an
 * agent to a session and a connection.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	public interface IUnixMigratorPlatform
	{
		IAgent GetUnixAgent(System.Guid sessionKey, IUnixConnection unixConnection);
        Hashtable GetAgentFileNames();

		string AgentSourceFolder { get; }
		string AgentTargetFolder { get; }

		string AgentQuickInfoScript { get; }
		string AgentQuickInfoScriptArgs { get; }

		string AgentDumpSelectedScript(ArrayList selectedClients, ArrayList selectedDomains);
		string AgentDumpSelectedScriptArgs(ArrayList selectedClients, ArrayList selectedDomains);
		string AgentDumpAllScript();
		string AgentDumpAllScriptArgs();

		string AgentQuickInfoFile { get; }
		string AgentDumpFile { get; }
		string AgentDumpStatusFile { get; }
		string AgentXsltFile { get; }
	}
}
