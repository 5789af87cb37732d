/*
 * Home page data. The logo URL and title are read from Metadata parameters on each get. Date
 * formats the current conference's start and end as one range string in the selected language's
 * culture. UpdateData raises change notifications so the view re-reads these values, and menu
 * navigation goes through the shared MenuListViewModel instance.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.Interfaces.ViewModels;

using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Nortaren.Mobile.Core.SAL.BinaryCacher;
using Nortaren.Mobile.Core.SAL.GlobalUrlCacher;
using Nortaren.ViewModels.Menu;
using System.Globalization;

namespace Nortaren.ViewModels
{
    public class HomeViewModel : BasePageViewModel
    {
        #region Constructor

        public HomeViewModel()
        {
        }

        #endregion

        #region Properties

        public MenuListViewModel MenuList { get { return MenuListViewModel.Instance; } }

        /// <summary>
        /// First() throws when no "LogoUrl" parameter exists, so the metadata must be loaded before
        /// the view binds. Title does the same with "Title".
        /// </summary>
        public string Logo
        {
			get {  return DataManager.GetItemsWhere("Parameter", "LogoUrl", "Metadata").First().Fields["Value"].Value.ToString(); }
        }

		public override string Title { 
			get { return DataManager.GetItemsWhere("Parameter", "Title", "Metadata").First().Fields["Value"].Value.ToString();  }
		}

        /// <summary>
        /// Start and end are formatted to strings and parsed back to DateTime. One of four formats
        /// is then chosen: same day, same month, same year or different years. For example, days 3
        /// and 5 of one month give "3 - 5" plus month and year with the Russian format, or the
        /// start's month-day, "- 5" and the year otherwise. The Russian formats apply only when
        /// SelectedLanguage equals "ru-Ru" exactly, because == is case-sensitive.
        /// </summary>
        public string Date
        {
            get
            {
                var workBeginnings = DateTime.Parse(string.Format("{0}",EntitiesManager.CurrentConference.StartDate));
                var workEnds = DateTime.Parse(string.Format("{0}",EntitiesManager.CurrentConference.EndDate));
                CultureInfo ci = new CultureInfo(SettingManager.SelectedLanguage);
                string format;
                //if only on this day
                if (workBeginnings.Date == workEnds.Date)
                {
                    format = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM yyyy}" : "{0:m}, {0:yyyy}";
                    return string.Format(ci, format, workBeginnings);
                }
                    //else if only on this month
                else if (workBeginnings.Year == workEnds.Year && workBeginnings.Month == workEnds.Month)
                {
                    format = SettingManager.SelectedLanguage == "ru-Ru" ? "{0: d} - {1:d MMMM yyyy}" : "{0:m} - {1: d}, {0:yyyy}";
                    return string.Format(ci, format, workBeginnings, workEnds);
                }
                //else if only on this year
                else if (workBeginnings.Year == workEnds.Year)
                {
                    format = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM} - {1:d MMMM yyyy}" : "{0:m} - {1:m}, {0:yyyy}";
                        return string.Format(ci, format, workBeginnings, workEnds);
                }
                else
                {
                    format = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM yyyy} - {1:d MMMM yyyy}" : "{0:m}, {0:yyyy} - {1:m}, {1:yyyy}";
                    // In the different-years case, nominative month names in the result are also
                    // replaced with their genitive forms.
                    return string.Format(ci, format, workBeginnings, workEnds)
                        .Replace("Январь", "января").Replace("Февраль", "февраля").Replace("Март", "марта").Replace("Апрель", "апреля").Replace("Май", "мая").Replace("Июнь", "июня")
                             .Replace("Июль", "июля").Replace("Август", "августа").Replace("Сентябрь", "сентября").Replace("Октябрь", "октября").Replace("Ноябрь", "ноября").Replace("Декабрь", "декабря");
                } 
            }
        }

        #endregion
        
        #region Static methods

        /// <summary>
        /// Static entry point that forwards to the shared menu instance.
        /// </summary>
        public static void NavigateFirstPage()
        {
            MenuListViewModel.Instance.NavigateFirstPage();         
        }

        #endregion

        #region Load confetence data

        public override void UpdateData()
        {                                    
            RaisePropertyChanged("Logo");
			RaisePropertyChanged("Title");
            RaisePropertyChanged("Date");
			RaisePropertyChanged("Description");
        }

        protected override void ConferenceUpdateFinished()
        {
            base.ConferenceUpdateFinished();
        }

        #endregion
        
    }
}
