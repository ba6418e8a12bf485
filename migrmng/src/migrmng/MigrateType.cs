/*
 * Holds three migration choices: All, Domains and Accounts.
 */
using System.Xml.Xsl;
using ForeignMigratorCore;

namespace migrmng
{
    enum MigrateType
    {
        All,
        Domains,
        Accounts
    }
}
