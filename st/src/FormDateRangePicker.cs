using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
	/// <summary>Picks a custom date range for a view's filter: OK keeps StartDate and EndDate (start first).</summary>
	public class FormDateRangePicker : Form
	{
		private readonly DateTimePicker StartPicker = new DateTimePicker();
		private readonly DateTimePicker EndPicker = new DateTimePicker();

		public FormDateRangePicker()
		{
			Text = "Date Range";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.Manual;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 120);

			Controls.Add(new Label { Text = "From:", Location = new Point(12, 15), AutoSize = true });
			StartPicker.SetBounds(70, 12, 218, 23);
			StartPicker.Format = DateTimePickerFormat.Short;
			Controls.Add(StartPicker);
			Controls.Add(new Label { Text = "To:", Location = new Point(12, 48), AutoSize = true });
			EndPicker.SetBounds(70, 45, 218, 23);
			EndPicker.Format = DateTimePickerFormat.Short;
			Controls.Add(EndPicker);

			Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(120, 84) };
			Button CancelRangeButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(210, 84) };
			Controls.Add(OkButton);
			Controls.Add(CancelRangeButton);
			AcceptButton = OkButton;
			CancelButton = CancelRangeButton;
			FormClosing += (s, e) =>
			{
				// a range given backwards is turned round
				if (DialogResult == DialogResult.OK && EndPicker.Value.Date < StartPicker.Value.Date)
				{
					DateTime Start = EndPicker.Value;
					EndPicker.Value = StartPicker.Value;
					StartPicker.Value = Start;
				}
			};
		}

		public DateTime StartDate
		{
			get { return StartPicker.Value.Date; }
			set { StartPicker.Value = Clamp(value); }
		}

		public DateTime EndDate
		{
			get { return EndPicker.Value.Date; }
			set { EndPicker.Value = Clamp(value); }
		}

		static DateTime Clamp(DateTime Date)
		{
			if (Date < DateTimePicker.MinimumDateTime) return DateTime.Today;
			if (Date > DateTimePicker.MaximumDateTime) return DateTime.Today;
			return Date;
		}
	}
}
