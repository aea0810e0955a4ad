using System;
using System.Xml.Serialization;

namespace SelveNor {
	/// <summary>
	/// Enum to decide where a block of text should be injected in an email message.
	/// The position is somewhat dependent on whether the mode is HTML or PlainText.
	/// </summary>
	public enum InjectTextPosition {
		/// <summary>
		/// The enum is value based, so reordering members changes the stored meaning of each
		/// position.
		/// </summary>
		EndOfBody,
		StartOfBody,
		AfterSignature,
		BeforeSignature,
		Default = EndOfBody,
		TemporaryOnTop = StartOfBody,
		SignatureOrReply = AfterSignature,
		PreSignature = BeforeSignature,
		Start = StartOfBody
	}
}
