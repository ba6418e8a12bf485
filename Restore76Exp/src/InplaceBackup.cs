/*
 * Adapts the psabackup restore framework to an in-place migration in which nothing is extracted
 * from an archive. InplaceMigrationEnv answers the archive calls without acting and sends its log
 * messages to Logger. InplaceMigrationProgress ignores cost and cancel notifications while writing
 * task starts to FileLog and errors to Logger. RestoreMailListMembers is a custom action that
 * restores a mailing list's members from an XML description through the shared mail provider.
 */
using System;

using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace Restore76Exp
{
    /// <summary>
    /// Summary description for InplaceMigrationEnv.
    /// </summary>
    public class InplaceMigrationEnv : psabackup.CommonRestoreEnv
    {
        private bool			m_inplaceMode					= false;

		public bool InPlaceMode
        {
            get { return m_inplaceMode; }
        }
		
		/// <summary>
		/// Installs an InplaceMigrationProgress as TaskProgress so the framework's progress calls
		/// reach the logs.
		/// </summary>
		public InplaceMigrationEnv(bool forInplace)
        {
            TaskProgress            = new Restore76Exp.InplaceMigrationProgress();
			m_inplaceMode			= forInplace;
        }

        public override void restore(psabackup.DumpTag dump, string destPath)
        {
        }

        public override void extractFile(string arcName, string targetFileName)
        {
        }

        public override int extractDir(string arcName, string targetPath)
        {
            return 0;
        }

        public override void extractFileNow(string arcName, string destFile)
        {
        }

        public override void addTempFile(string file)
        {
        }

        public override void addLog(string message)
        {
            Logger.Info(message);
        }
    }    

	/// <summary>
	/// Summary description for InplaceProgress.
	/// </summary>
	public class InplaceMigrationProgress : psabackup.ITaskProgress
	{
		/// <summary>
		/// Logs the task name through addLog and returns a TaskNull, so callers receive a task
		/// object rather than null.
		/// </summary>
		public psabackup.ITask startTask(string name)
		{
			addLog("Start task: " + name);
			return new psabackup.TaskNull();
		}
		public void showError(string message, string details)
		{
            Logger.Error(message, details);
		}
        
		/// <summary>
		/// Returns false for every warning and records nothing.
		/// </summary>
		public bool showWarning(string message, string details)
		{
			return false;
		}
        
		public void undoCost(ulong cost)
		{
		}
        
		public void addCost(ulong cost)
		{
		}
        
		public void delCost(ulong cost)
		{
		}
        
		public void disableCancel()
		{
		}
        
		public void enableCancel()
		{
		}
        
		public void addLog(string name)
		{
			FileLog.AddLog(name);
		}
	}

	public class ChangeAdminPasswordAction : psabackup.ICustomAction
	{
		protected string				m_pass;
		protected psabackup.CustomActionPhase
										m_phases;
		public ChangeAdminPasswordAction(psabackup.CustomActionPhase phases, string pass)
		{
			m_pass						= pass;
			m_phases					= phases;
		}
		public psabackup.CustomActionPhase phases
		{
			get { return m_phases;}
		}

		public void doAction(psabackup.CommonEnv env)
		{
		}

		public ulong cost
		{
			get { return 1; }
		}

		public string description
		{
			get { return "Change admin password"; }
		}
	}

	public class RestoreMailListMembers : psabackup.ICustomAction
	{
		protected string				m_domName;
		protected string				m_mailName;
		protected System.Xml.XmlElement	
										m_xmlDesc;
		protected psabackup.CustomActionPhase
										m_phases;
		/// <summary>
		/// xmlDesc is the mail list description later wrapped in a MailRestoreMigrNode; domName and
		/// mailName identify the list.
		/// </summary>
		public RestoreMailListMembers(psabackup.CustomActionPhase phases, System.Xml.XmlElement xmlDesc, string domName, string mailName)
		{
			m_xmlDesc					= xmlDesc;
			m_domName					= domName;
			m_mailName					= mailName;
			m_phases					= phases;
		}
		public psabackup.CustomActionPhase phases
		{
			get { return m_phases;}
		}

		/// <summary>
		/// Wraps the stored XML in a MailRestoreMigrNode and passes it to restoreMailList on the
		/// shared provider. Any exception, including one from getting the provider, goes to
		/// Logger.IgnoreError, so the action does not throw to the framework.
		/// </summary>
		public void doAction(psabackup.CommonEnv env)
		{
			try 
			{
				PSA.mailmng.IMailProvider	provider	= MailMigrProvider.getProvider();
				MailRestoreMigrNode	node				= new MailRestoreMigrNode(m_xmlDesc);
				provider.restoreMailList(node, m_domName, m_mailName);				
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
		}

		public ulong cost
		{
			get { return 1; }
		}

		public string description
		{
			get { return "Restore members of Mail List " + m_mailName + "@" + m_domName; }
		}
	}

	public class MailListInfo
	{
		public psabackup.ObjectDesc	maillist;
		public string				adminmail;
		public string				domain;
	}	
}
