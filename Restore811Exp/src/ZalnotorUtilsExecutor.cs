/*
 * Runs the ftpmng utility for this version. The domain names are written to a temporary file
 * joined by ";", and the tool is told to reconfigure those virtual hosts by reading that file.
 * Failures are registered and handed to Msc.HandleException.
 */
using System;

using System.Collections;

using RestoreCommon;
using psacommon;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace Restore811Exp
{
	public class ZalnotorUtilsExecutor: Restore76Exp.ZalnotorUtilsExecutor, IZalnotorUtilsExecutor
	{
		public ZalnotorUtilsExecutor( bool forInplace )
			: base( forInplace )
		{
		}

		override public void ExecFtpMng( IList domainNames )
		{
			try
			{
				FileLog.AddLog( "ftpmng is executed" );
				string domainsNamesFile = writeStringsIntoTempFile( domainNames, ";" );
				m_env.execUtil( "ftpmng", "--reconfigure-vhosts " + ExecUtils.escapeCmdArgument( "--vhost-names=" + domainsNamesFile ) + " --via-file" );
			}
			catch( Exception ex )
			{
				Logger.RegisterError( ex );
				Msc.HandleException( ex, false, true );
			}
		}
	}
}
