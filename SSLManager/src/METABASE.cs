/*
 * Gathers constants named for IIS metabase access: a class identifier string, a master root
 * handle, a read permission flag, string and binary data-type codes, and attribute and user-type
 * values.
 */
namespace SSLManager
{
    class METABASE
    {
        public const string CLSID_MSAdminBase = "a9e69610-b80d-11d0-b9b9-00a0c922e750";
        public const int METADATA_MASTER_ROOT_HANDLE = 0;
        public const int METADATA_PERMISSION_READ = 0x00000001;
        public const int STRING_METADATA = 2;
        public const int BINARY_METADATA = 3;
        public const int METADATA_NO_ATTRIBUTES = 0;
        public const int IIS_MD_UT_SERVER = 0;
    }
}
