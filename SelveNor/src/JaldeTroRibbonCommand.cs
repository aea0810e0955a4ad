/*
 * Lists seven ribbon commands, numbered 0 to 6 in declaration order.
 */
using System.Xml.Serialization;

namespace SelveNor {
	public enum JaldeTroRibbonCommand {
		[XmlEnum] AttachFile,
		[XmlEnum] AttachFolder,
		[XmlEnum] AttachAll,
		[XmlEnum] SecureSend,
		[XmlEnum] Resend,
		[XmlEnum] FileRequest,
		[XmlEnum] Options,
		/// <summary>
		/// These aliases share values with FileRequest, Options and SecureSend, so no comparison
		/// can tell them apart.
		/// </summary>
		InsertFileRequest = FileRequest,
		ShowOptions = Options,
		SecureMessage = SecureSend
	}
}
