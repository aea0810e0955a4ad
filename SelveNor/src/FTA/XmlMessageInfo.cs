/*
 * Holds message metadata for XML and data-contract serialization. Dates and the authorization enum
 * are typed properties hidden from the XML serializer; string or int shadow properties carry them
 * on the wire and convert in both directions. ResolvePath expands tokens from the current date,
 * the sender and the subject, and ToString writes the object as an XML fragment.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using SelveNor.DefaultServices;

namespace SelveNor.FTA
{
	#region class XmlMessageInfo

	[DataContract]
	public class XmlMessageInfo
	{
		/// <summary>
		/// Created carries a time, while the expiry carries only a date.
		/// </summary>
		private const string DateFormatMaskXmlWithTime = "yyyy-MM-dd HH:mm:ss";
		private const string DateFormatMaskXmlNoTime = "yyyy-MM-dd";

		[XmlElement("id")]
		[DataMember(Name = "id")]
		public string MessageId { get; set; }

		[XmlElement("sender")]
		[DataMember(Name = "sender")]
		public string Sender { get; set; }

		[XmlArrayItem("recipient")]
		[XmlArray("recipients")]
		[DataMember(Name = "recipients")]
		public string[] Recipients { get; set; }

		[XmlIgnore]
		public DateTime Created { get; set; }

		[XmlIgnore]
		public DateTime ExpiresAt { get; set; }

		/// <summary>
		/// Tokens take the form "%TAG%" or "%TAG:n%", where n keeps the first n characters of a
		/// sender, domain or subject value. For Sender "bob@host", "%SENDER:3%_%%" becomes "bob_%".
		/// </summary>
		public string ResolvePath(string pathMask, int maxLength)
		{
			// The clock is read once, so every date token in one path comes from the same local
			// moment.
			DateTime dt = DateTime.Now;

			string result = Regex.Replace(
				pathMask,
				@"%(?<w>.*?)%",
				delegate(Match m)
					{
						string w = m.Groups["w"].Value;
						if (string.IsNullOrEmpty(w))
						{
							return "%";
						}

						// check for specific formats

						string[] parts = w.Split(':');
						// Tag matching is case-sensitive, and any text after a second colon is
						// ignored.
						string tag = parts[0];
						string val = null;

						switch (tag)
						{
							case "YY": return (dt.Year%100).ToString("00", CultureInfo.InvariantCulture);
							case "YYYY": return (dt.Year).ToString("0000", CultureInfo.InvariantCulture);
							case "MM": return (dt.Month).ToString("00", CultureInfo.InvariantCulture);
							case "M": return (dt.Month).ToString("0", CultureInfo.InvariantCulture);
							case "DD": return (dt.Day).ToString("00", CultureInfo.InvariantCulture);
							case "D": return (dt.Day).ToString("0", CultureInfo.InvariantCulture);
							// The domain is all text after the first '@'; if there is no '@', the
							// value stays null.
							case "DOMAIN":
								if (!string.IsNullOrEmpty(Sender))
								{
									int pos = Sender.IndexOf('@');
									if (pos >= 0)
									{
										val = Sender.Substring(pos + 1);
									}
								}
								break;
							case "SENDER":
								val = Sender;
								break;

							case "SUBJECT":
								val = Subject;
								break;
							default:
								// Unknown tags are left in place unchanged, percent signs
								// included.
								return m.Value;
						}

						int prefixLength;
						// Date tags return before this point, so a length suffix on them has no
						// effect. A length of 0, or one not shorter than the value, leaves the
						// value whole.
						if (!string.IsNullOrEmpty(val) && parts.Length > 1 && int.TryParse(parts[1],
						                                                                   NumberStyles.None,
						                                                                   CultureInfo.InvariantCulture,
						                                                                   out prefixLength) &&
						    val.Length > prefixLength && prefixLength > 0)
						{
							val = val.Substring(0, prefixLength);
						}

						return val;
					});

			// The limit applies to the expanded text, so a cut can split a substituted value.
			if (result.Length > maxLength)
				return result.Substring(0, maxLength);
			else
				return result;
		}

		#region XmlExpires property for Serializer

		[XmlElement("expires_at")]
		[DataMember(Name = "expires_at")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string XmlExpires
		{
			get
			{
				// Serializing drops any time of day from ExpiresAt.
				return ExpiresAt.ToString(DateFormatMaskXmlNoTime, CultureInfo.InvariantCulture);
			}
			set { ExpiresAt = ParseDate(value, DateFormatMaskXmlNoTime); }
		}

		#endregion

		public override string ToString()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;

			StringBuilder builder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlWriter.Create(builder, settings))
			{
				// Uses the runtime type, so an XmlMessage also writes its body and attachments.
				XmlSerializer serializer = new XmlSerializer(GetType());

				serializer.Serialize(xmlWriter, this);
			}

			return builder.ToString();
		}

		#region XmlAuthorization property for Serializer

		[XmlElement("authorization")]
		[DataMember(Name = "authorization")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int XmlAuthorization
		{
			get { return (int) Authorization; }
			// Any integer is cast to the enum without a range check.
			set { Authorization = (SecureOption) value; }
		}

		[XmlElement("authorization_description")]
		[DataMember(Name = "authorization_description")]
		public string AuthorizationDescription { get; set; }

		#endregion

		[XmlElement("subject")]
		[DataMember(Name = "subject")]
		public string Subject { get; set; }

		[XmlElement("size")]
		[DataMember(Name = "size")]
		public string Size { get; set; }

		[XmlIgnore]
		public SecureOption Authorization { get; set; }

		#region XmlCreated property for Serializer

		[XmlElement("created_at")]
		[DataMember(Name = "created_at")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string XmlCreated
		{
			get
			{
				return Created.ToString(DateFormatMaskXmlWithTime, CultureInfo.InvariantCulture);
			}
			set { Created = ParseDate(value, DateFormatMaskXmlWithTime); }
		}

		#endregion

		/// <summary>
		/// Tries the expected mask first, then a general invariant-culture parse, and finally falls
		/// back to the current local time, so a missing or unreadable date never throws. For
		/// example, a date-only created_at fails the exact mask but parses in the second step, at
		/// midnight.
		/// </summary>
		private static DateTime ParseDate(string value, string preferredMask)
		{
			// Parse date

			DateTime tdate;

			if (DateTime.TryParseExact(value, preferredMask,
			                           CultureInfo.InvariantCulture,
			                           DateTimeStyles.None,
			                           out tdate))
			{
				return tdate;
			}
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None,
			                      out tdate))
			{
				return tdate;
			}

			return DateTime.Now;
		}
	}

	#endregion

	#region class XmlMessageArray

	/// <summary>
	/// Each XML item is named "message", while the data-contract member is named "messages".
	/// </summary>
	[DataContract]
	[XmlRoot("messages")]
	public class XmlMessageInfoArray
	{
		[XmlElement("message")]
		[DataMember(Name = "messages")]
		public XmlMessage[] Messages { get; set; }
	}

	#endregion
}
