/*
 * Gives a body text format, where Text aliases PlainText (0) and Unknown is 2, not the default.
 */
using System.Xml.Serialization;

namespace SelveNor {
	public enum TextMode {
		PlainText,
		Html,
		Unknown,
		Text = PlainText,
	}
}
