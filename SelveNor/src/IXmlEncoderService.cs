/*
 * Declares XML text encoding, array-to-XML building, and turning an HTTP response into a parser.
 */
using System;

namespace SelveNor
{
    public interface IXmlEncoderService
    {
        string XmlEncode(string text);

        string CreateArrayXml(string rootElementName, string elementName, String[] values);

        IXmlParser CreateParser(HttpResponseData response);
    }
}
