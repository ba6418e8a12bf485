/*
 * Supplies server facts to MigrationInfoBase from the panel database, a version file and the
 * network adapters. GetKeyNumber returns the zalnotor_key_id of the key_history row with the
 * highest id, or an empty string if the table is empty. GetServerInfo fills a PkPserverInfo by key
 * with several things: counts of clients, domains, resellers, subdomains, mail names and
 * mailboxes; the OS string; the product version; feature flags; and the IP and MAC lists. Each
 * method calls psa.getInstance() and then opens its own PSAMySQLDatabase.
 */
using System;
using System.Collections;
using System.IO;
using psaobsolete;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace DraraNix
{
    public class MigrationInfo : MigrationInfoBase
    {
        public MigrationInfo()
        {

        }

        protected override string GetKeyNumber()
        {
            // Initializes the psa COM object before a PSAMySQLDatabase is created; the returned
            // instance is not used.
            psa.getInstance();
            PSAMySQLDatabase psaDb = new PSAMySQLDatabase();
            // ORDER BY id DESC puts the newest row first, so reading one row is enough.
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT zalnotor_key_id FROM key_history ORDER BY id DESC"))
            {
                if (rs.next())
                {
                    return rs[0];
                }
            }
            return "";
        }

        protected override PkPserverInfo GetServerInfo()
        {
            PkPserverInfo arrInfo = new PkPserverInfo();
            psa.getInstance();
            PSAMySQLDatabase psaDb = new PSAMySQLDatabase();
            arrInfo["vz"] = psa.isVPS;

            string adminEmail = psaDb.getParam("admin_email");
            // An empty admin_email leaves the adminEmail key unset instead of storing an empty
            // string.
            if (adminEmail.Length != 0)
                arrInfo["adminEmail"] = adminEmail;

            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM clients"))
            {
                if (rs.next())
                    arrInfo["clients"] = Convert.ToInt32(rs[0]);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM domains"))
            {
                if (rs.next())
                    arrInfo["domains"] = Convert.ToInt32(rs[0]);
            }
            // A reseller is counted as a client whose create_domains permission has the value
            // 'true'.
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM clients c,Permissions p WHERE c.perm_id = p.id AND p.permission='create_domains' AND p.value='true'"))
            {
                if (rs.next())
                    arrInfo["resellers"] = Convert.ToInt32(rs[0]);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM subdomains"))
            {
                if (rs.next())
                    arrInfo["subdomains"] = Convert.ToInt32(rs[0]);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM mail"))
            {
                if (rs.next())
                    arrInfo["mailnames"] = Convert.ToInt32(rs[0]);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT COUNT(*) FROM mail m WHERE m.postbox='true'"))
            {
                if (rs.next())
                    arrInfo["mailboxes"] = Convert.ToInt32(rs[0]);
            }
            arrInfo["os"] = Environment.OSVersion.ToString();

            // version stays empty when the file can't be read. The listed exceptions are logged
            // and swallowed, and any other exception propagates out of GetServerInfo.
            string version = "";
            try
            {
                // Reads only the first line of the file named version under the product root,
                // which comes from the factory's PsaInstance.
                using (StreamReader sr = new StreamReader(Path.Combine(MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().PsaRootDirectory, "version")))
                {
                    version = sr.ReadLine();
                }
            }
            catch (System.ArgumentException ex)
            {
                Logger.Error("serverInfo version", ex);
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error("serverInfo version", ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.Error("serverInfo version", ex);
            }
            catch (IOException ex)
            {
                Logger.Error("serverInfo version", ex);
            }
            arrInfo["version"] = version;

            // 1-COUNT(*) is 1 when no row sets this param to 'false', so the flag is true unless
            // it is explicitly disabled. For example, one matching row gives 1-1=0, so the flag is
            // false. No row gives 1, so the flag is true.
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT 1-COUNT(*) FROM misc WHERE param='domain_registration' and val='false'"))
            {
                if (rs.next())
                    arrInfo["domainRegistration"] = (Convert.ToInt32(rs[0]) == 1);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT 1-COUNT(*) FROM misc WHERE param='cert_purchasing' and val='false'"))
            {
                if (rs.next())
                    arrInfo["certPurchasing"] = (Convert.ToInt32(rs[0]) == 1);
            }
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT 1-COUNT(*) FROM misc WHERE param='extras' and val='false'"))
            {
                if (rs.next())
                    arrInfo["extras"] = (Convert.ToInt32(rs[0]) == 1);
            }
            // Unlike the flags above, any send_announce row makes receiveInfo false, whatever its
            // val.
            using (psaobsolete.PSAMySQLRecordSet rs = psaDb.query("SELECT 1-COUNT(*) FROM misc WHERE param='send_announce'"))
            {
                if (rs.next())
                    arrInfo["receiveInfo"] = (Convert.ToInt32(rs[0]) == 1);
            }
            // The casts need arrInfo to already hold ArrayLists under ips and macs; this method
            // does not create them.
            foreach (string ip in NetworkAdapters.IPAddressStringList)
            {
                ((ArrayList)arrInfo["ips"]).Add(ip);
            }
            foreach (string mac in NetworkAdapters.MacAddressList)
            {
                ((ArrayList)arrInfo["macs"]).Add(mac);
            }

            return arrInfo;
        } // GetServerInfo
    } // class MigrationInfo
}
