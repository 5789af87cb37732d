/*
 * Presents one conference in the conference list on Android: a translucent badge colour, a text
 * colour that switches on press, a description flag and a formatted date range. Date picks one of
 * four layouts depending on whether the two dates share the day, the month or only the year. It
 * adds the year only when needed and formats with the selected language's culture. Tapping hands
 * the conference back to the owning list view model.
 */
using Android.Graphics;
using Android.Content.Res;
using System;

using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.BL.Managers;
using QuaroLin.Nortaren.DataManifest;
using System.Globalization;

namespace Nortaren.ViewModels.Conferences
{
    public class ConferenceListItemViewModel : ListItemViewModel<ConferenceManifest>
    {
        /// <summary>
        /// The owning list, used only to start navigation on tap.
        /// </summary>
        private ConferenceListViewModel parent;

        public ConferenceListItemViewModel(ConferenceListViewModel parent)
        {
            this.parent = parent;
        }

        public Android.Graphics.Color BadgeConferenceColor
        {
            get
            {
                var badgeColor = ConferenceColor;
                // Color is a struct, so this changes only the copy; an alpha of 78 out of 255
                // leaves the badge about 31% opaque.
                badgeColor.A = 78;
                return badgeColor;
            }
        }

        public ColorStateList DefaultAccentOrWhiteSelectorTextColor 
        {
            get
            {
                // ColorStateList uses the first state set that matches; the empty set matches
                // every state, so it must stay last or it would hide the pressed entry.
                int[][] states = new int[][] {
                        new int[] { Android.Resource.Attribute.StatePressed }, // pressed
                        new int[] {}, // default
                    };

                var colorSelector = new ColorStateList(states, new int[] {
                    (int)White,
                    (int)ConferenceColor,
                });
                
                return colorSelector;
            }
        }

        public bool DescriptionVisibility
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Item.Description);
            }
        }

        public string Date
        {
            get
            {
                // Both dates go through string formatting and DateTime.Parse, which parses with
                // the current culture.
                DateTime startDate = DateTime.Parse(string.Format("{0}",Item.StartDate));
                DateTime endDate = DateTime.Parse(string.Format("{0}", Item.EndDate));

                // SelectedLanguage must be a culture name that CultureInfo accepts, otherwise this
                // constructor throws.
                CultureInfo culture = new CultureInfo(SettingManager.SelectedLanguage);

                string stringFormat;

                string resultString;

                if(startDate.Date == endDate.Date)
                {
					// Same day: the year is omitted when it is the current year. With an en-US
					// culture, 5 March of the current year gives "March 5".
					if (startDate.Year == DateTime.Now.Year)
                    {
						// Only an exact match with "ru-Ru" picks the day-first patterns; every
						// other language uses the culture's month-day pattern "m".
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd MMMM}" : "{0:m}";
						resultString = string.Format(culture, stringFormat, startDate);
                    }
					else
                    {
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd MMMM yyyy}" : "{0:m}, {0:yyyy}";
						resultString = string.Format(culture, stringFormat, startDate);
                    }
                }
				else if(startDate.Year == endDate.Year && startDate.Month == endDate.Month)
                {
					if (startDate.Year == DateTime.Now.Year)
                    {
						// Same month: with en-US, 5 to 7 March of the current year gives "March 5
						// - 07", because the end day uses the two-digit "dd".
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd} - {1:dd MMMM}" : "{0:m} - {1:dd}";
						resultString = string.Format(culture, stringFormat, startDate, endDate);
                    }
					else
                    {
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd} - {1:dd MMMM yyyy}" : "{0:m} - {1:dd}, {0:yyyy}";
						resultString = string.Format(culture, stringFormat, startDate, endDate);
					}
				}
				else if(startDate.Year == endDate.Year)
				{
					// Same year but different months; the year is appended only when it is not the
					// current year.
					if (startDate.Year != DateTime.Now.Year)
					{
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd MMMM} - {1:dd MMMM yyyy}" : "{0:m} - {1:m}, {0:yyyy}";
						resultString = string.Format(culture, stringFormat, startDate, endDate);
					}
					else
					{
						stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd MMMM} - {1:dd MMMM}" : "{0:m} - {1:m}";
						resultString = string.Format(culture, stringFormat, startDate, endDate);
					}
				}
                else
                {
                    // Different years: both years are always shown.
                    stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:dd MMMM yyyy} - {1:dd MMMM yyyy}" : "{0:m}, {0:yyyy} - {1:m}, {1:yyyy}";
                    resultString = string.Format(culture, stringFormat, startDate, endDate);
                }

                // Replaces capitalised nominative Russian month names with the lowercase genitive
                // forms used after a day number; strings without them pass through unchanged.
                return resultString.Replace("Январь", "января")
                    .Replace("Февраль", "февраля")
                    .Replace("Март", "марта")
                    .Replace("Апрель", "апреля")
                    .Replace("Май", "мая")
                    .Replace("Июнь", "июня")
                    .Replace("Июль", "июля")
                    .Replace("Август", "августа")
                    .Replace("Сентябрь", "сентября")
                    .Replace("Октябрь", "октября")
                    .Replace("Ноябрь", "ноября")
                    .Replace("Декабрь", "декабря");
            }
        }

        protected override void TapAction() 
        {
            // Navigation is handled by the list, so every tap shares its language and update
            // handling.
            parent.NavigateConference(Item);
        }
    }
}
