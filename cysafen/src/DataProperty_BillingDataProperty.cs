/*
 * Holds billing date ranges, shown only as their count, and the DateRange type they are built
 * from.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;



namespace cysafen
{
	public class BillingDateRangesProperty
	{
		public List<DateRange> DateRanges = new List<DateRange>();

		public BillingDateRangesProperty(List<DateRange> value)
		{
			DateRanges = value;
		}
		public string Text
		{
			get
			{
				// DateRanges must not be null, since Count is read directly; an empty list shows
				// "Date ranges: 0".
				return "Date ranges: " + DateRanges.Count;
			}
		}
		public override string ToString()
		{
			return Text;
		}
	}


	public class DateRange
	{
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		public DateRange()
		{
			// The default range starts on the date of Globals.NextYear() and ends one year after
			// it, with time of day dropped from both.
			StartDate = Globals.NextYear().Date;
			EndDate = Globals.NextYear().AddYears(1).Date;
		}
		public DateRange(DateTime start, DateTime end)
		{
			StartDate = start;
			EndDate = end;
		}
		public DateRange(string start, string end)
		{
			StartDate = Globals.StringToDateTime(start);
			EndDate = Globals.StringToDateTime(end);
		}

		public override string ToString()
		{
			return StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
		}


		/// <summary>
		/// Both ends must match exactly, time of day included, and date1 is compared only with the
		/// start and date2 only with the end.
		/// </summary>
		public bool SameDates(DateTime date1, DateTime date2)
		{
			bool bStart = StartDate == date1;
			bool bEnd = EndDate == date2;
			return bStart && bEnd;
		}
	}
}
