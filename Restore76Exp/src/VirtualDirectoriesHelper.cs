/*
 * Gathers the virtual directories, custom error pages and MIME types found while one domain and
 * its subdomains are migrated, and turns them into InplaceInstall custom actions queued on the
 * environment: directory creation plus websrvmng runs with --add-vdir, --update-vdir,
 * --set-error-docs, --set-mime-types and --set-vhost-mime-types. The code works with this call
 * order: BeginDomain; then for each vhost, optionally BeginSubdomain, AddVirtualDir with Prepare,
 * that directory's AddCustomError and AddMimeType calls, AddVirtualDir with Finish, then
 * EndSubdomain; then ProcessVDirs, and only after it EndDomain, because ProcessVDirs and its MIME
 * step read the current domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Xml;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using psabackup;
using System.Web.Util;

namespace Restore76Exp
{
	//  /_private/version_control/
	//	_vti_bin
	//	jakarta 
	//	jrunscripts - from Tomcat 
	// 	cfdocs _vti_bin - ColdFusion 
	//	cfide _vti_bin - ColdFusion 
	//	cgi-bin
	//	zalnotor-stat
	//	_vti_rdo 
	//	~ - folder for each user
	internal class VirtualDirectoriesHelper
	{
		/// <summary>
		/// Receives every action built here; this class only queues actions through
		/// addCustomAction.
		/// </summary>
		private InplaceMigrationEnv m_env;
		/// <summary>
		/// Set in the Prepare stage of AddVirtualDir and cleared on a successful Finish; while it
		/// is set, AddCustomError and AddMimeType attach their data to this directory instead of to
		/// the vhost root.
		/// </summary>
		private virtual_directory m_currentVirtualDir;

		/// <summary>
		/// Most methods cast m_obj to domain, so BeginDomain must have run before them.
		/// </summary>
		private ObjectDesc m_currentDomain;
		private ObjectDesc m_currentSubdomain;

		/// <summary>
		/// The vhost directory joined with the domain name, e.g. {vhostDir}/example.com; root and
		/// vdir content paths are built under it.
		/// </summary>
		private string m_currentDomainContentDir;
		public string CurrentDomainContentDir {
			get {
				return m_currentDomainContentDir;
			}
		}

		private readonly string m_vhostDir;

        /// <summary>
        /// Key is {vhost}|{vdir name}, where vhost is the domain name or the bare subdomain name
        /// without the domain, unlike the vdir keys; the value is a ';'-joined list of
        /// ext=content-type pairs. Only processMIMETypes clears it, not BeginDomain or EndDomain.
        /// </summary>
        private StringDictionary m_vdirsMIMETypes = new StringDictionary();

		// Virtual dirs for the current domain or subdomain. 
		// Key is string formated as {domain-name} + '|' + {virtual-dir-name} or 
		// 							  {subdomain-name} + '.' + {domain-name} + '|' {virtual-dir-name}. 
		// Value is migration virtual dir data(ForeignMigratorCore::virtual_directory).
		private Hashtable m_currentDomainVDirs = new Hashtable();
		
		// Key is string formated as {domain-name} + {virtual-dir-name} if there's no subdomain
		// or {subdomain-name} + '.' + {domain-name} + {virtual-dir-name} if there is.
		private StringDictionary m_currentDomainCustomErrors = new StringDictionary();

		public VirtualDirectoriesHelper(InplaceMigrationEnv env)
		{
			m_env = env;
			m_vhostDir = MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().PsaVHostDirectory;
		}

        /// <summary>
        /// Empties the per-domain vdir and error tables, so anything collected for an earlier
        /// domain and not yet processed is dropped; the current subdomain and vdir are left
        /// untouched.
        /// </summary>
        public void BeginDomain(ObjectDesc desc)
        {
			if (desc == null) 
				throw new ArgumentNullException("desc");

			m_currentDomain = desc;
			m_currentDomainContentDir = Path.Combine(m_vhostDir, ((domain)m_currentDomain.m_obj).m_name);

			m_currentDomainVDirs.Clear();
			m_currentDomainCustomErrors.Clear();
		}

        /// <summary>
        /// Anything still queued in the tables is discarded here, which is why ProcessVDirs has to
        /// run first.
        /// </summary>
        public void EndDomain()
        {
			m_currentDomain = null;
			m_currentDomainContentDir = null;

			m_currentDomainVDirs.Clear();
			m_currentDomainCustomErrors.Clear();
		}
		
		public void BeginSubdomain(ObjectDesc desc)
		{
			if (desc == null)
				throw new ArgumentNullException("desc");

			// Only the pointer changes; the per-domain tables keep collecting, now keyed by
			// subdomain.domain.
			m_currentSubdomain = desc;
		}
		
		public void EndSubdomain()
		{
			m_currentSubdomain = null;
		}

        /// <summary>
        /// Two-step registration: Prepare only remembers vdir so that later custom errors and MIME
        /// types attach to it; Finish stores it in m_currentDomainVDirs and clears the current
        /// vdir. CancelPrepare and unknown stages return false and leave m_currentVirtualDir
        /// unchanged.
        /// </summary>
        public bool AddVirtualDir(ObjectMigrationStage stage, virtual_directory vdir)
        {
			switch (stage)
			{
				// Prepare environment for impotring virtual directory.
				case ObjectMigrationStage.Prepare:
				{
					m_currentVirtualDir = vdir;
					return true;
				}

				case ObjectMigrationStage.Finish:
				{
					try
					{
						if (m_currentDomainVDirs.Contains(vdir.name))
						{
							return false;
						}

						// Key example: vdir /images in subdomain shop of example.com is stored as
						// shop.example.com|/images.
						string domainName = ((domain)m_currentDomain.m_obj).m_name;
						if (m_currentSubdomain == null)
						{
							m_currentDomainVDirs.Add(domainName + '|' + vdir.name, vdir);
						}
						else
						{
							m_currentDomainVDirs.Add(
								((subdomain)m_currentSubdomain.m_obj).m_name + '.' + domainName 
								+ '|' + vdir.name,
								vdir);
						}
						m_currentVirtualDir = null;
						return true;
					}
					catch(Exception e)
					{
						// A repeated key makes Hashtable.Add throw; the exception is handled here,
						// false is returned and m_currentVirtualDir stays set.
						Msc.HandleException(e, false, true);
						return false;
					}
				}

				case ObjectMigrationStage.CancelPrepare:
				default:
					return false;
			}
		}

		/// <summary>
		/// Handles one vhost per pass: collects its vdirs, queues its root, then queues the
		/// remaining vdirs as a tree under '/'.
		/// </summary>
		public void ProcessVDirs()
		{
			try
			{
				string vhostName;
				Hashtable vhostVDirs = new Hashtable();
				// Each pass takes the vhost of the first key enumerated, so every pass removes at
				// least that key and the loop ends.
				while (m_currentDomainVDirs.Count > 0)
				{
					vhostName = null;
					vhostVDirs.Clear();
					foreach (string vhostAndVDirName in m_currentDomainVDirs.Keys)
					{
						string[] vhostAndVDirNameParsed = vhostAndVDirName.Split('|');

						if (vhostName == null)
						{
							vhostName = vhostAndVDirNameParsed[0];
						}

						if (vhostAndVDirNameParsed[0] == vhostName)
						{
							vhostVDirs.Add(vhostAndVDirNameParsed[1], m_currentDomainVDirs[vhostAndVDirName]);
						}
					}

					// Removal happens after the enumeration, since changing a Hashtable while
					// iterating its keys throws.
					foreach (string vdirName in vhostVDirs.Keys)
					{
						m_currentDomainVDirs.Remove(vhostName + '|' + vdirName);
					}
					if (vhostVDirs.ContainsKey("/"))
					{
						processRootVDir(vhostName, (virtual_directory)vhostVDirs["/"]);
						vhostVDirs.Remove("/");
					}
					XmlDocument vdirsXml = new XmlDocument();
					// processVDirs takes entries out of vhostVDirs as it places them; the table is
					// cleared again at the start of the next pass.
					processVDirs(vdirsXml, vhostVDirs, vhostName, "/");
				}
			}
			catch (Exception e)
			{
				// Any failure ends vdir handling for the whole domain; the finally block still
				// empties the table, and MIME types are still processed afterwards.
				Logger.IgnoreError(e);
			}
			finally
			{
				m_currentDomainVDirs.Clear();
			}

            // process MIME types of each virtual directory 
            processMIMETypes();	
		}

		/// <summary>
		/// Appends one error element to the text kept for the current vhost and vdir. The key is
		/// the vhost name followed directly by the vdir name, e.g. shop.example.com/ for a
		/// subdomain root or example.com/images for vdir /images, which matches the lookups in
		/// processRootVDir and addAddVDirCustomAction. A null argument throws instead of returning
		/// false.
		/// </summary>
		public bool AddCustomError(MigrModels76.CustomError customError)
		{
			if (customError == null)
				throw new ArgumentNullException("customError");
			
			try 
			{
				// Only when domain, subdomain and vdir are all absent is the error treated as
				// server level.
				if (m_currentDomain == null && m_currentSubdomain == null && m_currentVirtualDir == null)
				{
					// Skip error messages of server level.
					return false;
				}
				string domainName = ((domain)m_currentDomain.m_obj).m_name;
				string vhostAndVDirName = (m_currentSubdomain == null) 
					? domainName
					: ((subdomain)m_currentSubdomain.m_obj).m_name + "." + domainName;
				vhostAndVDirName += (m_currentVirtualDir == null) ? "/" : m_currentVirtualDir.name;
				
				if (!m_currentDomainCustomErrors.ContainsKey(vhostAndVDirName))
				{
					// Seeded with an empty string so that the += below has text to append to.
					m_currentDomainCustomErrors.Add(vhostAndVDirName, string.Empty);
				}

				m_currentDomainCustomErrors[vhostAndVDirName] += string.Format(
					"<error code=\"{0}\" type=\"{1}\" location=\"{2}\"/>", 
					customError.ErrorCode, 
					customError.Type, 
					customError.Location);
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Keys use the bare subdomain name, e.g. shop|/images rather than
		/// shop.example.com|/images; processMIMETypes adds the domain back. Any failure, including
		/// a missing current domain, is logged and returns false.
		/// </summary>
		public bool AddMimeType(mime_type mtype)
		{
			try
			{
				string vhostVDir = (m_currentVirtualDir == null)
					? "|/"
					: "|" + m_currentVirtualDir.name;
                if (m_currentSubdomain == null)
                {
                    addMIMETypeToVDir(((domain)m_currentDomain.m_obj).m_name + vhostVDir, mtype);
                }
                else
				{
                    addMIMETypeToVDir(((subdomain)m_currentSubdomain.m_obj).m_name + vhostVDir, mtype);
                }
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Builds entries of the form .ext=type joined by ';'. An extension without a leading dot
		/// gets one, so html then htm, both with text/html, give .html=text/html;.htm=text/html. An
		/// empty extension marks a default setting and stays empty, giving =type.
		/// </summary>
		private void addMIMETypeToVDir(string vdirName, mime_type mtype)
		{
			if (vdirName == null)
				throw new ArgumentNullException("vdirName");
			if (vdirName == string.Empty)
				throw new ArgumentException("vdirName");
			if (mtype == null)
				throw new ArgumentNullException("mtype");
            
			if (!m_vdirsMIMETypes.ContainsKey(vdirName))
			{
				// Starts as null so the first entry is written without a leading ';'.
				m_vdirsMIMETypes.Add(vdirName, null);
			}

			string existingMType = m_vdirsMIMETypes[vdirName];
            // Tested first so that extension[0] below is never read on an empty string.
            bool isItDefaultSetting = mtype.@extension == string.Empty;
			if (existingMType == null) 
            {
                m_vdirsMIMETypes[vdirName] = string.Format("{0}={1}",
					isItDefaultSetting || mtype.@extension[0] == '.' ? mtype.@extension : '.' + mtype.@extension,
					mtype.content_type);
			}
			else 
			{
				m_vdirsMIMETypes[vdirName] = string.Format("{0};{1}={2}",
					existingMType,
					isItDefaultSetting || mtype.@extension[0] == '.' ? mtype.@extension : '.' + mtype.@extension,
					mtype.content_type);
			}
        }

        /// <summary>
        /// Sends the vhost's '/' vdir as --update-vdir under parent '/'. For a subdomain the path
        /// becomes {domain content}/subdomains/{sub}/httpdocs, with sub being the vhost name minus
        /// .domain (shop.example.com gives shop), and that directory's creation is queued before
        /// the update.
        /// </summary>
        private void processRootVDir(string vhostName, virtual_directory vdir)
        {
            XmlDocument tmpDoc = new XmlDocument();
			XmlElement vdirXml = null;
			vdirXml = writeVDirToXml(tmpDoc, "vdir", null, vdir);
			// writeVDirToXml puts the domain name into name for '/', so it is overwritten here.
			vdirXml.Attributes["name"].Value = "/";
			
			string domainName = ((domain)m_currentDomain.m_obj).m_name;
			if (vhostName != domainName)
			{
				// Process subdomain.
				string subdomainContentDir = Path.Combine(
					Path.Combine(
						Path.Combine(m_currentDomainContentDir, "subdomains"),
						vhostName.Replace("." + domainName, string.Empty)),
					"httpdocs");
				
				vdirXml.Attributes["path"].Value = subdomainContentDir;
				m_env.addCustomAction(new psabackup.CreateDirectoryAction(psabackup.CustomActionPhase.InplaceInstall, subdomainContentDir));
			}
			
			m_env.addCustomAction(new ExecUtilAction(
				psabackup.CustomActionPhase.InplaceInstall, 
				"Update root virtual dir", 
				"websrvmng", 
				string.Format("--update-vdir --vhost-name={0} --parent-vdir=/ --vdir-config={1}", 
					psacommon.ExecUtils.escapeCmdArgument(vhostName),
					psacommon.ExecUtils.escapeCmdArgument(vdirXml.OuterXml)),
					null, null));

			// Same key shape that AddCustomError uses for a vhost root.
			string vhostVDirName = vhostName + "/";
			if (m_currentDomainCustomErrors.ContainsKey(vhostVDirName))
			{
				m_env.addCustomAction(new ExecUtilAction(
					psabackup.CustomActionPhase.InplaceInstall, 
					"Add virtual dir custom errors" + "/", 
					"websrvmng", 
					string.Format("--set-error-docs --vhost-name={0} --vdir-name={1} --error-docs={2}", 
						psacommon.ExecUtils.escapeCmdArgument(vhostName),
                        psacommon.ExecUtils.escapeCmdArgument("/"),
						psacommon.ExecUtils.escapeCmdArgument("<errors>" + m_currentDomainCustomErrors[vhostVDirName] + "</errors>")),
					null, null));
			}
		}

        /// <summary>
        /// Queues, in this order: creation of the directory from the path attribute, --add-vdir,
        /// then --update-vdir with the same config, and the error documents if any were collected.
        /// vdirConfig must carry name and path attributes.
        /// </summary>
        private void addAddVDirCustomAction(string vhostName, string parentVDirName, XmlElement vdirConfig)
        {
			// Create content directory.
			m_env.addCustomAction(new psabackup.CreateDirectoryAction(psabackup.CustomActionPhase.InplaceInstall, vdirConfig.Attributes["path"].Value));
			string vdirName = vdirConfig.Attributes["name"].Value;
			m_env.addCustomAction(new ExecUtilAction(
				psabackup.CustomActionPhase.InplaceInstall, 
				"Add virtual dir " + vdirName, 
				"websrvmng", 
				string.Format("--add-vdir --vhost-name={0} --parent-vdir={1} --vdir-config={2}", 
					psacommon.ExecUtils.escapeCmdArgument(vhostName),
					psacommon.ExecUtils.escapeCmdArgument(parentVDirName),
					psacommon.ExecUtils.escapeCmdArgument(vdirConfig.OuterXml)),
					null, null));

			m_env.addCustomAction(new ExecUtilAction(
				psabackup.CustomActionPhase.InplaceInstall, 
				"Add virtual dir " + vdirName, 
				"websrvmng", 
				string.Format("--update-vdir --vhost-name={0} --parent-vdir={1} --vdir-config={2}", 
					psacommon.ExecUtils.escapeCmdArgument(vhostName),
					psacommon.ExecUtils.escapeCmdArgument(parentVDirName),
					psacommon.ExecUtils.escapeCmdArgument(vdirConfig.OuterXml)),
				null, null));
			
			// custom errors
			string vdirGlobalName = vhostName + parentVDirName + vdirName;
			if (m_currentDomainCustomErrors.ContainsKey(vdirGlobalName))
			{
				m_env.addCustomAction(new ExecUtilAction(
					psabackup.CustomActionPhase.InplaceInstall, 
					"Add virtual dir custom errors" + vdirName, 
					"websrvmng", 
					string.Format("--set-error-docs --vhost-name={0} --vdir-name={1} --error-docs={2}", 
						psacommon.ExecUtils.escapeCmdArgument(vhostName),
                        psacommon.ExecUtils.escapeCmdArgument(parentVDirName + vdirName),
						psacommon.ExecUtils.escapeCmdArgument("<errors>" + m_currentDomainCustomErrors[vdirGlobalName] + "</errors>")),
					null, null));
			}
		}

		/// <summary>
		/// Depth-first walk: takes the nearest children of parentDirName out of vdirs, queues each
		/// one that is not reserved, then recurses with the child's full name as the new parent.
		/// Reserved vdirs are written to the debug and admin logs instead, but their descendants
		/// are still visited.
		/// </summary>
		private void processVDirs(XmlDocument xmlDoc, Hashtable vdirs, string vhostName, string parentDirName)
		{
			if (xmlDoc == null)
				throw new ArgumentNullException("xmlDoc");
			if (parentDirName == null)
				throw new ArgumentNullException("parentDirName");
			if (parentDirName == string.Empty)
				throw new ArgumentException("parentDirName");

			virtual_directory[] childVDirs = getChildVDrs(parentDirName, vdirs);
			if (childVDirs.Length == 0)
				return;
			
			XmlElement vdirConfig = null;
			foreach (virtual_directory curVDir in childVDirs)
			{
				// functions getChildVDrs deletes from vdirs the data all childVDirs of parentDirName
				string vdirName = curVDir.name.Substring(parentDirName.Length);
				if (!isReservedVDir(vdirName, parentDirName))
				{
					vdirConfig = writeVDirToXml(xmlDoc, "vdir", parentDirName, curVDir);

					// generate custom action
					addAddVDirCustomAction(vhostName, parentDirName, vdirConfig);
				}
				else 
				{
					string skipMsg = RL.GetString("WRG_SKIP_RESERVED_VDIR", parentDirName + vdirName, vhostName);
					Logger.Debug(skipMsg);
					Logger.Admin(skipMsg);
				}

				// processing child vdirectory sub-directories
				processVDirs(xmlDoc, vdirs, vhostName, curVDir.name);
			}
		}

        /// <summary>
        /// Returns the descendants of parentDirName that have no other descendant above them.
        /// Example with parent '/' and /a, /a/b, /c/d: all three are descendants, /a/b is dropped
        /// as a descendant of /a, and /a and /c/d are returned, so /c/d goes straight under '/'
        /// when /c is absent.
        /// </summary>
        private virtual_directory[] getChildVDrs(string parentDirName, Hashtable vdirs)
        {
            ArrayList childVDrs = getVDirDescendants(parentDirName, vdirs.Values);
            for (int i = 0; i < childVDrs.Count; i++)
            {
                ArrayList subChildVDirs = getVDirDescendants(((virtual_directory)childVDrs[i]).name, childVDrs);
                if (subChildVDirs.Count > 0)
                {
                    foreach (virtual_directory vdir in subChildVDirs)
                    {
                        childVDrs.Remove(vdir);
                    }
                    // Restarts the scan at index 0 after the list shrank, since removed items may
                    // lie before i.
                    i = -1;
                }
            }

            // delete all childVDirs data from vdirs
            foreach (virtual_directory childVDir in childVDrs)
            {
                vdirs.Remove(childVDir.name);
            }

            return (virtual_directory[])childVDrs.ToArray(typeof(virtual_directory));
        }

		/// <summary>
		/// A trailing '/' is added before the prefix test so that /ab is not taken as a descendant
		/// of /a, and the ancestor itself is excluded. ancestorDir must be non-empty because its
		/// last character is read.
		/// </summary>
		private ArrayList getVDirDescendants(string ancestorDir, ICollection vdirs)
		{
			if (vdirs == null)
				throw new ArgumentNullException("vdirs");
			
			ArrayList children = new ArrayList();
			string ancestorDir2 = ancestorDir[ancestorDir.Length-1] == '/' 
				? ancestorDir
				: ancestorDir + '/'; 
			foreach (virtual_directory vdir in vdirs)
			{
				if ((vdir.name != ancestorDir) && (vdir.name.IndexOf(ancestorDir2) == 0))
				{
					children.Add(vdir);
				}
			}

			return children;
		}
		
		/// <summary>
		/// Turns every public field of vdir with a non-null value into an attribute named after the
		/// field, with these exceptions: name is made relative to parentDir (or set to the domain
		/// name for '/'), path is placed under the domain content directory (or its httpdocs for
		/// '/'), and authAnonimous is written as authAnonymous. A field that fails is logged and
		/// left out. The element is not appended to xmlDoc; callers use its OuterXml.
		/// </summary>
		private XmlElement writeVDirToXml(XmlDocument xmlDoc, string newNodeName, string parentDir, virtual_directory vdir)
		{
			if (xmlDoc == null)
				throw new ArgumentNullException("xmlDoc");
			if (vdir == null)
				throw new ArgumentNullException("vdir");
			if (newNodeName == null)
				throw new ArgumentNullException("newNodeName");
			if (newNodeName == string.Empty)
				throw new ArgumentException("newNodeName");

			XmlElement newNode = xmlDoc.CreateElement(newNodeName);
			
			foreach (System.Reflection.FieldInfo field in vdir.GetType().GetFields())
			{
				object val = field.GetValue(vdir);
				XmlAttribute attr = null;
				try
				{
					switch (field.Name)
					{
						case "name":
						{
							if (vdir.name == "/")
							{
								// virtual host
								attr = xmlDoc.CreateAttribute("name");
								attr.Value = ((domain)m_currentDomain.m_obj).m_name;
							}
							else 
							{
								// virtual directory
								if (val != null)
								{
									attr = xmlDoc.CreateAttribute("name");
									// parentDir must be non-null here; a failure is caught below
									// and the name attribute is then missing.
									attr.Value = val.ToString().Substring(parentDir.Length);
								}
							}
						}break;
						case "path":
						{
							if (vdir.name == "/")
							{
								// virtual host
								attr = xmlDoc.CreateAttribute("path");
								attr.Value = Path.Combine(m_currentDomainContentDir, "httpdocs");
							}
							else 
							{
								// virtual directory
								if (val != null)
								{
									attr = xmlDoc.CreateAttribute("path");
									// Separators are trimmed from both ends because Path.Combine
									// returns the second argument alone when it is rooted; e.g.
									// \images\ becomes {content dir}/images.
									attr.Value = Path.Combine(
										m_currentDomainContentDir, 
										val.ToString().Trim(new char[] {
											Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }));
								}
							}
						}break;
						case "authAnonimous":
						{
							if (val != null)
							{
								attr = xmlDoc.CreateAttribute("authAnonymous");
								attr.Value = val.ToString();
							}
						}break;
						default:
						{
							if (val != null)
							{
								attr = xmlDoc.CreateAttribute(field.Name);
								attr.Value = val.ToString();
							}
						}break;
					}

					if (attr != null)
					{
						newNode.Attributes.Append(attr);
					}
				}
				catch (Exception e)
				{
					Logger.IgnoreError(e);
				}
			}

			return newNode;
		}

        /// <summary>
        /// Sends the domain root types first as vhost-level types, then one --set-mime-types per
        /// remaining vdir, expanding bare subdomain names to sub.domain. Entries for /_vti_ and
        /// /_private vdirs are skipped, as are non-root vdirs whose set equals the root set of
        /// their vhost. The table is emptied at the end.
        /// </summary>
        private void processMIMETypes()
        {
			processRootMimeType();

			Hashtable rootMimeTypes = new Hashtable();
			
            string mimeTypes;
			string vhostName = ((domain)m_currentDomain.m_obj).m_name;
			foreach (string vhostAndVDirName in m_vdirsMIMETypes.Keys)
			{
				string[] vhostAndVDirNameParsed = vhostAndVDirName.Split('|');
                string curVhostName = vhostAndVDirNameParsed[0];
                string curVhostGlobalName = curVhostName == vhostName 
                    ? vhostName 
                    : string.Format("{0}.{1}", curVhostName, vhostName);
                string vdirName = vhostAndVDirNameParsed[1];
                
                // we don't import virtual directories mime types for vti & private directories 
                if (vdirName.IndexOf("/_vti_") == 0 || 	vdirName.IndexOf("/_private") == 0)
                {
                    continue; 
                }
                
                mimeTypes = m_vdirsMIMETypes[vhostAndVDirName];
				// A lone default entry with an empty extension and an empty content type is sent
				// as an empty list.
				if (mimeTypes == "=")
					mimeTypes = string.Empty;

                // The root list of each vhost is built once and cached; for the domain itself
                // processRootMimeType has already removed the root entry, so that list comes out
                // empty.
                if (!rootMimeTypes.ContainsKey(curVhostName))
				{
                    rootMimeTypes.Add(curVhostName, getRootMIMETypes(curVhostName));
				}
				
				// skip if virtual directory mime types equal to root mime types
				if((mimeTypes == null)
				|| (vdirName != "/" 
					&& isRootMimeType((ArrayList)rootMimeTypes[curVhostName], mimeTypes)
					)
				)
				{
					continue;
				}

				m_env.addCustomAction(new ExecUtilAction(
					psabackup.CustomActionPhase.InplaceInstall, 
					"Add MIME types for virtual dir " + vhostAndVDirName, 
					"websrvmng", 
					string.Format("--set-mime-types --vhost-name={0} --vdir-name={1} --mime-types={2}", 
						psacommon.ExecUtils.escapeCmdArgument(curVhostGlobalName),
						psacommon.ExecUtils.escapeCmdArgument(vdirName),
						psacommon.ExecUtils.escapeCmdArgument(mimeTypes)),
						null, null));
			}

			m_vdirsMIMETypes.Clear();
        }

		/// <summary>
		/// Handles only the domain's own '/' entry, through --set-vhost-mime-types; subdomain roots
		/// take the per-vdir path in processMIMETypes. The entry is removed so that the loop there
		/// does not send it again.
		/// </summary>
		private void processRootMimeType()
		{
			string vhostName = ((domain)m_currentDomain.m_obj).m_name;
			
			string vdirName = vhostName + "|/";

			string mimeTypes = m_vdirsMIMETypes[vdirName];
			
			// Skipping vdir with zero length mime types 
			if (mimeTypes == null)
			{
				return;
			}
			
			m_vdirsMIMETypes.Remove(vdirName);
			m_env.addCustomAction(new ExecUtilAction(
				psabackup.CustomActionPhase.InplaceInstall, 
				"Add MIME types for virtual dir /", 
				"websrvmng", 
				string.Format("--set-vhost-mime-types --vhost-name={0} --mime-types={1}", 
					psacommon.ExecUtils.escapeCmdArgument(vhostName),
					psacommon.ExecUtils.escapeCmdArgument(mimeTypes)),
					null, null));			
		}

        /// <summary>
        /// True when both lists have the same count and every item of mimeTypes is in the root
        /// list, in any order: .a=x;.b=y matches .b=y;.a=x.
        /// </summary>
        private bool isRootMimeType(ArrayList rootMimeTypes, string mimeTypes)
        {
			if (rootMimeTypes == null)
				throw new ArgumentNullException("rootMimeTypes");
			if (mimeTypes == null)
				throw new ArgumentNullException("mimeTypes");

			string[] array = mimeTypes.Split(new char[] { ';' });
			
			if (rootMimeTypes.Count != array.Length)
				return false;
			
			foreach (string item in array)
			{
				if (!rootMimeTypes.Contains(item))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the vhost's '|/' entry; if there is none, the list is empty.
		/// </summary>
		private ArrayList getRootMIMETypes(string vhostName)
		{
			ArrayList rootMimeTypes = new ArrayList();
			
			string mimeTypes = m_vdirsMIMETypes[vhostName + "|/"];
			if (mimeTypes != null)
			{
				rootMimeTypes.AddRange(mimeTypes.Split(new char[] {';'}));
			}

			return rootMimeTypes;
		}

		/// <summary>
		/// A vdir is reserved if its own name is reserved, or, below the top level, if the first
		/// component of its parent path is: parent /cgi-bin splits into an empty string and
		/// cgi-bin, so everything under /cgi-bin counts as reserved.
		/// </summary>
		private static bool isReservedVDir(string vdirName, string parentDirName)
		{
			if (parentDirName == null)
				throw new ArgumentNullException("parentDirName");
			if (vdirName == null)
				throw new ArgumentNullException("vdirName");

			if (isReservedVDir(vdirName))
				return true;

			if (parentDirName == "/")
				return false;

			string[] curDirComponents = parentDirName.Split(new char[] {'/'});
			return isReservedVDir(curDirComponents[1]) || isReservedVDir(vdirName);
		}

		/// <summary>
		/// Comparison ignores case through ToLower. Reserved names are those starting with _vti_,
		/// those in the fixed list, and a ~name with no '/', such as ~user. An empty name throws.
		/// </summary>
		private static bool isReservedVDir(string vdirName)
		{
			if (vdirName == null)
				throw new ArgumentNullException("vdirName");
			if (vdirName == string.Empty)
				throw new ArgumentException("vdirName");

			vdirName = vdirName.ToLower();
			if (vdirName.IndexOf("_vti_") == 0
				|| vdirName == "_vti_bin"
				|| vdirName == "jakarta"
				|| vdirName == "jrunscripts"
				|| vdirName == "cfide"
				|| vdirName == "cfdocs"
                || vdirName == "cgi-bin"
                || vdirName == "sitepreview"
				|| vdirName == "zalnotor-stat")
			{
				return true;
			}

			if (vdirName[0] == '~' && vdirName.IndexOf("/") == -1)
			{
				return true;
			}

			return false;
		}
	}
}
