/*
 * Formats byte sizes, time spans, and localized or parameterized strings.
 */
using System;

namespace SelveNor
{
	public interface IFormatter
	{
		/// <summary>
		/// Decimal places are given separately for megabyte and kilobyte output.
		/// </summary>
		string BytesToString(long bytes, int mbDecimals, int kbDecimals);
		string GetFileSize(long bytes);
		string LocalizeString(string value);
		string LocalizeString(FormatString value);

		string Format(FormatString formatValue, object par);
		string Format(string formatValue, object par1, object par2);
		string Format(string formatValue, params object[] pars);
		string Format(FormatString formatValue, object par1, object par2);
		string Format(FormatString formatValue, params object[] pars);

		string ToString(TimeSpan? timeSpan);
	}
}
