using System;
using System.IO;
using System.Xml;

namespace RestoreCommon
{
	/// <summary>
	/// The history of one restore: the clients and domains restored and the steps run for each
	/// domain. Saved as RestoringHistory.xml, which the manager copies to logs/restorehistory.log:
	/// &lt;restore start="..." end="..."&gt;&lt;client name=".."&gt;&lt;domain name=".."&gt;&lt;step name=".." status=".."/&gt;...
	/// Calls outside Start/Stop are ignored.
	/// </summary>
	public class RestoringHistory
	{
		private static XmlDocument m_history = null;
		private static XmlElement m_currentClient = null;
		private static XmlElement m_currentDomain = null;
		private static XmlElement m_currentStep = null;

		private RestoringHistory()
		{
		}

		public static void Start()
		{
			m_history = new XmlDocument();
			XmlElement root = m_history.CreateElement("restore");
			root.SetAttribute("start", now());
			m_history.AppendChild(root);
			m_currentClient = null;
			m_currentDomain = null;
			m_currentStep = null;
		}

		public static void AddClient(string login)
		{
			if (m_history == null)
				return;

			m_currentClient = m_history.CreateElement("client");
			m_currentClient.SetAttribute("name", login);
			m_history.DocumentElement.AppendChild(m_currentClient);
			m_currentDomain = null;
			m_currentStep = null;
		}

		public static void AddDomain(string domainName)
		{
			if (m_history == null)
				return;

			m_currentDomain = m_history.CreateElement("domain");
			m_currentDomain.SetAttribute("name", domainName);
			(m_currentClient != null ? m_currentClient : m_history.DocumentElement).AppendChild(m_currentDomain);
			m_currentStep = null;
		}

		/// <summary>
		/// A step of the current domain; it counts as done unless EndStep closes it first.
		/// </summary>
		public static void BeginDomainStep(string stepName)
		{
			if (m_history == null)
				return;

			m_currentStep = m_history.CreateElement("step");
			m_currentStep.SetAttribute("name", stepName);
			m_currentStep.SetAttribute("status", "done");
			(m_currentDomain != null ? m_currentDomain : m_history.DocumentElement).AppendChild(m_currentStep);
		}

		/// <summary>
		/// Ends the current step before it is done (the callers call it when the step failed).
		/// </summary>
		public static void EndStep()
		{
			if (m_currentStep != null)
				m_currentStep.SetAttribute("status", "failed");
			m_currentStep = null;
		}

		public static void Save(string fileName)
		{
			if (m_history == null || fileName == null)
				return;

			m_history.DocumentElement.SetAttribute("end", now());
			string directory = Path.GetDirectoryName(fileName);
			if (directory != null && directory != string.Empty)
				Directory.CreateDirectory(directory);
			m_history.Save(fileName);
		}

		public static void Stop()
		{
			m_history = null;
			m_currentClient = null;
			m_currentDomain = null;
			m_currentStep = null;
		}

		private static string now()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
