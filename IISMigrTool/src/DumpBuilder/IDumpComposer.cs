/*
 * Contract for writing a dump into a backup folder, using mappings produced by content
 * preparation.
 */
using System.Collections;
using System.Collections.Specialized;

namespace IISMigrTool.DumpBuilder
{
	public interface IDumpComposer
	{
		void PrepareDump(string backupFolder, Hashtable directoryMapping,
						 StringDictionary customErrorsMapping);
	}
}
