/*
 * Wraps an application pool node as a controllable object.
 */
namespace IISMigrTool.MigrationManagement.WebService.ApplicationPools
{
	/// <summary>
	/// Summary description for CIISApplicationPool.
	/// </summary>
	public class CIISApplicationPool : BaseObjects.CIISControl, MigrationCore.ManagerCore.WebCore.ApplicationPools.IISApplicationPool
	{
		public CIISApplicationPool(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}

        public string[] EnumAppsInPool()
        {
            // Invokes the provider-side EnumAppsInPool method with no arguments and casts its
            // result to a string array; any other result type throws.
            return (string[])Invoke("EnumAppsInPool", new object[]{} );
        }
    }
}
