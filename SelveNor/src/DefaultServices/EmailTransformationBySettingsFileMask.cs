/*
 * Wraps email subject lines in text from the "SubjectLineMask" policy setting. The constructor
 * splits the mask once, at its first "%%", into a prefix and a suffix. TransformSubjectLine then
 * adds each part only if the subject does not already start or end with it, ignoring case.
 */
using System;

namespace SelveNor.DefaultServices
{
	class EmailTransformationBySettingsFileMask : IEmailTransformation
	{
		private readonly string prependValue = null;
		private readonly string appendValue = null;

		public EmailTransformationBySettingsFileMask(ISharedSettingsValueProvider settings)
		{
			string mask = SettingsHelper.GetStringPolicySetting(settings, "SubjectLineMask");

			if (!string.IsNullOrWhiteSpace(mask))
			{
				// For example, "[Secure] %%" gives the prefix "[Secure] " and an empty suffix,
				// while a mask with no "%%" becomes all prefix.
				int insertPointPos = mask.IndexOf("%%");

				if (insertPointPos < 0)
				{
					prependValue = mask;
				}
				else
				{
					prependValue = mask.Substring(0, insertPointPos);
					appendValue = mask.Substring(insertPointPos + "%%".Length);
				}
			}
		}

		public string TransformSubjectLine(string subjectLine)
		{
			if (subjectLine == null)
				subjectLine = "";

			if (!string.IsNullOrWhiteSpace(prependValue) && !subjectLine.TrimStart().StartsWith(prependValue.Trim(), StringComparison.OrdinalIgnoreCase))
			{
				subjectLine = prependValue + subjectLine;
			}

			if (!string.IsNullOrEmpty(appendValue) && !subjectLine.EndsWith(appendValue.Trim(), StringComparison.OrdinalIgnoreCase))
			{
				subjectLine += appendValue;
			}

			return subjectLine;
		}
	}
}
