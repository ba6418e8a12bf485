/*
 * Adds nothing to CIISObject beyond its constructor; it only gives a provider and path the mime
 * map interface type.
 */
namespace IISMigrTool.MigrationManagement.MimeMap
{
	/// <summary>
	/// Summary description for CIISMimeMap.
	/// </summary>
	public class CIISMimeMap : BaseObjects.CIISObject, MigrationCore.ManagerCore.MimeMap.IISMimeMap
	{
		public CIISMimeMap(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}
	}
}
