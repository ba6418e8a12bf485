/*
 * Holds the component name used to check whether ColdFusion is installed.
 */
namespace Restore82Exp
{
	class Constants
	{
		public const string ColdFusionComponentName = "coldfusion";
	}
}
