/*
 * Adds nothing to CIISObject beyond its constructor; it gives a provider and path the filter
 * interface type.
 */
namespace IISMigrTool.MigrationManagement.WebService.Filters
{
	/// <summary>
	/// Summary description for CIISFilter.
	/// </summary>
	public class CIISFilter : BaseObjects.CIISObject, MigrationCore.ManagerCore.WebCore.Filters.IISFilter
	{
		public CIISFilter(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}
	}
}
