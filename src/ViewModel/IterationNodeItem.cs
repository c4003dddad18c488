/*
 * Is the view-model node for one iteration in a tree. It builds child nodes recursively with
 * display paths, restores saved dates from Configuration.Iterations keyed by descriptor path, and
 * writes the dates back once both are set. RequestBurndownData fetches hours asynchronously. The
 * result is laid out on calendar days from Start, skipping holidays and padded with zeros through
 * End, and then BurndownChanged is raised.
 */
using ScrumBoard.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ScrumBoard.ViewModel
{
	class IterationNodeItem : ViewModelBase
	{
		private IIterationDescriptor _desc;
		private string _displayName;
		private string _displayPath;
		private float[] _burndownData;

		public IterationNodeItem(IIterationDescriptor desc, string name, string path)
		{
			_desc = desc;
			_displayName = name ?? _desc.Name;
			// Example: path "\Proj" with name "Sprint 1" gives "\Proj\Sprint 1", and a root with
			// no path gives "\Sprint 1".
			_displayPath = (path != null) ?
				path + '\\' + _displayName :
				"\\" + _displayName;

			Tuple<DateTime, DateTime> dates;
			// The saved dates go straight into the descriptor and bypass the Start and End
			// setters, so no ordering check or save happens here.
			if (Configuration.Instance.Iterations.TryGetValue(_desc.Path, out dates))
			{
				_desc.StartDate = dates.Item1;
				_desc.EndDate = dates.Item2;
			}

			Children = new ObservableCollection<IterationNodeItem>();
			foreach (var child in _desc.Children)
				Children.Add(new IterationNodeItem(child, null, _displayPath));
		}

		public IIterationDescriptor Descriptor { get { return _desc; } }
		public ObservableCollection<IterationNodeItem> Children { get; private set; }

		public string DisplayName
		{
			get { return _displayName; }
		}

		public string DisplayPath
		{
			get { return _displayPath; }
		}

		public event Action BurndownChanged;

		public string Name { get { return _desc.Path; } }
		public Tuple<DateTime, float>[] BurndownData { get; private set; }

		public bool HasDates
		{
			get { return Start != null && End != null; }
		}

		public DateTime? Start
		{
			get { return _desc.StartDate; }
			set
			{
				// Start must stay strictly before End. Any other value is ignored and nothing is
				// saved. A null value clears the date.
				if (End != null && value >= End)
					return;
				
				_desc.StartDate = value;
				NotifyPropertyChanged("Start", "HasDates");

				// Store iteration info in config
				SaveDates();
			}
		}

		public DateTime? End
		{
			get { return _desc.EndDate; }
			set
			{
				// Mirrors the Start rule: End must stay strictly after Start, and a rejected value
				// is dropped silently.
				if (Start != null && value <= Start)
					return;

				_desc.EndDate = value;
				NotifyPropertyChanged("End", "HasDates");

				// Store iteration info in config
				SaveDates();
			}
		}

		private void OnGetBurndownData(float[] result)
		{
			if (result != null)
			{
				_burndownData = result;
				// Goes through the Start setter, so the move to the calculated start is ignored
				// when that date is not before End, and it is saved when both dates are set.
				if (Start == null || Start.Value < _desc.CalculatedStartDate) //Ensure that we have the best possible start time
					Start = _desc.CalculatedStartDate;

				UpdateBurndownData();
			}
		}

		private void UpdateBurndownData()
		{
			if (_burndownData == null)
				return;

			List<Tuple<DateTime, float>> data = new List<Tuple<DateTime, float>>();
			// Each burndown value uses up one calendar day, and a holiday's value is dropped
			// rather than moved. Example: starting on a Friday with Saturday and Sunday as
			// holidays, values [10, 8, 6, 4] give Fri 10 and Mon 4.
			DateTime date = Start.Value;
			//Create the data items specified by the provider
			foreach (var hours in _burndownData)
			{
				// Single needs exactly one WeekDay per DayOfWeek, which the seven days in
				// WeekManager provide.
				if (!WeekManager.Instance.Days.Single(day => (day.Day == date.DayOfWeek)).IsHoliday)
					data.Add(new Tuple<DateTime, float>(date, hours));

				date += new TimeSpan(1, 0, 0, 0);
			}
			//Add in an invisible bunch of filler to reach the intended end time, if there is one
			while (End.HasValue && date.Date <= End.Value.Date)
			{
				if (!WeekManager.Instance.Days.Single(day => (day.Day == date.DayOfWeek)).IsHoliday)
					data.Add(new Tuple<DateTime, float>(date, 0.0f));

				date += new TimeSpan(1, 0, 0, 0);
			}

			BurndownData = data.ToArray();

			if (BurndownChanged != null)
				BurndownChanged();
		}

		public void RequestBurndownData()
		{
			// The result of GetActiveIterationBurndown is handed to OnGetBurndownData, which
			// ignores a null result.
			this.AsyncExecute<float[]>(Configuration.Instance.ActiveCollection.GetActiveIterationBurndown, OnGetBurndownData);
		}

		private void SaveDates()
		{
			// Stores only a complete pair, so clearing one date leaves the previously stored pair
			// in the configuration.
			if (_desc.StartDate.HasValue && _desc.EndDate.HasValue)
			{
				Configuration.Instance.Iterations[_desc.Path] = new Tuple<DateTime, DateTime>(_desc.StartDate.Value, _desc.EndDate.Value);
				Configuration.Instance.Save();
			}
		}
	}
}
