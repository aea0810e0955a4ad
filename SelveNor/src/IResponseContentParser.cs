/*
 * Reads a server response: its error list, values by path, and nested node sets.
 */
using System.Collections.Generic;

namespace SelveNor
{
	public interface IResponseContentParser
	{
		string[] ReadErrors();
		string GetData(string path);
		IEnumerable<IResponseContentParser> SelectNodes(string collectionFieldPath, string elementName);
	}
}
