/*
 * Contract for a collection of web virtual directories that can be enumerated and also looked up
 * by position.
 */
using System.Collections.Generic;
using IISMigrTool.MigrationCore.BaseCore;

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs
{
    public interface IISWebVirtualDirs : IISContainer, IISObject, IISObjectCommand, System.Collections.IEnumerable, System.Collections.IEnumerator
    {
        IISWebVirtualDir GetWebVirtualDir(int index);
    }
}
