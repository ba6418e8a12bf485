/*
 * Lets a platform receive a configuration string bound to a session key.
 */
using System;

namespace ForeignMigratorCore
{
    public interface IConfigurablePlatform
    {
        void SetPlatformConfig(Guid sessionKey, string platformConfig);
    }
}
