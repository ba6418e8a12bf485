using System;

namespace ForeignMigratorCore{
	/// <summary>
	/// This class must be synchronized with pci, so field names and types must be the same in 
	/// both parts of this product
	/// </summary>
	public class virtual_directory{
		public String name = null;
		public String    path=null;
		public String    virtPath=null;
		public String 	accessRead="true";
		public String	accessWrite="false";
		public String	accessScript="true";
		public String	accessExecute="true";
		public String	accessSource="false";
		public String	enableDirBrowsing="false";
		public String	dontLog="false";
		public String	appCreate="true";
		public String	enableDefaultDoc="true";
		/// <summary>
		/// Default documents are given as one comma-separated list in priority order.
		/// </summary>
		public String	defaultDoc="at_domains_index.html,Index.html,Index.htm,Index.cfm,Index.shtml,Index.php,Index.php3,Index.asp,Index.aspx,Default.htm,Default.asp,Default.aspx";
		public String	aspEnableParentPaths="false";
		public String	aspExecuteInMTA="false";
		public String	authAnonimous="true";
		public String	requireSSL="false";
		/// <summary>
		/// Null and empty defaults are different states, so a null field must not be replaced with
		/// "".
		/// </summary>
		public String	scriptMaps="";
		public String	editable="true";
		public String	redirect=null;
		public String	redirectToExactURL=null;
	}
}
