/*
 * Declares the step that converts extracted hosting data from one directory into another.
 */
using ForeignMigratorCore;

namespace TransformSup
{
    /// <summary>
    /// Domain transformer.
    /// </summary>
	public interface IHostingTransformer
	{
		void ProcessDomains(DumpDescription dumpDesc, string srcDir, string dstDir);

	}
}
