using RestoreCommon;

namespace Restore80Exp
{
    /// <summary>
    /// Migration engine interface version 80
    /// </summary>
    public interface IMigrationEngine80 : Restore76Exp.MigrationEngine
    {
        /// <summary>
        /// Restores one permission of the engine's current mailbox and returns false on failure.
        /// </summary>
        bool AddMailBoxPermission(psabackup.permission perm);
    }
}
