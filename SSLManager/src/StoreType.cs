/*
 * A byte-sized selector for a store location: CurentUser is 0 and LocalMachine is 1.
 */
using System.Security.Cryptography.X509Certificates;

namespace SSLManager
{
    public enum StoreType : byte
    {
        CurentUser,
        LocalMachine
    }
}
