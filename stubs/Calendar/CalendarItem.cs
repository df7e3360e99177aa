// Stand-in for the `cal` calendar control library (not served): the item, holiday and event
// argument types st.exe's calendar view builds and handles.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace cal
{
	/// <summary>One entry on the calendar, from StartDate to EndDate, tied to a record by sGuid and sDbTable.</summary>
	public class CalendarItem
	{
		public object Calendar;
		public DateTime StartDate;
		public DateTime EndDate;
		public string Text;
		public string ExtraInfo;
		public Color BkColor;
		public Image Image;
		public string ToolTip;
		public string sGuid;
		public string sDbTable;
		public object Tag;
		public bool Selected;
		public bool IsResizingStartDate;
		public bool IsResizingEndDate;

		public CalendarItem(object calendar, DateTime startDate, DateTime endDate, string text, string extraInfo,
			Color bkColor, Image image, string toolTip, string guid, string dbTable, object tag)
		{
			Calendar = calendar;
			StartDate = startDate;
			EndDate = endDate < startDate ? startDate : endDate;
			Text = text;
			ExtraInfo = extraInfo;
			BkColor = bkColor;
			Image = image;
			ToolTip = toolTip;
			sGuid = guid;
			sDbTable = dbTable;
			Tag = tag;
		}

		/// <summary>The day the item starts on.</summary>
		public DateTime Date
		{
			get { return StartDate.Date; }
		}

		/// <summary>True when the item covers any part of the given day.</summary>
		public bool IsOnDay(DateTime day)
		{
			return StartDate.Date <= day.Date && EndDate.Date >= day.Date;
		}
	}

	/// <summary>A highlighted day with its own colour and text.</summary>
	public class CalendarHoliday
	{
		public string Name;
		public DateTime Date;
		public Color BkColor = Color.LightYellow;
		public string Text;

		public CalendarHoliday(string name)
		{
			Name = name;
			Text = name;
		}
	}

	public class CalendarItemEventArgs : EventArgs
	{
		public CalendarItem Item;
		public DateTime Date;
		public MouseEventArgs MouseEventArgs;

		public CalendarItemEventArgs(CalendarItem item, DateTime date, MouseEventArgs mouseEventArgs)
		{
			Item = item;
			Date = date;
			MouseEventArgs = mouseEventArgs;
		}
	}

	public class CalendarItemCancelEventArgs : CancelEventArgs
	{
		public CalendarItem Item;
		public DateTime Date;

		public CalendarItemCancelEventArgs(CalendarItem item, DateTime date)
		{
			Item = item;
			Date = date;
		}
	}
}
