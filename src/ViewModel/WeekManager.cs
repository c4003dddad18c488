/*
 * Keeps the single shared list of the seven weekdays, Monday first. Holiday flags are loaded from
 * Configuration.Holidays as comma-separated short names and written back whenever a flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
	class WeekManager
	{
		private static readonly WeekManager _instance = new WeekManager();
		private List<WeekDay> _days;

		public static WeekManager Instance
		{
			get { return _instance; }
		}

		public IEnumerable<WeekDay> Days
		{
			get { return _days; }
		}

		private WeekManager()
		{
			_days = new List<WeekDay>();
			_days.Add(new WeekDay("Monday", "Mo", DayOfWeek.Monday));
			_days.Add(new WeekDay("Tuesday", "Tu", DayOfWeek.Tuesday));
			_days.Add(new WeekDay("Wednesday", "We", DayOfWeek.Wednesday));
			_days.Add(new WeekDay("Thursday", "Th", DayOfWeek.Thursday));
			_days.Add(new WeekDay("Friday", "Fr", DayOfWeek.Friday));
			_days.Add(new WeekDay("Saturday", "Sa", DayOfWeek.Saturday));
			_days.Add(new WeekDay("Sunday", "Su", DayOfWeek.Sunday));

			// The handlers are attached before loading, so restoring "Sa,Su" writes "Sa" and then
			// "Sa,Su" back into Configuration.Holidays.
			foreach (var day in _days)
				day.HolidayChanged += new Action(OnHolidayChanged);

			string holidays = Configuration.Instance.Holidays;
			foreach (string shortName in holidays.Split(','))
			{
				// Names that match no short name, including ones with surrounding spaces such as "
				// Su", are skipped.
				WeekDay day = _days.SingleOrDefault(d => (d.ShortName == shortName));
				if (day != null)
					day.IsHoliday = true;
			}
		}

		public string HolidayString
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (WeekDay day in _days)
					if (day.IsHoliday)
						sb.Append(day.ShortName + ", ");

				// Example: with Saturday and Sunday as holidays this gives "Sa, Su", and with no
				// holidays it gives an empty string.
				return sb.ToString().TrimEnd(new char[] { ',', ' ' });
			}
		}

		private void OnHolidayChanged()
		{
			Configuration.Instance.Holidays = HolidayString.Replace(" ", String.Empty);
		}

		public int GetWorkingDays(DateTime startingFrom)
		{
			int workDays = 0;

			// Counts non-holiday days from today back to startingFrom, not including it. Example:
			// if today is Wednesday and startingFrom is Monday at 00:00 or 09:00, Wednesday and
			// Tuesday count, giving 2. A startingFrom of today or later gives 0.
			for (DateTime day = DateTime.Today; day > startingFrom; day -= new TimeSpan(1, 0, 0, 0))
				if (!_days.Single(d => (d.Day == day.DayOfWeek)).IsHoliday)
					++workDays;

			return workDays;
		}
	}
}
