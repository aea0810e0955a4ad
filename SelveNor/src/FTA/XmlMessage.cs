/*
 * A full message adds body text and an attachment list to the shared message fields. The wrapper
 * nests it inside an outer element.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SelveNor.DefaultServices;

namespace SelveNor.FTA
{
	[DataContract]
	[XmlRoot("message")]
	public class XmlMessage
		: XmlMessageInfo
	{
		[XmlElement("message")]
		[DataMember(Name = "message")]
		public string Message { get; set; }

		[XmlArray("attachments")]
		[XmlArrayItem("attachment")]
		[DataMember(Name = "attachments")]
		public XmlAttachmentInfo[] Attachments { get; set; }
	}

	#region class XmlMessageWrapper

	/// <summary>
	/// Both the root and the child element are named "message".
	/// </summary>
	[DataContract]
	[XmlRoot("message")]
	public class XmlMessageWrapper
	{
		[XmlElement("message")]
		[DataMember(Name = "message")]
		public XmlMessage Message { get; set; }
	}

	#endregion
}
