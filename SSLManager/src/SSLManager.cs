using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SSLManager
{
	/// <summary>
	/// Reads a site's SSL certificate: the certificate hash and store name from the IIS metabase
	/// (IMSAdminBase), the certificate and its private key from the certificate store.
	/// </summary>
	public class SSLManager : ISSLManager
	{
		// MD_SSL_CERT_HASH and MD_SSL_CERT_STORE_NAME of the metabase.
		private const int MD_SSL_CERT_HASH = 5506;
		private const int MD_SSL_CERT_STORE_NAME = 5511;

		public void GetDomainCertificate(string domainId, out string certificate, out string privateKey)
		{
			// Mono's COM activation aborts the runtime where ole32 is missing instead of throwing.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new PlatformNotSupportedException("The IIS metabase is reached through COM, only on Windows.");
			IMSAdminBase adminBase = (IMSAdminBase)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(METABASE.CLSID_MSAdminBase), true));
			IntPtr handle;
			Marshal.ThrowExceptionForHR(adminBase.OpenKey(new IntPtr(METABASE.METADATA_MASTER_ROOT_HANDLE), "/LM/W3SVC/" + domainId, METABASE.METADATA_PERMISSION_READ, 10000, out handle));
			try
			{
				byte[] hash = getData(adminBase, handle, MD_SSL_CERT_HASH, METABASE.BINARY_METADATA);
				byte[] store = getData(adminBase, handle, MD_SSL_CERT_STORE_NAME, METABASE.STRING_METADATA);
				GetCertificate(Encoding.Unicode.GetString(store).TrimEnd('\0'), BitConverter.ToString(hash).Replace("-", ""), out certificate, out privateKey);
			}
			finally
			{
				adminBase.CloseKey(handle);
			}
		}

		public void GetCertificate(string storeName, string sha1Hash, out string certificate, out string privateKey)
		{
			GetCertificate(storeName, StoreType.LocalMachine, sha1Hash, out certificate, out privateKey);
		}

		public void GetCertificate(string storeName, StoreType storeType, string sha1Hash, out string certificate, out string privateKey)
		{
			GetPEM(storeType, storeName, sha1Hash, out certificate, out privateKey);
		}

		public byte[] GetCertificateBLOB(StoreType storeType, string storeName, string sha1Hash)
		{
			return findCertificate(storeType, storeName, sha1Hash).RawData;
		}

		public string GetCertificatePEM(StoreType storeType, string storeName, string sha1Hash)
		{
			return toPEM("CERTIFICATE", GetCertificateBLOB(storeType, storeName, sha1Hash));
		}

		/// <summary>
		/// The RSA private key in PKCS#1 DER form; null when the store holds no key for it.
		/// </summary>
		public byte[] GetPrivatKeyBLOB(StoreType storeType, string storeName, string sha1Hash)
		{
			X509Certificate2 cert = findCertificate(storeType, storeName, sha1Hash);
			if (!cert.HasPrivateKey)
				return null;
			RSAParameters key = ((RSA)cert.PrivateKey).ExportParameters(true);
			MemoryStream body = new MemoryStream();
			foreach (byte[] value in new byte[][] { new byte[] { 0 }, key.Modulus, key.Exponent, key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ })
				writeDer(body, 0x02, value[0] >= 0x80 ? concat(new byte[] { 0 }, value) : value);
			MemoryStream der = new MemoryStream();
			writeDer(der, 0x30, body.ToArray());
			return der.ToArray();
		}

		public string GetPrivatKeyPEM(StoreType storeType, string storeName, string sha1Hash)
		{
			byte[] key = GetPrivatKeyBLOB(storeType, storeName, sha1Hash);
			return key == null ? null : toPEM("RSA PRIVATE KEY", key);
		}

		public void GetBLOB(StoreType storeType, string storeName, string sha1Hash, out byte[] certificate, out byte[] privateKey)
		{
			certificate = GetCertificateBLOB(storeType, storeName, sha1Hash);
			privateKey = GetPrivatKeyBLOB(storeType, storeName, sha1Hash);
		}

		public void GetPEM(StoreType storeType, string storeName, string sha1Hash, out string certificate, out string privateKey)
		{
			certificate = GetCertificatePEM(storeType, storeName, sha1Hash);
			privateKey = GetPrivatKeyPEM(storeType, storeName, sha1Hash);
		}

		private static byte[] getData(IMSAdminBase adminBase, IntPtr handle, int id, int dataType)
		{
			METADATA_RECORD record = new METADATA_RECORD();
			record.dwMDIdentifier = id;
			record.dwMDAttributes = METABASE.METADATA_NO_ATTRIBUTES;
			record.dwMDUserType = METABASE.IIS_MD_UT_SERVER;
			record.dwMDDataType = dataType;
			int required;
			adminBase.GetData(handle, "", ref record, out required);
			record.dwMDDataLen = required;
			record.pbMDData = Marshal.AllocHGlobal(required);
			try
			{
				Marshal.ThrowExceptionForHR(adminBase.GetData(handle, "", ref record, out required));
				byte[] data = new byte[record.dwMDDataLen];
				Marshal.Copy(record.pbMDData, data, 0, data.Length);
				return data;
			}
			finally
			{
				Marshal.FreeHGlobal(record.pbMDData);
			}
		}

		private static X509Certificate2 findCertificate(StoreType storeType, string storeName, string sha1Hash)
		{
			X509Store store = new X509Store(storeName, storeType == StoreType.LocalMachine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, sha1Hash, false);
				if (found.Count == 0)
					throw new ArgumentException("Certificate not found: " + sha1Hash, "sha1Hash");
				return found[0];
			}
			finally
			{
				store.Close();
			}
		}

		private static string toPEM(string label, byte[] data)
		{
			return "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") + "\n-----END " + label + "-----\n";
		}

		private static void writeDer(Stream stream, byte tag, byte[] value)
		{
			stream.WriteByte(tag);
			if (value.Length < 0x80)
				stream.WriteByte((byte)value.Length);
			else
			{
				byte[] length = BitConverter.GetBytes(value.Length);
				Array.Reverse(length);
				int skip = 0;
				while (length[skip] == 0)
					skip++;
				stream.WriteByte((byte)(0x80 | (4 - skip)));
				stream.Write(length, skip, 4 - skip);
			}
			stream.Write(value, 0, value.Length);
		}

		private static byte[] concat(byte[] a, byte[] b)
		{
			byte[] result = new byte[a.Length + b.Length];
			a.CopyTo(result, 0);
			b.CopyTo(result, a.Length);
			return result;
		}
	}
}
