/*
 * Lists the IIsFilter children of a path and wraps one as a CIISFilter through GetFilter. It does
 * not hide Current, so enumeration yields the raw provider objects.
 */
namespace IISMigrTool.MigrationManagement.WebService.Filters
{
	/// <summary>
	/// Summary description for CIISFilters.
	/// </summary>
	public class CIISFilters : BaseObjects.CIISContainer, MigrationCore.ManagerCore.WebCore.Filters.IISFilters
	{
		private const string FILTER_KEY_TYPE = "IIsFilter";

		public CIISFilters(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, FILTER_KEY_TYPE)
		{
		}

		public MigrationCore.ManagerCore.WebCore.Filters.IISFilter GetFilter(int index)
		{
			MigrationCore.BaseCore.IISObject filter = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
			return new CIISFilter(filter.Provider, filter.Path);
		}
	}
}
