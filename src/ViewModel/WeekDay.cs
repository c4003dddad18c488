/*
 * Describes one weekday with a display name, a short name and a holiday flag; every assignment to
 * IsHoliday raises HolidayChanged, even when the value does not change.
 */
using System;

namespace ScrumBoard.ViewModel
{
	class WeekDay
	{
		private bool _isHoliday;

		public event Action HolidayChanged;

		public WeekDay(string displayName, string shortName, DayOfWeek day)
		{
			DisplayName = displayName;
			ShortName = shortName;
			Day = day;
			_isHoliday = false;
		}

		public string DisplayName { get; private set; }
		public string ShortName { get; private set; }
		public DayOfWeek Day { get; private set; }

		public bool IsHoliday 
		{
			get { return _isHoliday; }
			set
			{
				_isHoliday = value;
				if (HolidayChanged != null)
					HolidayChanged();
			}
		}

		public override string ToString()
		{
			// An empty string means default text rendering of a day shows nothing.
			return String.Empty;
		}
	}
}
