using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Program.EventProfile;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ViewModels.Program
{
	public class EventsDateListViewModel : BaseViewModel
	{
		private EventsGropedListViewModel groupedEvents;
		private List<DateTime> dates;
		private DateTime currentDate;
		private IEnumerable<BusinessEntityBase> sourceEvents;

		public IEnumerable<BusinessEntityBase> SourceEvents
		{
			get { return sourceEvents; }
			set
			{
				sourceEvents = value;
				// Для автовыбора текущей даты в списке в конструкторе датаконтекста.
				dates = null;
				UpdateData();
				//Обновление идёт тут, так как если обновлять по изменении списка Date, то он обновится по 2 раза - при создании нового объекта и при присваивании ему нового значения.
				Dates = GroupedEvents.GropedItems.Select(o => DateTime.SpecifyKind(o.Key, DateTimeKind.Utc)).ToList();
				if (DataChanged != null)
					DataChanged(this, EventArgs.Empty);
			}
		}

		public EventsGropedListViewModel GroupedEvents
		{
			get { return groupedEvents; }
		}

		public List<DateTime> Dates
		{
			get { return dates; }
			set
			{
				var isNotInitialized = false;
				if (dates != null && dates.Count == value.Count)
				{
					foreach (var date in value)
					{
						if (dates.Contains(date))
							continue;
						isNotInitialized = true;
						break;
					}
				}
				else
					isNotInitialized = true;

				if (isNotInitialized)
				{
					dates = value;
					// RaisePropertyChanged вызывается после инициализации CurrentDate для предотвращения двойных переходов по событию OnDateSelectionChanged в списке View.
					//Алгоритм выбора текущей даты в списке (если не выбрана ни одна дата):
					//1. Попытаться выбрать сегодняшний день.
					//2. Если такого дня в конференции нет, выбрать первый день в списке.
					if (dates.Count != 0)
					{
						if (!value.Contains(CurrentDate))
						{
							if (value.Contains(DateTime.Now.Date))
								CurrentDate = DateTime.Now.Date;
							else CurrentDate = value.First();
						}
						else CurrentDate = currentDate;
					}
					else CurrentDate = DateTime.MinValue;
					RaisePropertyChanged(() => Dates);
					RaisePropertyChanged(() => CurrentDate);
					RaisePropertyChanged(() => CurrentEventsGroup);
				}
			}
		}

		public DateTime CurrentDate
		{
			get { return currentDate; }
			set
			{
				if (value == currentDate)
					return;
				currentDate = value;
				RaisePropertyChanged(() => CurrentDate);
				RaisePropertyChanged(() => CurrentEventsGroup);
				if (DataChanged != null)
					DataChanged(this, EventArgs.Empty);
			}
		}

		public GroupedListGroupeViewModel<DateTime, BusinessEntityBase, EventInfoViewModel> CurrentEventsGroup
		{
			get
			{
				if (GroupedEvents != null)
					return GroupedEvents.GropedItems.FirstOrDefault(o => o.Key == CurrentDate);
				return null;
			}
		}

		public int CheckedDateId
		{
			get { return Dates.IndexOf(CurrentDate); }
			set { CurrentDate = Dates[value]; }
		}

		public MvxCommand<int> DateSelectionChangedCommand
		{
			get
			{
				return new MvxCommand<int>(index =>
				{
					if (index >= 0 && index < Dates.Count)
						CurrentDate = Dates[index];
				});
			}
		}

		public string EventsListSubheader
		{
			get { return LocalizationStrings.EventsDateListViewModelEventsListSubheader; }
		}

		public EventsDateListViewModel() { }

		public EventsDateListViewModel(List<BusinessEntityBase> events)
		{
			SourceEvents = events;
		}

		public event EventHandler DataChanged;

		public override void UpdateData()
		{
			base.UpdateData();
			groupedEvents = new EventsGropedListViewModel(sourceEvents);
			RaisePropertyChanged(() => GroupedEvents);
		}
	}
}
