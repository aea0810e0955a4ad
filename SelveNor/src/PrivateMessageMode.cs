using System.Xml.Serialization;

namespace SelveNor {
	/// <summary>
	/// Enum that decides how private messages are handled information flow-wise.
	/// </summary>
	public enum PrivateMessageMode {

		/// <summary>
		/// Prefer message by server, but fall back to msg with inline attachments if possible.
		/// </summary>
		[XmlEnum]
		Default = 0,
		/// <summary>
		/// Prefer sending message by server.
		/// </summary>
		[XmlEnum]
		UseServer,
		/// <summary>
		/// Force attempt to send pdf without inline attachments to avoid secure message.
		/// </summary>
		[XmlEnum]
		UsePdfIgnoreInlineAttachments,
		/// <summary>
		/// Attempt to save a copy of this email as msg with inline attachments
		/// and reference it on the created secure message.
		/// </summary>
		[XmlEnum]
		UseMsgWithInlineAttachments,
		[XmlEnum]
		Choice,
		Disable = UsePdfIgnoreInlineAttachments,
		AlwaysCheck = Choice,
		ServerSide = UseServer,
		Hybrid = Default
	}
}
