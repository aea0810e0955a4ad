/*
 * Turns an attachment upload response into an UploadedAttachmentInfo. A parser from the content
 * encoding service reads each field by path. Small helpers turn text into nullable booleans and
 * longs, so an absent or malformed field becomes null rather than an error.
 */
using System;
using System.Globalization;

namespace SelveNor.FTA
{
	internal static class UploaderUtilities
	{
		#region AttachmentInfoVersion enum

		private enum AttachmentInfoVersion
		{
			V0,
			V30446
		}
		#endregion

		/// <summary>
		/// Accepts "true" or "false" in any case, or a plain number equal to 0 or 1. "01" counts as
		/// true, while "yes", "2" or " 1" give null.
		/// </summary>
		private static bool? ParseBool(string source)
		{
			if (!string.IsNullOrWhiteSpace(source))
			{
				switch (source.ToUpperInvariant())
				{
					case "TRUE":
						return true;
					case "FALSE":
						return false;
					default:
						var value = ParseLongInternal(source);
						if (value.HasValue)
						{
							switch (value.Value)
							{
								case 0:
									return false;
								case 1:
									return true;
							}
						}
						break;
				}
			}

			return null;
		}

		private static long? ParseLong(string source)
		{
			if (!string.IsNullOrEmpty(source))
				return ParseLongInternal(source);

			return null;
		}

		private static long? ParseLongInternal(string source)
		{
			long val;
			// NumberStyles.None allows digits only, with no sign, spaces or separators, so "-5" or
			// "1,000" give null.
			if (Int64.TryParse(source, NumberStyles.None, CultureInfo.InvariantCulture,
			                   out val))
			{
				return val;
			}

			return null;
		}

		public static UploadedAttachmentInfo ReadResponseAttachmentInfo(IContentEncodingService contentEncodingService, HttpResponseData data, SharedSettings settings)
		{
			IResponseContentParser parser = contentEncodingService.CreateParser(data);

			// Servers at API version 30446 or above report blocking through the content_blocked
			// fields, while older ones use the anti-virus fields.
			AttachmentInfoVersion version = settings.ApiVersion >= 30446 ? AttachmentInfoVersion.V30446 : AttachmentInfoVersion.V0;

			string infoMessage;
			bool? av_infected;

			switch (version)
			{
					case AttachmentInfoVersion.V30446:
						{
							infoMessage = parser.GetData("attachment/content_blocked_message");
							av_infected = ParseBool(parser.GetData("attachment/content_blocked"));
							break;
						}

					default:
						{
							infoMessage = parser.GetData("attachment/av_info");
							//av_scanned is not in response if upload is done to storage 
							av_infected = ParseBool(parser.GetData("attachment/av_scanned")) == true ? ParseBool(parser.GetData("attachment/av_infected")) : null;
							break;
						}
			}

			// Size falls back to 0 when it is missing or unparseable, whereas the flags stay null.
			UploadedAttachmentInfo info = new UploadedAttachmentInfo
				{
					Id = parser.GetData("attachment/id"),
					Checksum = parser.GetData("attachment/checksum"),
					ContentType = parser.GetData("attachment/content_type"),
					Crc32 = parser.GetData("attachment/crc32"),
					FileName = parser.GetData("attachment/filename"),
					Size = ParseLong(parser.GetData("attachment/size")) ?? 0L,

					IsAssembled = ParseBool(parser.GetData("attachment/assembled")),

					IsAvInfected = av_infected,
					IsAvailable = ParseBool(parser.GetData("attachment/available")),
					IsProcessed = ParseBool(parser.GetData("attachment/processed")),

					// Text responses that might be  shown to the user:
					AvInfoMessage = infoMessage,
				};

			return info;
		}
	}
}
