// Stand-in for the Infragistics UltraCalendarCombo, written from the forms' calls (frmEditMessage,
// frmFileLink): a date box with a drop-down calendar, on the WinForms DateTimePicker.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinSchedule.CalendarCombo;

namespace Infragistics.Win.UltraWinSchedule
{
	/// <summary>
	/// Holds one date, picked from a drop-down calendar between CalendarInfo.MinDate and MaxDate.
	/// </summary>
	public class UltraCalendarCombo : DateTimePicker, ISupportInitialize
	{
		private readonly CalendarInfo calendarInfo;
		private readonly List<DateButton> dateButtons = new List<DateButton>();

		public UltraCalendarCombo()
		{
			calendarInfo = new CalendarInfo(this);
			Format = DateTimePickerFormat.Short;
		}

		/// <summary>
		/// The range of dates that can be picked.
		/// </summary>
		public CalendarInfo CalendarInfo
		{
			get { return calendarInfo; }
		}

		/// <summary>
		/// The buttons of the drop-down; kept, the DateTimePicker's calendar shows its own Today.
		/// </summary>
		public List<DateButton> DateButtons
		{
			get { return dateButtons; }
		}

		/// <summary>
		/// The height given in the designer; kept, the DateTimePicker sizes itself to its font.
		/// </summary>
		public int NonAutoSizeHeight { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>
	/// The first and last date that the calendar lets the user pick; a value outside is moved in.
	/// </summary>
	public class CalendarInfo
	{
		private readonly UltraCalendarCombo owner;

		internal CalendarInfo(UltraCalendarCombo owner)
		{
			this.owner = owner;
		}

		public DateTime MinDate
		{
			get { return owner.MinDate; }
			set
			{
				owner.MinDate = value;
				if (owner.Value < value)
					owner.Value = value;
			}
		}

		public DateTime MaxDate
		{
			get { return owner.MaxDate; }
			set
			{
				owner.MaxDate = value;
				if (owner.Value > value)
					owner.Value = value;
			}
		}
	}
}

namespace Infragistics.Win.UltraWinSchedule.CalendarCombo
{
	/// <summary>
	/// A button shown under the drop-down calendar.
	/// </summary>
	public class DateButton
	{
	}
}
