// Stand-in for the target panel's psabackup library: the restore environment (CommonEnv,
// CommonRestoreEnv) with the panel database, the panel's command-line utilities and the actions
// queued for the phases of a commit, plus the progress and action interfaces.
using System;
using System.Collections;
using System.IO;
using psaobsolete;
using psacommon;

namespace psabackup
{
	/// <summary>
	/// The phases of a commit in which a queued action runs. The server configuration, in-place
	/// install, execution and full-migration phases are steps of the domain, transaction, commit
	/// and last-minute phases.
	/// </summary>
	[Flags]
	public enum CustomActionPhase
	{
		PreDomainCommit = 0x0001,
		PostDomainCommit = 0x0002,
		PreTransactionActions = 0x0004,
		PostDomainActions = 0x0008,
		PostTransactionActions = 0x0010,
		PreCommit = 0x0020,
		PreLastMinuteCommit = 0x0040,
		PreLastMinuteUndo = 0x0080,
		PreLastMinuteCommitNotTransactional = 0x0100,
		PostLastMinuteCommitNotTransactional = 0x0200,
		PPHASE_SERVER_CONFIGURATION = PostDomainCommit,
		InplaceInstall = PreTransactionActions,
		EXECUTION = PreCommit,
		FULL_HOSTING_MIGRATION = PreLastMinuteCommit
	}

	public interface ICustomAction
	{
		CustomActionPhase phases { get; }
		void doAction(CommonEnv env);
		ulong cost { get; }
		string description { get; }
	}

	public interface ITask : IDisposable
	{
	}

	public class TaskNull : ITask
	{
		public void Dispose()
		{
		}
	}

	public interface ITaskProgress
	{
		ITask startTask(string name);
		void showError(string message, string details);
		bool showWarning(string message, string details);
		void undoCost(ulong cost);
		void addCost(ulong cost);
		void delCost(ulong cost);
		void disableCancel();
		void enableCancel();
		void addLog(string message);
	}

	/// <summary>
	/// A part of a dump (the restore environments of this program get none).
	/// </summary>
	public class DumpTag
	{
	}

	/// <summary>
	/// The restore would make a client hold more than its limits allow.
	/// </summary>
	public class ClientLimitExceededException : Exception
	{
		public ClientLimitExceededException(string message) : base(message)
		{
		}
	}

	public class CreateDirectoryAction : ICustomAction
	{
		private readonly CustomActionPhase m_phases;
		private readonly string m_path;

		public CreateDirectoryAction(CustomActionPhase phases, string path)
		{
			m_phases = phases;
			m_path = path;
		}

		public CustomActionPhase phases { get { return m_phases; } }
		public ulong cost { get { return 1; } }
		public string description { get { return "Create directory " + m_path; } }

		public void doAction(CommonEnv env)
		{
			Directory.CreateDirectory(m_path);
		}
	}

	/// <summary>
	/// Runs a panel utility; undoUtil (with undoArgs), when given, undoes it.
	/// </summary>
	public class ExecUtilAction : ICustomAction
	{
		private readonly CustomActionPhase m_phases;
		private readonly string m_description;
		private readonly string m_util;
		private readonly string m_args;
		private readonly string m_undoUtil;
		private readonly string m_undoArgs;

		public ExecUtilAction(CustomActionPhase phases, string description, string util, string args, string undoUtil, string undoArgs)
		{
			m_phases = phases;
			m_description = description;
			m_util = util;
			m_args = args;
			m_undoUtil = undoUtil;
			m_undoArgs = undoArgs;
		}

		public CustomActionPhase phases { get { return m_phases; } }
		public ulong cost { get { return 1; } }
		public string description { get { return m_description; } }

		public void doAction(CommonEnv env)
		{
			if (m_util != null)
				env.execUtil(m_util, m_args);
		}

		internal bool hasUndo
		{
			get { return m_undoUtil != null; }
		}

		internal void undo(CommonEnv env)
		{
			env.execUtil(m_undoUtil, m_undoArgs);
		}
	}

	public abstract class CommonEnv
	{
		private readonly PSAMySQLDatabase m_db = new PSAMySQLDatabase();
		private ITaskProgress m_taskProgress = null;
		/// <summary>
		/// The queued actions; an action's id is its position + 1.
		/// </summary>
		private ArrayList m_actions = new ArrayList();
		private ArrayList m_executed = new ArrayList();
		private int m_lastExecutedActionId = 0;

		public PSAMySQLDatabase db
		{
			get { return m_db; }
		}

		public ITaskProgress TaskProgress
		{
			get { return m_taskProgress; }
			set { m_taskProgress = value; }
		}

		public abstract void addLog(string message);

		/// <summary>
		/// Runs the panel utility util (admin/bin of the panel) with args; throws when it fails.
		/// </summary>
		public void execUtil(string util, string args)
		{
			addLog(string.Format("Execute {0} {1}", util, args));
			string binDir = Path.Combine(Path.Combine(psa.getInstance()["PRODUCT_ROOT_D"], "admin"), "bin");
			ExecUtils.ExecResult result = ExecUtils.execExtUtil(util, args, null, null, true, binDir);
			if (result.ExitCode != 0)
				throw new Exception(string.Format("{0} {1} failed with exit code {2}: {3}", util, args, result.ExitCode, result.OutputString));
		}

		/// <summary>
		/// Whether the panel has the component (its components table).
		/// </summary>
		public bool ComponentInstalled(string name)
		{
			QueryBuilder query = new QueryBuilder(db);
			query.add("name", name, true);
			using (PSAMySQLRecordSet rs = query.query("COUNT(*)", "components"))
			{
				return rs.next() && rs[0] != "0";
			}
		}

		public void addCustomAction(ICustomAction action)
		{
			m_actions.Add(action);
		}

		/// <summary>
		/// Runs util with args when the domains are committed.
		/// </summary>
		public void AddExecUtilAction(string description, string util, string args)
		{
			addCustomAction(new ExecUtilAction(CustomActionPhase.PostDomainCommit, description, util, args, null, null));
		}

		/// <summary>
		/// Runs util with args when the actions done for the domains are undone.
		/// </summary>
		public void AddExecUndoUtilAction(string description, string util, string args)
		{
			addCustomAction(new ExecUtilAction(CustomActionPhase.PostDomainActions, description, null, null, util, args));
		}

		/// <summary>
		/// Runs util with args after the restore is committed.
		/// </summary>
		public void AddExecUtilActionAfterRestore(string description, string util, string args)
		{
			addCustomAction(new ExecUtilAction(CustomActionPhase.PostLastMinuteCommitNotTransactional, description, util, args, null, null));
		}

		public int lastExecutedActionId
		{
			get { return m_lastExecutedActionId; }
		}

		public void executeActions(CustomActionPhase phase)
		{
			executeActions(phase, phase);
		}

		/// <summary>
		/// Runs, in the order queued, the actions not run yet of phase and of the phases in mask;
		/// the first that fails stops the run with its exception.
		/// </summary>
		public void executeActions(CustomActionPhase phase, CustomActionPhase mask)
		{
			for (int i = 0; i < m_actions.Count; i++)
			{
				ICustomAction action = (ICustomAction)m_actions[i];
				if ((action.phases & (phase | mask)) == 0 || m_executed.Contains(action))
					continue;
				m_lastExecutedActionId = i + 1;
				using (TaskProgress.startTask(action.description))
				{
					action.doAction(this);
				}
				m_executed.Add(action);
			}
		}

		public void doUndoPhase(CustomActionPhase phase)
		{
			doUndoPhase(phase, m_actions.Count);
		}

		/// <summary>
		/// Runs, last first, the undo of the actions of phase up to action lastId; a failing undo
		/// is logged and the others still run.
		/// </summary>
		public void doUndoPhase(CustomActionPhase phase, int lastId)
		{
			for (int i = Math.Min(lastId, m_actions.Count) - 1; i >= 0; i--)
			{
				ExecUtilAction action = m_actions[i] as ExecUtilAction;
				if (action == null || !action.hasUndo || (action.phases & phase) == 0)
					continue;
				try
				{
					action.undo(this);
				}
				catch (Exception e)
				{
					addLog("Undo of '" + action.description + "' failed: " + e.Message);
				}
			}
		}

		public void clearActions()
		{
			m_actions.Clear();
			m_executed.Clear();
			m_lastExecutedActionId = 0;
		}

		/// <summary>
		/// Checks that the clients and domains of the restore are in the panel database, each
		/// domain with its client.
		/// </summary>
		public void checkIntegrity(ArrayList logins, ArrayList domains)
		{
			foreach (string login in logins)
			{
				QueryBuilder client = new QueryBuilder(db);
				client.add("login", login, true);
				checkExists(client.query("COUNT(*)", "clients"), "client " + login);
			}
			foreach (string name in domains)
			{
				QueryBuilder domain = new QueryBuilder(db);
				domain.add("name", name, true);
				string clientId = null;
				using (PSAMySQLRecordSet rs = domain.query("cl_id", "domains"))
				{
					if (rs.next())
						clientId = rs[0];
				}
				QueryBuilder client = new QueryBuilder(db);
				client.add("id", clientId, false);
				checkExists(client.query("COUNT(*)", "clients"), "client of the domain " + name);
			}
		}

		private static void checkExists(PSAMySQLRecordSet rs, string what)
		{
			using (rs)
			{
				if (!rs.next() || rs[0] == "0")
					throw new InvalidOperationException("The panel database lacks the " + what);
			}
		}
	}

	/// <summary>
	/// A restore environment: what it does with the archives of a dump is its own.
	/// </summary>
	public abstract class CommonRestoreEnv : CommonEnv
	{
		public abstract void restore(DumpTag dump, string destPath);
		public abstract void extractFile(string arcName, string targetFileName);
		public abstract int extractDir(string arcName, string targetPath);
		public abstract void extractFileNow(string arcName, string destFile);
		public abstract void addTempFile(string file);
	}
}
