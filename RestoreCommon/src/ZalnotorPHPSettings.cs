using System;
using psaobsolete;

namespace RestoreCommon
{
	/// <summary>
	/// Which PHP versions the panel has (its components php4 and php5).
	/// </summary>
	public class ZalnotorPHPSettings
	{
		private ZalnotorPHPSettings()
		{
		}

		public static bool Php4Installed
		{
			get { return componentInstalled("php4"); }
		}

		public static bool Php5Installed
		{
			get { return componentInstalled("php5"); }
		}

		private static bool componentInstalled(string name)
		{
			QueryBuilder query = new QueryBuilder(new PSAMySQLDatabase());
			query.add("name", name, true);
			using (PSAMySQLRecordSet rs = query.query("COUNT(*)", "components"))
			{
				return rs.next() && rs[0] != "0";
			}
		}
	}
}
