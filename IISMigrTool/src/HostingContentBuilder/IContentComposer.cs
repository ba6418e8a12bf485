/*
 * Contract for preparing content in a backup folder and then exposing the mapping file name and
 * mappings it produced.
 */
using System.Collections;
using System.Collections.Specialized;

namespace IISMigrTool.HostingContentBuilder
{
	public interface IContentComposer
	{
		void PrepareContent(string backupFolder);
		string MappingFileName { get; }
		Hashtable DirectoryMapping { get; }
		StringDictionary CustomErrorsMapping { get; }
	}
}
