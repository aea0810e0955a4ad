/*
 * Declares path-based XML reading; SelectNodes returns further parsers, so queries on selected
 * nodes can nest.
 */
using System.Collections.Generic;

namespace SelveNor
{
    public interface IXmlParser
    {
        bool IsEmpty { get; }

        string[] ReadErrors();

        string[] ParseList(string path);

        string GetData(string path);


        IEnumerable<IXmlParser> SelectNodes(string path);
    }
}
