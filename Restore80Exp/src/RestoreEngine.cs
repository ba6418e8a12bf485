/*
 * Extends the in-place restore engine with domain alias restore, mailbox permission restore and
 * DNS zones for aliases. At the BEFORE_ADD stage an alias is inserted as a child of the current
 * domain. At the ADDED stage it gets its own DNS zone, stored in m_aliasesDNSZones under the alias
 * name. After the base DNS processing, the current domain's zone records become templates in which
 * the domain name suffix is replaced by a placeholder. Each alias of the domain then receives one
 * record per template in its own zone. The zone map is emptied in cleanupAfterDomanAdded, so it
 * only holds zones created since the last cleanup.
 */
using System;
using System.Collections;

namespace Restore80Exp
{
    /// <summary>
    /// Restore engine for Zalnotor 8.0.
    /// </summary>
    public class RestoreEngine : Restore76Exp.InplaceRestoreEngine,  IMigrationEngine80
    {
        /// <summary>
        /// Constructs RestoreEngine.
        /// </summary>
        /// <param name="forInplace">Dmg-Up flag.</param>
        public RestoreEngine(bool forInplace)
            : base(forInplace)
        {
        }
        
        /// <summary>
        /// Domain alias restore processing.
        /// </summary>
        /// <param name="stage">At the ObjectMigrationStage.BEFORE_ADD stage the restore engine:
        /// 1. Checks if the alias restore is enabled. The method returns false otherwise;
        /// 2. Inserts the alias and makes it a child of the current domain instance.
        /// At the ObjectMigrationStage.ADDED stage the restore engine:
        /// 3. Creates the DNS zone for the alias and updates dns_zone_id field of the alias.
        /// </param>
        /// <param name="alias">Domain alias to be restored.</param>
        /// <returns>Result of the operation - true if successful, false otherwise.</returns>
        public override bool AddDomainAlias(ForeignMigratorCore.ObjectMigrationStage stage, psabackup.domain_alias alias)
        {
            // Any exception, including the null alias check below, is logged through IgnoreError
            // and reported as false rather than rethrown.
            try
            {
                if (alias == null)
                    throw new System.ArgumentNullException("alias");

                // Without a current domain there is no parent to attach the alias to, so the alias
                // is skipped and nothing is inserted.
                if (m_currentDomain == null)
                    return false;

                switch (stage)
                {
                    case ForeignMigratorCore.ObjectMigrationStage.BEFORE_ADD:                        
                        if (!isDomainAliasRestoreEnable(alias))
                            return false;

                        // The alias takes the current domain's id so that the inserted row refers
                        // to its parent domain.
                        psabackup.domain _domain = (psabackup.domain)m_currentDomain.m_obj;
                        alias.m_dom_id = _domain.m_id;

                        // for Zalnotor 8.0 and after:
                        if (alias.m_type != null)
                        {
                            // When a type is present, web is always enabled and mail follows the
                            // type: "full" gives "True", lowercased to "true", and any other type
                            // gives "false".
                            alias.m_web = "true";
                            alias.m_mail = (alias.m_type == "full").ToString().ToLower();
                        }

                        // Insert alias and make its desc

                        psabackup.ObjectDesc aliasDesc = createObjectDesc(alias);
                        // If the insert fails, the alias is not linked and m_currentAlias keeps
                        // whatever value it had before.
                        if (!insert(aliasDesc))
                            return false;
                        // The parent and child links are set in both directions so the alias is
                        // reachable from the domain and the domain from the alias.
                        m_currentDomain.m_childs.Add(aliasDesc);
                        aliasDesc.m_parents.Add(m_currentDomain);
                        m_currentDomainConatainsAliases = true;
                        // Remembered because the ADDED stage receives only the plain alias object,
                        // and the zone must be created for the inserted description.
                        m_currentAlias = aliasDesc;

                        break;                       

                    case ForeignMigratorCore.ObjectMigrationStage.ADDED:
                        
                        // If BEFORE_ADD did not set m_currentAlias, it is null here,
                        // createAliasDnsZone throws ArgumentNullException, and the catch below
                        // turns that into false.
                        if (!createAliasDnsZone(m_currentAlias))
                            return false;
                        // Cleared only after the zone is created; on failure it stays set.
                        m_currentAlias = null;

                        break;
                    default:
                        break;
                }

                // Stages other than BEFORE_ADD and ADDED do nothing and still report success.
                return true;
            }
            catch (System.Exception e)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(e);
                return false;
            }
        }

        #region Overriden methods
        /// <summary>
        /// Also empties the alias zone map so that the next domain starts with no alias zones.
        /// </summary>
        protected override void cleanupAfterDomanAdded()
        {
            base.cleanupAfterDomanAdded();
            m_aliasesDNSZones.Clear();
        }

        /// <summary>
        /// Alias records are built after the base DNS processing, from the domain's zone records as
        /// they stand in the database at that point.
        /// </summary>
        protected override void processDNS()
        {
            base.processDNS();
            fillDomainAliasDNSZones();
        }
        #endregion

        #region Support methods

        DomainAliasDnsRecordTemplate[] createDomainAliasZoneTemplate(string domainDnsZoneId, string domainName, string displayDomainName)
        {
            if (domainDnsZoneId == null || domainDnsZoneId == string.Empty)
                throw new System.ArgumentException("domainDnsZoneId");

            if (domainName == null || domainName == string.Empty)
                throw new System.ArgumentException("domainName");

            if (displayDomainName == null || displayDomainName == string.Empty)
                throw new System.ArgumentException("displayDomainName");

            // The zone id goes through Convert.ToInt64 before it is placed in the SQL text, so a
            // non-numeric id throws FormatException.
            using (psaobsolete.PSAMySQLRecordSet record = m_env.db.query(string.Format("SELECT `type`, `host`, `val`, `opt`, `displayHost`, `displayVal` FROM `dns_recs` WHERE dns_zone_id = {0}", Convert.ToInt64(domainDnsZoneId))))
            {
                ArrayList list = new ArrayList(record.Count);
                while (record.next())
                {
                    DomainAliasDnsRecordTemplate template = new DomainAliasDnsRecordTemplate();
                    template.Type = record[0];
                    template.Host = DomainAliasDnsRecordTemplate.GetTemplateRecord(record[1], domainName);
                    template.Val = DomainAliasDnsRecordTemplate.GetTemplateRecord(record[2], domainName);
                    template.Opt = record[3];
                    template.DisplayHost = DomainAliasDnsRecordTemplate.GetTemplateRecord(record[4], displayDomainName);
                    template.DisplayVal = DomainAliasDnsRecordTemplate.GetTemplateRecord(record[5], displayDomainName);
                    list.Add(template);
                }
                // A zone with no records gives an empty array, so no alias records are created.
                return (DomainAliasDnsRecordTemplate[])list.ToArray(typeof(DomainAliasDnsRecordTemplate));
            }
        }

        /// <summary>
        /// Restores a permission of the current mailbox.
        /// </summary>
        /// <param name="perm">Permission to be restored.</param>
        /// <returns>Result of the operation - true if successful, false otherwise.</returns>
        public bool AddMailBoxPermission(psabackup.permission perm)
        {
            try
            {
                // Without a current mailbox there is no owner for the permission, so it is skipped
                // with a warning.
                if (m_currentMail == null)
                {
                    ForeignMigratorCore.Logger.Logger.Warning("AddMailBoxPermission failed. Current mailbox is null");
                    return false;
                }

                psabackup.mail currentMail = (psabackup.mail)m_currentMail.m_obj;

                // The permission starts with the mailbox's current permission id. When
                // addPermission returns a new id, the mailbox is pointed at it and saved again.
                perm.m_id = currentMail.m_perm_id;
                psabackup.ObjectDesc permDesc = createObjectDesc(perm);
                string newPermID = addPermission(permDesc);
                if (newPermID != null)
                {
                    currentMail.m_perm_id = newPermID;
                    currentMail.saveAgain(m_env);
                }

                // The permission is linked under the mailbox, and true is returned, even when
                // addPermission returned null.
                m_currentMail.m_childs.Add(permDesc);
                permDesc.m_parents.Add(m_currentMail);

                return true;
            }
            catch (System.Exception e)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(e);
                return false;
            }
        }

        #region Aliases DNS zone processing
        /// <summary>
        /// Every alias of the current domain gets one record per template taken from the parent
        /// zone. An alias missing from m_aliasesDNSZones is skipped.
        /// </summary>
        void fillDomainAliasDNSZones()
        {
            psabackup.domain _domain = (psabackup.domain)m_currentDomain.m_obj;
            // Templates are built once per domain and reused for every alias row read below.
            DomainAliasDnsRecordTemplate[] templates = createDomainAliasZoneTemplate(_domain.m_dns_zone_id, _domain.m_name, _domain.m_displayName);

            // Aliases are read back from the database by domain id, so every stored alias row of
            // this domain is visited, not only the aliases inserted in this run.
            using (psaobsolete.PSAMySQLRecordSet domainAliases = m_env.db.query(string.Format("SELECT `name`, `displayName`, `dns_zone_id` FROM `domain_aliases` WHERE `dom_id` = {0}", Convert.ToInt64(_domain.m_id))))
            {
                while (domainAliases.next())
                {
                    foreach(DomainAliasDnsRecordTemplate template in templates)
                    {
                        psabackup.dns_rec rec = new psabackup.dns_rec();
                        // Columns are read by position: 0 is the name, 1 the display name and 2
                        // the alias zone id.
                        rec.m_dns_zone_id = domainAliases[2];
                        rec.m_type = template.Type;
                        string aliasName = domainAliases[0];
                        // Example: host template "mail.{0}." with alias "alias.test" gives
                        // "mail.alias.test."; a template with no placeholder is returned
                        // unchanged.
                        rec.m_host = template.GetFullHost(aliasName);
                        rec.m_val = template.GetFullVal(aliasName);
                        rec.m_displayHost = template.GetFullDisplayHost(domainAliases[1]);
                        rec.m_displayVal = template.GetFullDisplayVal(domainAliases[1]);
                        rec.m_opt = template.Opt;
                        rec.m_id = "0";
                        rec.m_time_stamp = getDnsRecorTimeStamp();

                        // The zone lookup happens after the record is built. Aliases whose zone
                        // was not created since the last cleanup are not in the map and get no
                        // records.
                        psabackup.ObjectDesc dnsZone_desc = (psabackup.ObjectDesc)m_aliasesDNSZones[aliasName];
                        if (dnsZone_desc == null)
                            continue;

                        psabackup.ObjectDesc rec_desc = createObjectDesc(rec);
                        // A failed insert skips only this record; the rest of the templates and
                        // aliases are still processed.
                        if (!insert(rec_desc))
                            continue;

                        rec_desc.m_parents.Add(dnsZone_desc);
                        dnsZone_desc.m_childs.Add(rec_desc);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a zone named after the alias, inserts it, links it under the alias, records it in
        /// m_aliasesDNSZones and stores its id on the alias. The null check sits outside the try,
        /// so a null description throws to the caller.
        /// </summary>
        protected bool createAliasDnsZone(psabackup.ObjectDesc aliasDesc)
        {
            if (aliasDesc == null)
                throw new System.ArgumentNullException("aliasDesc");

            try
            {
                psabackup.domain_alias alias = (psabackup.domain_alias)aliasDesc.m_obj;
                psabackup.dns_zone dnsZone = new psabackup.dns_zone();
                dnsZone.m_name = alias.m_name;
                dnsZone.m_displayName = alias.m_displayName;
                setDnsZoneParams(dnsZone, true);
                psabackup.ObjectDesc dnsZoneDesc = createObjectDesc(dnsZone);

                if (!insert(dnsZoneDesc))
                    return false;

                aliasDesc.m_childs.Add(dnsZoneDesc);
                dnsZoneDesc.m_parents.Add(aliasDesc);

                // Correct DNS zone id

                dnsZone = (psabackup.dns_zone)dnsZoneDesc.m_obj;
                // Hashtable.Add throws on a duplicate alias name. The catch below then returns
                // false, although the zone has already been inserted.
                m_aliasesDNSZones.Add(alias.m_name, dnsZoneDesc);
                // The id is read from the description's object after insert, so the alias refers
                // to the stored zone.
                alias.m_dns_zone_id = dnsZone.m_id;
                // Saves m_currentAlias rather than aliasDesc; when called from AddDomainAlias both
                // are the same description.
                m_currentAlias.saveAgain(m_env);

                // Add dnsZoneDescs dictionary entry for dNS records
                m_currentDomainDNSRecords.Add(dnsZoneDesc, new ArrayList());

                return true;
            }
            catch (System.Exception e)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(e);
                return false;
            }
        }

        /// <summary>
        /// Maps alias name to the alias zone's description, filled by createAliasDnsZone and read
        /// by fillDomainAliasDNSZones.
        /// </summary>
        readonly Hashtable m_aliasesDNSZones = new Hashtable();
        #endregion
        #endregion
    }
}
