/*
 * Contract that lists providers by count and index, and also names a default provider.
 */
namespace IISMigrTool.MigrationCore.ProviderCore
{
    public interface IISProviderManager
    {
        int GetCount();
        IISProvider GetProvider(int index);
        IISProvider GetDefaultProvider();
    }
}
