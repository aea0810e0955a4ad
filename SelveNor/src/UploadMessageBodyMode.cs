using System.Xml.Serialization;

namespace SelveNor {
	/// <summary>
	/// Options for when and if the html-version of email bodies should be uploaded.
	/// </summary>
	public enum UploadMessageBodyMode {
		/// <summary>
		/// Use the html version if it is available.
		/// </summary>
		AttemptHtml,

		/// <summary>
		/// Always use plain text.
		/// </summary>
		DisableHtml,
		
		/// <summary>
		/// Do not upload bodies of messages at all (failsafe)
		/// </summary>
		NoText,
		UseHtml = AttemptHtml,
		QuoteAndEncodePlainText = DisableHtml
	}
}
