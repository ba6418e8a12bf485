/*
 * Wraps the psa COM singleton behind IPsaInstance. Directory paths come from its named settings
 * and are cached per instance after the first read. Limits, user checks and the ref RunAsAdmin go
 * to the singleton on every call. The static constructor calls psa.getInstance() once so the COM
 * object exists before any member runs. CreateMigrationInfo returns a new MigrationInfo, and the
 * string RunAsAdmin overload goes through PMMPsaTask instead of the COM object.
 */
using System;
using Microsoft.Win32;
using ForeignMigratorCore.ZalnotorData;
using PMMPsaTasks;
using psaobsolete;

namespace DraraNix
{
    public class PsaInstance : IPsaInstance
    {
        /// <summary>
        /// Null means not yet read. A setting that itself comes back null is looked up again on
        /// every access.
        /// </summary>
        private string m_psaRootDirectory = null;
        private string m_psaVHostDirectory = null;
        private string m_tomCatDirectory = null;
        private string m_mySqlBinDirectory = null;

        static PsaInstance()
        {
            psaobsolete.psa.getInstance();  // init com object
        }

        #region IPsaInstance Members

        public string PsaRootDirectory
        {
            get
            {
                if (m_psaRootDirectory == null)
                {
                    m_psaRootDirectory = psaobsolete.psa.getInstance()["PRODUCT_ROOT_D"];
                }
                return m_psaRootDirectory;
            }
        }

        public string PsaVHostDirectory
        {
            get
            {
                if (m_psaVHostDirectory == null)
                {
                    m_psaVHostDirectory = psaobsolete.psa.getInstance()["HTTPD_VHOSTS_D"];
                }
                return m_psaVHostDirectory;
            }
        }

        public string TomCatDirectory
        {
            get
            {
                if (m_tomCatDirectory == null)
                {
                    m_tomCatDirectory = psaobsolete.psa.getInstance()["CATALINA_HOME"];
                }
                return m_tomCatDirectory;
            }
        }

        public string MySqlBinDirectory
        {
            get
            {
                if (m_mySqlBinDirectory == null)
                {
                    m_mySqlBinDirectory = psaobsolete.psa.getInstance()["MYSQL_BIN_D"];
                }
                return m_mySqlBinDirectory;
            }
        }

        public ForeignMigratorCore.MigrationInfoBase CreateMigrationInfo()
        {
            return new MigrationInfo();
        }

        /// <summary>
        /// Runs application with parameters in userDir through PMMPsaTask. It copies the task's
        /// Output to the out parameter and returns its ResultCode.
        /// </summary>
        public uint RunAsAdmin(string application, string parameters, string userDir, out string Output)
        {
            PMMPsaTaskResult res = PMMPsaTask.RunAsAdmin(application, parameters, userDir);
            Output = res.Output;
            return res.ResultCode;
        }

        /// <summary>
        /// Done is passed by reference to the COM call, which can write to it; the COM call's int
        /// result is returned unchanged.
        /// </summary>
        public int RunAsAdmin(ref bool Done)
        {
            return psaobsolete.psa.getInstance().runAsAdmin(ref Done);
        }

        /// <summary>
        /// Null and empty names are rejected before the COM call.
        /// </summary>
        public bool UserExists(string userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (userName == string.Empty)
            {
                throw new ArgumentException("userName");
            }

            return psa.getInstance().userExists(userName);
        }

        /// <summary>
        /// Not cached: each read asks the COM object again, and so do the three counts below.
        /// </summary>
        public int MaxClientsCount
        {
            get
            {
                return psa.getInstance().maxClientsCount;
            }
        }

        public int MaxDomainsCount
        {
            get
            {
                return psa.getInstance().maxDomainsCount;
            }
        }

        public int MaxWebUsersCount
        {
            get
            {
                return psa.getInstance().maxWebUsersCount;
            }
        }

        public int MaxMailNamesCount
        {
            get
            {
                return psa.getInstance().maxMailNamesCount;
            }
        }
        #endregion
    }
}
