/*
 * Lists the IIsApplicationPool children of a path and wraps each one as a CIISApplicationPool.
 * That wrapper adds start, stop and recycle control plus EnumAppsInPool.
 */
using System.Collections;

namespace IISMigrTool.MigrationManagement.WebService.ApplicationPools
{
	/// <summary>
	/// Summary description for CIISApplicationPools.
	/// </summary>
    public class CIISApplicationPools : BaseObjects.CIISContainer, MigrationCore.ManagerCore.WebCore.ApplicationPools.IISApplicationPools
    {
        private const string APP_POOL_KEY_TYPE = "IIsApplicationPool";

        public CIISApplicationPools(MigrationCore.ProviderCore.IISProvider provider, string path)
            : base(provider, path, APP_POOL_KEY_TYPE)
        { }

        public MigrationCore.ManagerCore.WebCore.ApplicationPools.IISApplicationPool GetApplicationPool(int index)
        {
            // The index counts only application pool children, because the key type was passed to
            // the base constructor.
            MigrationCore.BaseCore.IISObject webServerApplicationPool = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
            return new CIISApplicationPool(webServerApplicationPool.Provider, webServerApplicationPool.Path);
		}

		#region IEnumerator Members

		public new object Current
		{
			get
            {
                // Each read of Current builds a new wrapper from the raw child that the base
                // MoveNext has already matched on KeyType.
                MigrationCore.BaseCore.IISObject webServerApplicationPool = (MigrationCore.BaseCore.IISObject)base.Current;
                return new CIISApplicationPool(webServerApplicationPool.Provider, webServerApplicationPool.Path);
            }
		}

		#endregion
	}
}
