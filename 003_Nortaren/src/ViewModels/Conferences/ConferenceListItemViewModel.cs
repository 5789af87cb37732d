/*
 * Wraps one conference for a list row. It formats the conference's date range for the selected
 * language, tracks whether the conference is in the device calendar, and passes taps to the parent
 * list for navigation. Calendar state is read asynchronously whenever the item changes. The
 * add/remove command toggles the calendar entry, then reads the state again, and sets the parent's
 * IsLoading around the whole operation.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.Content.Res;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ViewModels.BasedViewModels;
using Android.Graphics;
using System.Threading.Tasks;
using QuaroLin.Nortaren.DataManifest;
using System.Globalization;

namespace Nortaren.ViewModels.Conferences
{
    public class ConferenceListItemViewModel : ListItemViewModel<ConferenceManifest>
    {
        readonly ConferenceListViewModel parent;
        /// <summary>
        /// These are replacement month names, indexed by month number minus one and used by
        /// ReplaceRussianMonths.
        /// </summary>
        static readonly string[] monthsReplaces = new[] { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };

        public ConferenceListItemViewModel(ConferenceListViewModel parent)
        {
            this.parent = parent;
            this.AddOrRemoveFromCalendar = new MvxCommand(OnAddOrRemoveFromCalendar, CanAddOrRemoveFromCalendar);
        }

        public ColorStateList DefaultAccentOrWhiteSelectorTextColor
        {
            get
            {
                // The first state matches pressed views and the empty array matches all others, so
                // pressed text is white and other text uses the accent colour. The order matters
                // because the first matching state wins.
                var states = new[] {
                    new[] { Android.Resource.Attribute.StatePressed },
                    new int[0]
                };
                var colors = new ColorStateList(states, new[] { (int)White, (int)ConferenceAccentColor });
                return colors;
            }
        }

        public ICommand AddOrRemoveFromCalendar { get; private set; }

        private bool isInCalendar;

        public bool IsInCalendar
        {
            get { return isInCalendar; }
            private set
            {
                // SetProperty reports a change, so CalendarText is raised again only when the flag
                // actually flips.
                if (this.SetProperty(ref isInCalendar, value))
                {
                    RaisePropertyChanged(() => CalendarText);
                }
            }
        }

        public string CalendarText
        {
            get { return IsInCalendar ? LocalizationStrings.ConferenceInCalendar : LocalizationStrings.ConferenceIsNotInCalendar; }
        }

        public bool IsCurrent
        {
            // This is false when no current conference is set; otherwise it compares by
            // InternalName.
            get { return EntitiesManager.CurrentConference != null && Item.InternalName == EntitiesManager.CurrentConference.InternalName; }
        }

        public bool DescriptionVisibility
        {
            get { return !string.IsNullOrWhiteSpace(Item.Description); }
        }

        public bool IsAddToCalendarVisible
        {
            get { return false; }
        }

        public string Date
        {
            get
            {
                // A reversed pair of dates is swapped so the range always reads from earliest to
                // latest.
                bool isCorrectOrder = Item.StartDate <= Item.EndDate;
                DateTime start = isCorrectOrder ? Item.StartDate : Item.EndDate;
                DateTime end = isCorrectOrder ? Item.EndDate : Item.StartDate;
                var selectedLanguage = SettingManager.SelectedLanguage;
                var cultureInfo = new CultureInfo(selectedLanguage);
                // Only the exact string "ru-Ru" selects the Russian formats; other languages use
                // the culture's month-day pattern "m".
                var isRussian = selectedLanguage == "ru-Ru";

                // The year is left out when the range ends in the current year.
                var isYearTheSame = end.Year == DateTime.Now.Year;

                string format;
                if (start.Date == end.Date)
                {
                    if (isYearTheSame)
                    {
                        format = isRussian ? "{0:d MMMM}" : "{0:m}";
                    }
                    else
                    {
                        format = isRussian ? "{0:d MMMM yyyy}" : "{0:m}, {0:yyyy}";
                    }
                }
                else if (start.Year == end.Year)
                {
                    if (start.Month == end.Month)
                    {
                        if (isYearTheSame)
                        {
                            // For example, 3 to 5 March of this year in Russian gives "{0:%d} –
                            // {1:d MMMM}", which prints "3 – 5" followed by the month name.
                            format = isRussian ? "{0:%d} – {1:d MMMM}" : "{0:m} – {1:%d}";
                        }
                        else
                        {
                            format = isRussian ? "{0:%d} – {1:d MMMM yyyy}" : "{0:m} – {1:%d}, {0:yyyy}";
                        }
                    }
                    else
                    {
                        if (isYearTheSame)
                        {
                            format = isRussian ? "{0:d MMMM} – {1:d MMMM}" : "{0:m} – {1:m}";
                        }
                        else
                        {
                            format = isRussian ? "{0:d MMMM} – {1:d MMMM yyyy}" : "{0:m} – {1:m}, {0:yyyy}";
                        }
                    }
                }
                else
                {
                    // When the range spans different years, both ends show full dates.
                    format = isRussian ? "{0:dd MMMM yyyy} – {1:dd MMMM yyyy}" : "{0:m}, {0:yyyy} – {1:m}, {1:yyyy}";
                }
                // Formatting with the selected culture produces its own month names, which the
                // Russian branch then rewrites.
                var res = string.Format(cultureInfo, format, start, end);

                if (isRussian)
                {
                    res = ReplaceRussianMonths(cultureInfo.DateTimeFormat, res, start, end);
                }

                return res;
            }
        }

        public async Task Refresh()
        {
            // Assigning through the property setter raises the IsInCalendar and CalendarText
            // notifications.
            IsInCalendar = await CalendarHelper.IsConferenceInCalendar(Item);
        }

        /// <summary>
        /// Because this is async void, the calendar refresh runs after the base handling and the
        /// caller doesn't wait for it.
        /// </summary>
        protected override async void OnItemChanged()
        {
            base.OnItemChanged();
            await Refresh();
        }

        protected override void TapAction()
        {
            parent.NavigateConference(Item);
        }

        private static string ReplaceRussianMonths(DateTimeFormatInfo dateTimeFormat, string source,
                                                   params DateTime[] dates)
        {
            // Distinct stops a month shared by start and end from being replaced twice. Month 3,
            // for instance, becomes the third entry of monthsReplaces wherever its name appears.
            foreach (var monthNumber in dates.Select(d => d.Month).Distinct()) {
                source = source.Replace(dateTimeFormat.GetMonthName(monthNumber), monthsReplaces[monthNumber - 1]);
            }
            return source;
        }

        bool CanAddOrRemoveFromCalendar()
        {
            return true;
        }

        async void OnAddOrRemoveFromCalendar()
        {
            // The parent's loading indicator covers the calendar change and the refresh that
            // follows.
            parent.IsLoading = true;
            if (IsInCalendar)
            {
                await CalendarHelper.DeleteConferenceFromCalendar(Item);
            }
            else
            {
                await CalendarHelper.AddConferenceToCalendar(Item);
            }
            // Reading the state again, rather than flipping IsInCalendar, keeps the flag matching
            // what the calendar holds.
            await Refresh();
            parent.IsLoading = false;
        }
    }
}
