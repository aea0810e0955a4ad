/*
 * Turns an optional time window into a query string for message requests; a positive hour count
 * wins over a since-date, and with neither set the result is null.
 */
using System;
using System.Globalization;

namespace SelveNor.FTA
{
	[Serializable]
	public struct MessageRequestFilter
	{
		public int LastHours { get; set; }
		public DateTime? SinceDate { get; set; }

		public bool HasValue
		{
			get { return LastHours > 0 || SinceDate.HasValue; }
		}

		public string RequestQueryString
		{
			get
			{
				if (LastHours > 0)
					return string.Format(CultureInfo.InvariantCulture, "sent_in_the_last={0}", LastHours);
				if (SinceDate.HasValue)
				{
					var date = SinceDate.Value;
					// Only the calendar date is sent, as zero-padded year-month-day; the time of
					// day is dropped.
					return string.Format(CultureInfo.InvariantCulture, "sent_after={0:0000}-{1:00}-{2:00}",
																date.Year, date.Month, date.Day);
				}
				return null;
			}
		}

		public override string ToString()
		{
			return RequestQueryString;
		}
	}
}
