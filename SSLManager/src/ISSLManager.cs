/*
 * Declares the public contract for getting a certificate and its private key from a store. The
 * store is picked by name and location, and the certificate by a SHA-1 hash. Results come back as
 * byte arrays or as text, and the paired methods return both parts through out parameters.
 */
using System.Security.Cryptography.X509Certificates;

namespace SSLManager
{
    public interface ISSLManager
    {
        void GetDomainCertificate(string domainId, out string certificate, out string privateKey);

        /// <summary>
        /// This overload takes no StoreType, so the implementation decides the location.
        /// </summary>
        void GetCertificate(string storeName, string sha1Hash, out string certificate, out string privateKey);

        void GetCertificate(string storeName, StoreType storeType, string sha1Hash, out string certificate, out string privateKey);

        byte[] GetCertificateBLOB(StoreType storeType, string storeName, string sha1Hash);

        string GetCertificatePEM(StoreType storeType, string storeName, string sha1Hash);

        byte[] GetPrivatKeyBLOB(StoreType storeType, string storeName, string sha1Hash);

        string GetPrivatKeyPEM(StoreType storeType, string storeName, string sha1Hash);

        void GetBLOB(StoreType storeType, string storeName, string sha1Hash, out byte[] certificate, out byte[] privateKey);

        void GetPEM(StoreType storeType, string storeName, string sha1Hash, out string certificate, out string privateKey);
    }
}
