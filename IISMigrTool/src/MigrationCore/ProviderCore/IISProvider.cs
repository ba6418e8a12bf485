/*
 * Contract for a provider that describes itself and resolves a path to an object, container or
 * control.
 */
using IISMigrTool.MigrationCore.BaseCore;

namespace IISMigrTool.MigrationCore.ProviderCore
{
    public interface IISProvider
    {
        string GetProviderInfo();
        IISObject GetObject(string path);
        IISContainer GetContainer(string path);
        IISControl GetControl(string path);
    }
}
