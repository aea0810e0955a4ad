using System.Xml;

namespace SelveNor
{
	/// <summary>
	/// A parsed server reply that can be turned into an XML document, as kept for the server settings.
	/// </summary>
	public interface IResponseContentXmlConverter
	{
		XmlDocument ConvertResponseToXmlDocument();
	}
}
