// Stand-in for the `cal` calendar control library (not served): MultiMonth, the month calendar
// control st.exe's calendar view shows. It lays the view range out in week rows of seven days,
// draws each day's items as bars (holidays tint their day), and raises the item events on click,
// double click, Delete and drag to another day.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace cal
{
	public class MultiMonth : UserControl
	{
		public delegate void MultiMonthItemEventHandler(object sender, CalendarItemEventArgs e);
		public delegate void MultiMonthItemCancelEventHandler(object sender, CalendarItemCancelEventArgs e);

		public event MultiMonthItemEventHandler ItemClick;
		public event MultiMonthItemEventHandler NoItemClick;
		public event MultiMonthItemEventHandler ItemDoubleClick;
		public event MultiMonthItemEventHandler ItemSelected;
		public event MultiMonthItemEventHandler ItemDeleted;
		public event MultiMonthItemEventHandler ItemDatesChanged;
		public event MultiMonthItemCancelEventHandler ItemCreating;
		public event MultiMonthItemCancelEventHandler ItemCreated;
		public event MultiMonthItemCancelEventHandler ItemDeleting;

		public List<CalendarItem> Items = new List<CalendarItem>();
		public List<CalendarHoliday> Holidays = new List<CalendarHoliday>();
		public bool AllowNew;
		public bool AllowItemEdit;
		public bool AllowItemResize;
		public bool AllowScroll;

		DateTime viewStart = DateTime.Today;
		int weeks = 5;
		DateTime selectedDay = DateTime.MinValue;
		CalendarItem dragItem;
		DateTime dragFromDay;
		const int DayHeaderHeight = 18;
		const int ItemHeight = 16;
		readonly ToolTip toolTip = new ToolTip();
		CalendarItem toolTipItem;

		public MultiMonth()
		{
			DoubleBuffered = true;
			AutoScroll = true;
			SetStyle(ControlStyles.Selectable, true);
		}

		/// <summary>Shows the weeks from the one holding start to the one holding end.</summary>
		public void SetViewRange(DateTime start, DateTime end)
		{
			// an open range (dates at the type's limits) shows from three months back, at most five years
			if (start.Year < 1900)
				start = DateTime.Today.AddMonths(-3);
			if (end < start)
				end = start;
			if (end > start.AddYears(5))
				end = start.AddYears(5);
			viewStart = start.Date.AddDays(-(int)start.DayOfWeek);
			weeks = (int)((end.Date - viewStart).TotalDays / 7) + 1;
			UpdateScrollSize();
			Invalidate();
		}

		public object GetSelectedItems()
		{
			return Items.FindAll(i => i.Selected);
		}

		/// <summary>The selected items' span, else the selected day; false when nothing is selected.</summary>
		public bool GetSelectedDateRange(ref DateTime StartDate, ref DateTime EndDate)
		{
			List<CalendarItem> selected = Items.FindAll(i => i.Selected);
			if (selected.Count > 0)
			{
				StartDate = selected[0].StartDate;
				EndDate = selected[0].EndDate;
				foreach (CalendarItem item in selected)
				{
					if (item.StartDate < StartDate) StartDate = item.StartDate;
					if (item.EndDate > EndDate) EndDate = item.EndDate;
				}
				return true;
			}
			if (selectedDay == DateTime.MinValue)
				return false;
			StartDate = selectedDay;
			EndDate = selectedDay.AddDays(1).AddSeconds(-1);
			return true;
		}

		public void SelectItemById(string sGuid)
		{
			foreach (CalendarItem item in Items)
				if (item.sGuid == sGuid)
					item.Selected = true;
			Invalidate();
		}

		public void UnselectAllButItemId(string sGuid)
		{
			foreach (CalendarItem item in Items)
				item.Selected = item.sGuid == sGuid;
			Invalidate();
		}

		public void DeleteAllCalendars()
		{
			Items.Clear();
			Holidays.Clear();
		}

		/// <summary>Selects the items whose text holds sText (case-insensitive) and shows the first.</summary>
		public void SearchAndSelect(string sText)
		{
			CalendarItem first = null;
			foreach (CalendarItem item in Items)
			{
				item.Selected = !string.IsNullOrEmpty(sText) && (item.Text ?? "").IndexOf(sText, StringComparison.OrdinalIgnoreCase) >= 0;
				if (item.Selected && first == null)
					first = item;
			}
			if (first != null)
			{
				Rectangle rc = DayRect(first.StartDate.Date);
				AutoScrollPosition = new Point(0, Math.Max(0, rc.Top - AutoScrollPosition.Y));
				ItemSelected?.Invoke(this, new CalendarItemEventArgs(first, first.Date, null));
			}
			Invalidate();
		}

		int RowHeight
		{
			get { return Math.Max(DayHeaderHeight + 3 * ItemHeight, (ClientSize.Height - DayHeaderHeight) / weeks); }
		}

		float ColumnWidth
		{
			get { return Math.Max(1, ClientSize.Width) / 7f; }
		}

		void UpdateScrollSize()
		{
			AutoScrollMinSize = new Size(0, DayHeaderHeight + weeks * RowHeight);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollSize();
			Invalidate();
		}

		Rectangle DayRect(DateTime day)
		{
			int index = (int)(day.Date - viewStart).TotalDays;
			int row = index / 7, col = index % 7;
			return new Rectangle((int)(col * ColumnWidth), DayHeaderHeight + row * RowHeight + AutoScrollPosition.Y, (int)ColumnWidth, RowHeight);
		}

		/// <summary>The day under the point, or MinValue outside the weeks shown.</summary>
		DateTime DayAt(Point pt)
		{
			int y = pt.Y - AutoScrollPosition.Y - DayHeaderHeight;
			if (y < 0 || pt.X < 0)
				return DateTime.MinValue;
			int row = y / RowHeight, col = Math.Min(6, (int)(pt.X / ColumnWidth));
			if (row >= weeks)
				return DateTime.MinValue;
			return viewStart.AddDays(row * 7 + col);
		}

		List<CalendarItem> ItemsOnDay(DateTime day)
		{
			List<CalendarItem> list = Items.FindAll(i => i.IsOnDay(day));
			list.Sort((a, b) => a.StartDate.CompareTo(b.StartDate));
			return list;
		}

		CalendarItem ItemAt(Point pt, out DateTime day)
		{
			day = DayAt(pt);
			if (day == DateTime.MinValue)
				return null;
			Rectangle rc = DayRect(day);
			int slot = (pt.Y - rc.Top - DayHeaderHeight) / ItemHeight;
			List<CalendarItem> list = ItemsOnDay(day);
			return slot >= 0 && slot < list.Count ? list[slot] : null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			float w = ColumnWidth;
			for (int col = 0; col < 7; col++)
			{
				string name = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[col];
				g.DrawString(name, Font, Brushes.Black, new RectangleF(col * w, 0, w, DayHeaderHeight),
					new StringFormat { Alignment = StringAlignment.Center });
			}
			g.SetClip(new Rectangle(0, DayHeaderHeight, ClientSize.Width, ClientSize.Height));
			for (int i = 0; i < weeks * 7; i++)
			{
				DateTime day = viewStart.AddDays(i);
				Rectangle rc = DayRect(day);
				if (rc.Bottom < 0 || rc.Top > ClientSize.Height)
					continue;
				Color back = day.Month % 2 == 0 ? Color.White : Color.FromArgb(245, 245, 250);
				CalendarHoliday holiday = Holidays.Find(h => h.Date.Date == day);
				if (holiday != null)
					back = holiday.BkColor;
				using (Brush b = new SolidBrush(back))
					g.FillRectangle(b, rc);
				g.DrawRectangle(day == selectedDay ? Pens.Blue : Pens.LightGray, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
				string label = day.Day == 1 || i == 0 ? day.ToString("MMM d") : day.Day.ToString();
				g.DrawString(label, Font, day == DateTime.Today ? Brushes.Red : Brushes.Black, rc.X + 2, rc.Y + 2);

				int y = rc.Top + DayHeaderHeight;
				foreach (CalendarItem item in ItemsOnDay(day))
				{
					if (y + ItemHeight > rc.Bottom)
						break;
					Rectangle bar = new Rectangle(rc.X + 2, y, rc.Width - 5, ItemHeight - 2);
					using (Brush b = new SolidBrush(item.BkColor.IsEmpty ? Color.LightBlue : item.BkColor))
						g.FillRectangle(b, bar);
					g.DrawRectangle(item.Selected ? Pens.Blue : Pens.Gray, bar);
					int textX = bar.X + 1;
					if (item.Image != null)
					{
						g.DrawImage(item.Image, bar.X + 1, bar.Y + 1, bar.Height - 2, bar.Height - 2);
						textX += bar.Height;
					}
					g.DrawString(item.Text, Font, Brushes.Black, new RectangleF(textX, bar.Y, bar.Right - textX, bar.Height),
						new StringFormat { FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.EllipsisCharacter });
					y += ItemHeight;
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			DateTime day;
			CalendarItem item = ItemAt(e.Location, out day);
			if (day == DateTime.MinValue)
				return;
			selectedDay = day;
			if (item != null)
			{
				if ((ModifierKeys & Keys.Control) == 0 && !(e.Button == MouseButtons.Right && item.Selected))
					foreach (CalendarItem other in Items)
						other.Selected = false;
				item.Selected = true;
				if (e.Button == MouseButtons.Left && AllowItemEdit)
				{
					dragItem = item;
					dragFromDay = day;
				}
				ItemSelected?.Invoke(this, new CalendarItemEventArgs(item, day, e));
				ItemClick?.Invoke(this, new CalendarItemEventArgs(item, day, e));
			}
			else
			{
				foreach (CalendarItem other in Items)
					other.Selected = false;
				NoItemClick?.Invoke(this, new CalendarItemEventArgs(null, day, e));
			}
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			CalendarItem item = dragItem;
			dragItem = null;
			if (item == null)
				return;
			DateTime day = DayAt(e.Location);
			if (day == DateTime.MinValue || day == dragFromDay)
				return;
			// moved by whole days, keeping its length
			TimeSpan shift = day - dragFromDay;
			item.StartDate += shift;
			item.EndDate += shift;
			item.IsResizingStartDate = false;
			item.IsResizingEndDate = false;
			selectedDay = day;
			ItemDatesChanged?.Invoke(this, new CalendarItemEventArgs(item, day, e));
			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			DateTime day;
			CalendarItem item = ItemAt(e.Location, out day);
			if (item != toolTipItem)
			{
				toolTipItem = item;
				toolTip.SetToolTip(this, item == null ? "" : (string.IsNullOrEmpty(item.ToolTip) ? item.Text : item.ToolTip));
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			DateTime day;
			CalendarItem item = ItemAt(e.Location, out day);
			if (day == DateTime.MinValue)
				return;
			if (item != null)
			{
				ItemDoubleClick?.Invoke(this, new CalendarItemEventArgs(item, day, e));
				return;
			}
			if (!AllowNew)
				return;
			// a new item on the day clicked, from 8:00 to 17:00
			CalendarItem newItem = new CalendarItem(this, day.AddHours(8), day.AddHours(17), "New item", "", Color.LightBlue, null, "", "", "", null);
			CalendarItemCancelEventArgs args = new CalendarItemCancelEventArgs(newItem, day);
			ItemCreating?.Invoke(this, args);
			if (args.Cancel)
				return;
			Items.Add(newItem);
			ItemCreated?.Invoke(this, args);
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode != Keys.Delete || !AllowItemEdit)
				return;
			foreach (CalendarItem item in Items.FindAll(i => i.Selected))
			{
				CalendarItemCancelEventArgs args = new CalendarItemCancelEventArgs(item, item.Date);
				ItemDeleting?.Invoke(this, args);
				if (args.Cancel)
					continue;
				Items.Remove(item);
				ItemDeleted?.Invoke(this, new CalendarItemEventArgs(item, item.Date, null));
			}
			Invalidate();
		}
	}
}
